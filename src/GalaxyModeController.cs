/*
 * Positions and recycles the screen-space labels that follow planets and stars in the galaxy view.
 * A register call takes a label from a static pool, or instantiates one from a prefab loaded on
 * first use. It binds the label to its world object in a static dictionary and places it once.
 * UpdateLabels reprojects every bound label and has to be called whenever the camera moves. A
 * destroy call unbinds the label, pools it and hides it without destroying it. OnDestroy pools
 * every bound label and then empties both pools, destroying their GameObjects. All of this state
 * is static and is shared by every instance.
 */
using System.Collections.Generic;
using UnityEngine;

using Dict = Data.EditorParsedData;

public class GalaxyModeController : MonoBehaviour
{
    public GalaxyView GalaxyView;

    private static GameObject spaceLabelPrefab = null;
    private static GameObject starLabelPrefab = null;
    /// <summary>
    /// Pools of hidden labels. The Destroy methods and ClearCache fill them, and
    /// getSpaceLabelObject and getStarLabelObject take labels back out of them.
    /// </summary>
    private static UICache<UIGalaxyLabel> labelsCache = new UICache<UIGalaxyLabel>();
    private static UICache<UIGalaxyStarLabel> starLabelsCache = new UICache<UIGalaxyStarLabel>();
    /// <summary>
    /// Each bound label is a key mapped to the world object it follows. The Destroy methods move a
    /// label from these maps into its pool, so a label is either bound here or pooled.
    /// </summary>
    private static Dictionary<UIGalaxyLabel, GameObject> SpaceLabelsMap = new Dictionary<UIGalaxyLabel, GameObject>();
    private static Dictionary<UIGalaxyStarLabel, GameObject> StarLabelsMap = new Dictionary<UIGalaxyStarLabel, GameObject>();

    public static Camera GalacticCamera
    {
        get
        {
            // Returns null while no GalaxyWindow exists. UpdateLabelPos checks
            // GalaxyWindow.Instance before it uses this camera.
            return GalaxyWindow.Instance != null ? GalaxyWindow.Instance.MainGalaxyCamera : null;
        }
    }

    public static UICamera UIGalaxyCamera
    {
        get
        {
            return GalaxyWindow.Instance != null ? GalaxyWindow.Instance.OverlayCamera : null;
        }
    }

    private static GameObject SpaceLabelPrefab
    {
        get
        {
            // The prefab is cached after its first successful load. A failed load is logged, and
            // because the field stays null the load is tried again on the next access.
            if (spaceLabelPrefab == null)
            {
                spaceLabelPrefab = (GameObject)Resources.Load("Prefabs/UI/Galaxy/GalaxyStarLabel", typeof(GameObject));
                if (spaceLabelPrefab == null)
                    Log.Print("Failed to load prefab Prefabs/UI/Galaxy/GalaxyStarLabel");
            }
            return spaceLabelPrefab;
        }
    }

    private static GameObject StarLabelPrefab
    {
        get
        {
            if (starLabelPrefab == null)
            {
                starLabelPrefab = (GameObject)Resources.Load("Prefabs/UI/Galaxy/StarLabel", typeof(GameObject));
                if (starLabelPrefab == null)
                    Log.Print("Failed to load prefab Prefabs/UI/Galaxy/StarLabel");
            }
            return starLabelPrefab;
        }
    }

    private static GameObject LabelsParent
    {
        get
        {
            GameObject result = null;
            // In the editor with no player context, the parent is found by name. Otherwise
            // GalaxyWindow.Instance must already be set.
            if (PlayerContext.S == null && Application.isEditor)
                result = GameObject.Find("GalaxyWindowUI");
            else
                result = GalaxyWindow.Instance.LabelsPanel.gameObject;
            return result;
        }
    }

    private static GameObject StarLabelsParent
    {
        get
        {
            GameObject result = null;
            if (PlayerContext.S == null && Application.isEditor)
                result = GameObject.Find("GalaxyWindowUI");
            else
                result = GalaxyWindow.Instance.StarLabelsPanel.gameObject;
            return result;
        }
    }

    public static void AddToScene()
    {
        GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/Galaxy/GalaxyModeUI");
        // Requires a live GalaxyWindow, since UIGalaxyCamera is null without one.
        NGUITools.AddChild(UIGalaxyCamera.gameObject, prefab);
    }

    public static void RemoveFromScene()
    {
        if (GalaxyView.S != null)
            GalaxyView.S.BackToCurrent();
    }

    public static UIGalaxyLabel RegisterPlanetLabel(int locationID, string label, string stationLabel, string desc, GameObject spaceObject, bool bLocked)
    {
        // Returns null if no label could be pooled or created. Dictionary.Add rejects a duplicate
        // key, but a pooled label is never still in the map, so reuse does not collide.
        UIGalaxyLabel spaceLabel = getSpaceLabelObject(LabelsParent);
        if (spaceLabel == null)
            return null;

        spaceLabel.Init(locationID, label, stationLabel, bLocked);
        SpaceLabelsMap.Add(spaceLabel, spaceObject);

        UpdateLabelPos(spaceLabel, spaceObject);
        return spaceLabel;
    }

    public static UIGalaxyStarLabel RegisterStarLabel(string label, UIGalaxyStarLabel.States state, GameObject starObject)
    {
        UIGalaxyStarLabel starLabel = getStarLabelObject(StarLabelsParent);
        if (starLabel == null)
            return null;

        starLabel.State = state;
        starLabel.Value = label;
        StarLabelsMap.Add(starLabel, starObject);

        // Star labels keep their object's z. Only planet labels are pulled forward in
        // UpdateLabelPos.
        UpdateLabelPos(starLabel, starObject, false);
        return starLabel;
    }

    public static bool DestroySpaceLabel(UIGalaxyLabel spaceLabel)
    {
        // A null or unbound label returns false. Calling this twice on the same label is therefore
        // harmless, and the second call returns false.
        if (spaceLabel == null || !SpaceLabelsMap.ContainsKey(spaceLabel))
            return false;

        SpaceLabelsMap.Remove(spaceLabel);
        labelsCache.AddObject(spaceLabel);
        // Moves the label one level up, out of the labels panel. getSpaceLabelObject moves it back
        // under the panel when the label is reused.
        spaceLabel.cachedTransform.parent = spaceLabel.cachedTransform.parent.parent;
        spaceLabel.Visible = false;
        return true;
    }

    public static bool DestroyStarLabel(UIGalaxyStarLabel starLabel)
    {
        if (starLabel == null || !StarLabelsMap.ContainsKey(starLabel))
            return false;

        StarLabelsMap.Remove(starLabel);
        starLabelsCache.AddObject(starLabel);
        starLabel.cachedTransform.parent = starLabel.cachedTransform.parent.parent;
        starLabel.Visible = false;
        return true;
    }

    /// <summary>
    /// UpdateLabelPos never changes the maps, so enumerating them here is allowed.
    /// </summary>
    public static void UpdateLabels()
    {
        foreach (KeyValuePair<UIGalaxyLabel, GameObject> label in SpaceLabelsMap)
            UpdateLabelPos(label.Key, label.Value);

        foreach (KeyValuePair<UIGalaxyStarLabel, GameObject> label in StarLabelsMap)
            UpdateLabelPos(label.Key, label.Value, false);
    }

    private static UIGalaxyLabel getSpaceLabelObject(GameObject parent)
    {
        UIGalaxyLabel spaceLabel = null;
        // An empty pool means a new label is instantiated under the parent. Otherwise a pooled
        // label is reparented and made visible again.
        if (labelsCache.CachedObjectsCount == 0)
            spaceLabel = UITools.AddUIObject<UIGalaxyLabel>(parent, SpaceLabelPrefab);
        else
        {
            spaceLabel = labelsCache.GetCachedObject();
            spaceLabel.cachedTransform.parent = parent.transform;
            spaceLabel.Visible = true;
        }
        return spaceLabel;
    }

    private static UIGalaxyStarLabel getStarLabelObject(GameObject parent)
    {
        UIGalaxyStarLabel starLabel = null;
        if (starLabelsCache.CachedObjectsCount == 0)
            starLabel = UITools.AddUIObject<UIGalaxyStarLabel>(parent, StarLabelPrefab);
        else
        {
            starLabel = starLabelsCache.GetCachedObject();
            starLabel.cachedTransform.parent = parent.transform;
            starLabel.Visible = true;
        }
        return starLabel;
    }

    private static void UpdateLabelPos(MonoBehaviour spaceLabel, GameObject spaceObject, bool bChangeZ = true)
    {
        if (spaceLabel == null || spaceObject == null || GalaxyWindow.Instance == null)
            return;

        // reposition the space label
        Vector3 spaceLabelPos = spaceObject.transform.position;

        // Planet labels are projected from a point 64 units lower on z. For example, an object at
        // (10, 0, 200) is projected from (10, 0, 136).
        if (bChangeZ)
            spaceLabelPos.z -= 64;
        Vector2 pos = UITools.ConvertWorldPointToUIPosition(GalacticCamera.camera, spaceLabelPos);
        // The projected UI position is applied with z set to 0.
        UITools.Reposition(spaceLabel.transform, pos.x, pos.y, 0, true);
    }

    private void OnDestroy()
    {
        ClearCache();
    }

    private void ClearCache()
    {
        // Bound labels are pooled first so that the pools' Clear callbacks destroy active labels
        // as well as idle ones.
        foreach (KeyValuePair<UIGalaxyLabel, GameObject> label in SpaceLabelsMap)
            labelsCache.AddObject(label.Key);

        foreach (KeyValuePair<UIGalaxyStarLabel, GameObject> label in StarLabelsMap)
            starLabelsCache.AddObject(label.Key);

        SpaceLabelsMap.Clear();
        StarLabelsMap.Clear();

        labelsCache.Clear(destroySpaceLabelObject);
        starLabelsCache.Clear(destroyStarLabelObject);
    }

    /// <summary>
    /// Destroys the label's GameObject and skips null entries.
    /// </summary>
    private void destroySpaceLabelObject(UIGalaxyLabel spaceLabel)
    {
        if (spaceLabel != null)
        {
            Destroy(spaceLabel.gameObject);
            spaceLabel = null;
        }
    }

    private void destroyStarLabelObject(UIGalaxyStarLabel starLabel)
    {
        if (starLabel != null)
        {
            Destroy(starLabel.gameObject);
            starLabel = null;
        }
    }
}
