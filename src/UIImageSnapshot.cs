/*
 * Shows a snapshot of what one or two cameras render as this widget's texture. CreateSnapshot
 * renders the scene camera and then the UI camera into one screen-sized temporary render texture
 * and assigns it to the material. DeleteSnapshot detaches and releases that texture, and OnDestroy
 * calls it. While no texture is held, OnFill emits no geometry.
 */
using UnityEngine;

/// <summary>
/// Image snapshot.
/// </summary>

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/UIImageSnapshot")]
public class UIImageSnapshot : UITexture
{
    public Camera SceneCamera;
    public Camera UICamera;

    RenderTexture rt;

    protected override void Awake()
    {
        base.Awake();
    }

    void OnDestroy()
    {
        DeleteSnapshot();
    }

    public void CreateSnapshot()
    {
        if (material == null || (SceneCamera == null && UICamera == null))
            return;

        if (rt == null)
            rt = RenderTexture.GetTemporary(Screen.width, Screen.height, 16);
        if (rt == null)
        { Log.Print("Failed to create render texture!!!"); return; }

        // True for whichever camera renders first and false for the second, so with only a UI
        // camera that camera gets true.
        bool firstPass = true;

        if (SceneCamera != null)
        {
            UITools.Render2Texture(SceneCamera, rt, firstPass);
            firstPass = !firstPass;
        }

        if (UICamera != null)
            UITools.Render2Texture(UICamera, rt, firstPass);

        material.mainTexture = rt;
        MarkAsChanged();
    }

    public void DeleteSnapshot()
    {
        if (material != null)
            material.mainTexture = null;

        RenderTexture.ReleaseTemporary(rt);
        rt = null;
        MarkAsChanged();
    }

    public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
    {
        if (rt != null)
            base.OnFill(verts, uvs, cols);
    }
}
