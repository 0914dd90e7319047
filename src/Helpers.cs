/*
 * Draws debug lines after the camera renders: run and chase circles around ships that ask for
 * them, and the outline of the battle area, each behind a flag. The GL model matrix is set to the
 * camera's world-to-camera matrix, so vertices are given in world coordinates.
 */
using UnityEngine;

class Helpers : MonoBehaviour
{
    public Material mat;
    public bool DrawRunChaseCircles = false;
    public bool DrawBattleAreaRect = false;

    void OnPostRender()
    {
        GL.PushMatrix();
        GL.LoadIdentity();
        GL.MultMatrix(camera.worldToCameraMatrix);

        if (DrawRunChaseCircles) {
            // Yellow circle is the attacker run distance, green the chase distance, both in the z
            // = 0 plane.
            for (int i = 0; i < BattleInstance.S.Ships.size; ++i) {
                var ship = BattleInstance.S.Ships.buffer[i];
                if (ship.ShowHelperCircles) {
                    DrawCircle(ship.transform.position, new Vector3(0, 0, 1), ship.AttackerRunDist, 128, Color.yellow);
                    DrawCircle(ship.transform.position, new Vector3(0, 0, 1), ship.AttackerChaseDist, 128, Color.green);
                }
            }
        }
        if (DrawBattleAreaRect) {
            var r = BattleInstance.S.BattleArea;
            DrawPoly(new Vector3[] { 
                new Vector3(r.xMin, r.yMin, 0), 
                new Vector3(r.xMax, r.yMin, 0), 
                new Vector3(r.xMax, r.yMax, 0), 
                new Vector3(r.xMin, r.yMax, 0) }, Color.red);
        }

        GL.PopMatrix();
    }

    /// <summary>
    /// Takes a vector perpendicular to axis and rotates it 360/sides degrees per step, drawing one
    /// segment per step; 128 sides give 2.8125 degrees each.
    /// </summary>
    void DrawCircle(Vector3 center, Vector3 axis, float r, int sides, Color color)
    {
        mat.SetPass(0);
        
        axis = Vector3.Normalize(axis);
        Vector3 sideVec;
        // For an axis along z the vector (-y, x, 0) would be zero, so world up is used instead.
        if (axis.x == 0 && axis.y == 0) {
            sideVec = new Vector3(0, 1, 0);
        }
        else {
            sideVec = new Vector3(-axis.y, axis.x, 0);
        }
        sideVec = sideVec.normalized * r;
        Quaternion rot = Quaternion.AngleAxis(360.0f / sides, axis);
        
        GL.Begin(GL.LINES);
        GL.Color(color);
        for (int i = 0; i < sides; i++) {
            Vector3 nsidevec = rot * sideVec;
            GL.Vertex(center + sideVec);
            GL.Vertex(center + nsidevec);
            sideVec = nsidevec;
        }
        GL.End();
    }

	/// <summary>
	/// Segments between consecutive points, then one from the last point back to the first to close
	/// the outline.
	/// </summary>
	void DrawPoly(Vector3[] points, Color color)
	{
		mat.SetPass(0);
		
		GL.Begin(GL.LINES);
        GL.Color(color);
		for (int i = 0; i < points.Length - 1; ++i) {
			GL.Vertex(points[i]);
            GL.Vertex(points[i + 1]);
		}
		GL.Vertex(points[0]);
        GL.Vertex(points[points.Length - 1]);
		GL.End();
	}
}
