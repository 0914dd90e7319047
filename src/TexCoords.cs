/// <summary>
/// Holds texture coordinates as two coordinate pairs, (X0, Y0) and (X1, Y1), printed as "(x0, y0;
/// x1, y1)".
/// </summary>
public class TexCoords {
	public float X0;
	public float Y0;
	public float X1;
	public float Y1;
	
	public TexCoords(float x0, float y0, float x1, float y1) {
		this.X0 = x0;
		this.Y0 = y0;
		this.X1 = x1;
		this.Y1 = y1;
	}
	
	public override string ToString() {
		return "(" + X0 + ", " + Y0 + "; " + X1 + ", " + Y1 + ")";
	}
}
