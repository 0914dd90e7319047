/*
 * Draws a texture as four quads framing a rectangular hole, leaving the middle empty. GetTexCoords
 * converts four pixel bounds into local coordinates by dividing by the transform scale, centring
 * them against a 2048x1536 layout under pixel-perfect scaling. OnFill builds the left, right, top
 * and bottom strips from those coordinates, and addBlock emits each quad's vertices, UVs and
 * colour.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIGalaxyTexture : UITexture
{
    public float xLeftBlockMax;
    public float xRightBlockMin;
    public float yTopBlockMax;
    public float yBottomBlockMin;

    public Vector4 GetTexCoords(bool bInvertY = true)
    {
        Vector4 coords = Vector4.zero;
        Vector3 scale = transform.localScale;
        float xShift = 0f;
        float yShift = 0f;
        if (UIRoot.Root != null && UIRoot.Root.scalingStyle == UIRoot.Scaling.PixelPerfect)
        {
            // Centres the 2048x1536 reference in the active screen: an active width of 2560 gives
            // xShift = 256.
            xShift = Mathf.Round((UIRoot.Root.activeWidth - 2048f) * 0.5f);
            yShift = Mathf.Round((UIRoot.Root.activeHeight - 1536f) * 0.5f);
        }
        coords.x = (xLeftBlockMax + xShift) / scale.x;
        coords.z = (xRightBlockMin + xShift) / scale.x;
        if (bInvertY)
        {
            // Inverted Y measures from the top of the 1536 layout, so the results are negative and
            // fall in the quads' -1..0 range. For example, top 200, no shift and scale 1536 give
            // (200-1536)/1536 ≈ -0.87.
            coords.y = (yTopBlockMax - 1536f - yShift) / scale.y;
            coords.w = (yBottomBlockMin - 1536f - yShift) / scale.y;
        }
        else
        {
            coords.y = (yBottomBlockMin + yShift) / scale.y;
            coords.w = (yTopBlockMax + yShift) / scale.y;
        }
        return coords;
    }

    public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
    {
        Vector4 coords = GetTexCoords(true);
        // Quads span x from 0 to 1 and y from -1 to 0. The side strips run the full height, and
        // the top and bottom bands run the full width, above coords.y and below coords.w.
        addBlock(verts, uvs, cols, 0f, coords.x, -1f, 0f);
        addBlock(verts, uvs, cols, coords.z, 1f, -1f, 0f);
        addBlock(verts, uvs, cols, 0f, 1f, 0f, coords.y);
        addBlock(verts, uvs, cols, 0f, 1f, coords.w, -1f);
    }

    private void addBlock(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols, float xMin, float xMax, float yMin, float yMax)
    {
        verts.Add(new Vector3(xMax, yMax, 0f));
        verts.Add(new Vector3(xMax, yMin, 0f));
        verts.Add(new Vector3(xMin, yMin, 0f));
        verts.Add(new Vector3(xMin, yMax, 0f));
        // Adding 1 to y maps the -1..0 vertex range onto 0..1 texture space, so each quad samples
        // the part of the texture under it.
        uvs.Add(new Vector2(xMax, yMax + 1f));
        uvs.Add(new Vector2(xMax, yMin + 1f));
        uvs.Add(new Vector2(xMin, yMin + 1f));
        uvs.Add(new Vector2(xMin, yMax + 1f));
        cols.Add(color);
        cols.Add(color);
        cols.Add(color);
        cols.Add(color);
    }
}
