/*
 * Holds lighting, specular, fog and color settings and writes them into materials whose shaders
 * expose the matching properties. A scene instance registers as S in Awake; the default instance,
 * loaded from resources by LoadDefault and kept in DEFAULT, does not. ApplyToScene walks root
 * objects, and the GameObject overload reaches their child renderers. Per-renderer values go
 * through a reused MaterialPropertyBlock, while textures are set on the shared material. CopyFrom
 * and IsChanged cover the same field list, so a new parameter has to be added to both.
 */
using System;
using UnityEngine;

[AddComponentMenu("Game/Scene/EnvironmentParams")]
public class EnvironmentParams : MonoBehaviour {
    public static EnvironmentParams S { get; private set; }

    public Texture LitSphere;
    public Texture AddLitSphere;
    public float LitIntensity = 1f;
    public float LitSpecIntensity = 1f;
    public float AddLitIntensity = 1f;
    public Color LightColor = Color.gray;
    public float LightIntensity = 1f;
    public float LightOverlay = 1f;
    public float LightPower = 1f;

    public Color SpecularColor = Color.gray;
    public float SpecularIntensity = 1f;
    public float SpecularPower = 1f;

    public Color FogColor = Color.gray;
    public float FogNearPlane = 1000f;
    public float FogFarPlane = 1500f;

    public Color EnvColor = Color.gray;
    public Color CloudsColor = Color.gray;

    public GameObject LightPos { get; set; }

    static private EnvironmentParams _default;
    static public string DEFAULT_NAME = "_env_Default";
    static public EnvironmentParams DEFAULT { get { return _default; } }

    /// <summary>
    /// Loads only while no default exists; if the prefab or its component is missing, _default
    /// stays null and the next call tries again.
    /// </summary>
    static public void LoadDefault() {
        if (_default == null) {
            UnityEngine.Object prefab = UnityEngine.Resources.Load("Prefabs/Environment/Prams/" + DEFAULT_NAME);
            GameObject g = prefab != null ? Instantiate(prefab) as GameObject : null;
            if (g != null)
                _default = g.GetComponent<EnvironmentParams>();
        }
    }

    /// <summary>
    /// The name check also matches the "(Clone)" suffix that Instantiate adds, so loading the
    /// default never replaces the scene's S.
    /// </summary>
    public void Awake() {
        if (name != DEFAULT_NAME && name != DEFAULT_NAME + "(Clone)")
            S = this;
    }

    public void OnDestroy() {
        if (S == this)
            S = null;
    }

    /// <summary>
    /// Copies values and texture references only; LightPos stays as it is.
    /// </summary>
    public void CopyFrom(EnvironmentParams other) {
        LitSphere = other.LitSphere;
        LitIntensity = other.LitIntensity;
        LitSpecIntensity = other.LitSpecIntensity;

        AddLitSphere = other.AddLitSphere;
        AddLitIntensity = other.AddLitIntensity;

        LightColor = other.LightColor;
        LightIntensity = other.LightIntensity;
        LightOverlay = other.LightOverlay;
        LightPower = other.LightPower;

        SpecularColor = other.SpecularColor;
        SpecularIntensity = other.SpecularIntensity;
        SpecularPower = other.SpecularPower;

        FogColor = other.FogColor;
        FogNearPlane = other.FogNearPlane;
        FogFarPlane = other.FogFarPlane;

        EnvColor = other.EnvColor;
        CloudsColor = other.CloudsColor;
    }

    /// <summary>
    /// Compares the same fields as CopyFrom; textures by reference, floats and colors exactly, so
    /// any tiny difference counts as a change.
    /// </summary>
    public bool IsChanged(EnvironmentParams other) {
        return LitSphere != other.LitSphere
            || LitIntensity != other.LitIntensity
            || LitSpecIntensity != other.LitSpecIntensity

            || AddLitSphere != other.AddLitSphere
            || AddLitIntensity != other.AddLitIntensity

            || LightColor != other.LightColor
            || LightIntensity != other.LightIntensity
            || LightOverlay != other.LightOverlay
            || LightPower != other.LightPower

            || SpecularColor != other.SpecularColor
            || SpecularIntensity != other.SpecularIntensity
            || SpecularPower != other.SpecularPower

            || FogColor != other.FogColor
            || FogNearPlane != other.FogNearPlane
            || FogFarPlane != other.FogFarPlane

            || EnvColor != other.EnvColor
            || CloudsColor != other.CloudsColor;
    }

    /// <summary>
    /// Claims S if none is set, and visits only root objects because ApplyTo(GameObject) reaches
    /// children itself.
    /// </summary>
    public void ApplyToScene() {
        if (S == null)
            S = this;

        foreach (UnityEngine.Object o in FindSceneObjectsOfType(typeof(GameObject))) {
            GameObject go = (GameObject)o;
            if (go.transform.parent == null)
                ApplyTo(go);
        }
    }

    /// <summary>
    /// Writes straight into the material, so every renderer sharing it picks up the values.
    /// </summary>
    public void ApplyTo(Material mat, Nullable<Vector3> overridePos = null) {
        if (mat == null) return;
        bool LitApply = mat.HasProperty("_LitSphere");
        bool AddLitApply = mat.HasProperty("_AddLitSphere");
        bool FogApply = mat.HasProperty("_FogColor");
        bool LightApply = mat.HasProperty("_LightColor");
        bool SpecularApply = mat.HasProperty("_SpecularColor");
        bool EnvApply = mat.HasProperty("_EnvColor");
        bool CloudsApply = mat.HasProperty("_CloudsColor");

        // Materials with none of the seven marker properties are left untouched.
        if (!LitApply && !AddLitApply && !FogApply && !LightApply && !SpecularApply && !CloudsApply && !EnvApply)
            return;

        // Light position priority: overridePos, then the LightPos object's position, else the
        // world origin.
        Vector3 pos = overridePos.HasValue ? overridePos.Value : LightPos != null ? LightPos.transform.position : Vector3.zero;

        // A null LitSphere leaves the material's current texture in place, while the intensities
        // are always written.
        if (LitApply) {
            if (LitSphere != null) mat.SetTexture("_LitSphere", LitSphere);
            mat.SetFloat("_LitIntencity", LitIntensity);
            mat.SetFloat("_LitSpecIntencity", LitSpecIntensity);
        }

        if (AddLitApply) {
            if (AddLitSphere != null) mat.SetTexture("_AddLitSphere", AddLitSphere);
            mat.SetFloat("_AddLitIntencity", AddLitIntensity);
        }

        if (LightApply) {
            mat.SetVector("_LightPos", new Vector4(pos.x, pos.y, pos.z, 1));
            mat.SetColor("_LightColor", LightColor);
            mat.SetFloat("_LightIntencity", LightIntensity);
            mat.SetFloat("_LightOverlay", LightOverlay);
            mat.SetFloat("_LightPower", LightPower);
        }

        if (SpecularApply) {
            mat.SetColor("_SpecularColor", SpecularColor);
            mat.SetFloat("_SpecularIntencity", SpecularIntensity);
            mat.SetFloat("_SpecularPower", SpecularPower);
        }

        if (FogApply) {
            mat.SetColor("_FogColor", FogColor);
            mat.SetFloat("_FogNearPlane", FogNearPlane);
            mat.SetFloat("_FogFarPlane", FogFarPlane);
        }

        if (CloudsApply)
            mat.SetColor("_CloudsColor", CloudsColor);

        if (EnvApply)
            mat.SetColor("_EnvColor", EnvColor);

    }

    /// <summary>
    /// The block is cleared first so values from a previous material do not carry over; textures
    /// still go onto the shared material, which affects all its users.
    /// </summary>
    public void ApplyTo(Material sharedMaterial, MaterialPropertyBlock propertyBlock, Nullable<Vector3> overridePos = null) {
        propertyBlock.Clear();

        bool LitApply = sharedMaterial.HasProperty("_LitSphere");
        bool AddLitApply = sharedMaterial.HasProperty("_AddLitSphere");
        bool FogApply = sharedMaterial.HasProperty("_FogColor");
        bool LightApply = sharedMaterial.HasProperty("_LightColor");
        bool SpecularApply = sharedMaterial.HasProperty("_SpecularColor");
        bool EnvApply = sharedMaterial.HasProperty("_EnvColor");
        bool CloudsApply = sharedMaterial.HasProperty("_CloudsColor");

        if (!LitApply && !AddLitApply && !FogApply && !LightApply && !SpecularApply && !CloudsApply && !EnvApply)
            return;

        Vector3 pos = overridePos.HasValue ? overridePos.Value : LightPos != null ? LightPos.transform.position : Vector3.zero;

        if (LitApply) {
            if (LitSphere != null) sharedMaterial.SetTexture("_LitSphere", LitSphere);
            propertyBlock.AddFloat("_LitIntencity", LitIntensity);
            propertyBlock.AddFloat("_LitSpecIntencity", LitSpecIntensity);
        }

        if (AddLitApply) {
            if (AddLitSphere != null) sharedMaterial.SetTexture("_AddLitSphere", AddLitSphere);
            propertyBlock.AddFloat("_AddLitIntencity", AddLitIntensity);
        }

        if (LightApply) {
            propertyBlock.AddVector("_LightPos", new Vector4(pos.x, pos.y, pos.z, 1));
            propertyBlock.AddColor("_LightColor", LightColor);
            propertyBlock.AddFloat("_LightIntencity", LightIntensity);
            propertyBlock.AddFloat("_LightOverlay", LightOverlay);
            propertyBlock.AddFloat("_LightPower", LightPower);
        }

        if (SpecularApply) {
            propertyBlock.AddColor("_SpecularColor", SpecularColor);
            propertyBlock.AddFloat("_SpecularIntencity", SpecularIntensity);
            propertyBlock.AddFloat("_SpecularPower", SpecularPower);
        }

        if (FogApply) {
            propertyBlock.AddColor("_FogColor", FogColor);
            propertyBlock.AddFloat("_FogNearPlane", FogNearPlane);
            propertyBlock.AddFloat("_FogFarPlane", FogFarPlane);
        }

        if (CloudsApply)
            propertyBlock.AddColor("_CloudsColor", CloudsColor);

        if (EnvApply)
            propertyBlock.AddColor("_EnvColor", EnvColor);
    }

    /// <summary>
    /// Refills the shared block for each shared material and hands it to the renderer.
    /// </summary>
    public void ApplyTo(Renderer render, Nullable<Vector3> overridePos = null) {
        foreach (Material mat in render.sharedMaterials) {
            ApplyTo(mat, propertyBlock, overridePos);
            render.SetPropertyBlock(propertyBlock);
        }
    }

    /// <summary>
    /// With recursive set, renderers found by GetComponentsInChildren are processed as well as the
    /// object's own renderer.
    /// </summary>
    public void ApplyTo(GameObject obj, bool recursive = true, Nullable<Vector3> overridePos = null) {
        if (obj.renderer != null) ApplyTo(obj.renderer, overridePos);
        if (recursive) {
            Renderer[] renders = obj.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in renders)
                ApplyTo(r, overridePos);
        }
    }

    /// <summary>
    /// One block reused by every ApplyTo call, so its contents are only meaningful until the next
    /// call.
    /// </summary>
    MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
}
