/*
 * At play time, replaces each listed reference atlas's replacement with a quality-specific atlas
 * prefab loaded from Resources, logging the result for each entry. The resource path is built from
 * this object's name, so every entry loads the same path.
 */
using UnityEngine;


public class UIInitialization : MonoBehaviour
{
    public UIAtlas[] atlases;


    void Awake()
    {
        // Skipped outside play mode.
        if (!Application.isPlaying)
            return;

        for (var i = 0; i < atlases.Length; i++)
        {
            var atlas = atlases[i];
            if (atlas == null)
                continue;

            // An entry without a replacement is logged and left unchanged.
            if (atlas.replacement == null)
            {
                Log.Print("INVALID ATLAS REFERENCE! ONLY REFERENCE ATLASES ARE ALLOWED!");
            }
            else
            {
                var atlasRes = (GameObject)Resources.Load(UIQuality.GetAtlasPath() + this.name + UIQuality.GetPath(false), typeof(GameObject));

                if (atlasRes != null)
                {
                    // If the loaded prefab has no UIAtlas, replacement becomes null and no success
                    // line is logged.
                    atlas.replacement = atlasRes.GetComponent<UIAtlas>();

                    if (atlas.replacement != null)
                    {
                        Log.Print("+ Atlas " + atlas.name + " reference for IPAD 3 was successfully changed");
                    }
                }
                else
                {
                    Log.Print("- Failed to load " + UIQuality.GetPath(false) + " atlas: " + UIQuality.GetAtlasPath() + this.name + UIQuality.GetPath(false) + ". Reference was not changed!");
                }
            }
        }
    }
}
