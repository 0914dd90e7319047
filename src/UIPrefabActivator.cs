/*
 * An NGUI widget placed under a clickable parent. On click it loads a prefab by name from the
 * Prefabs/UI resources folder and instantiates it under a scene object found by name. If that
 * object has a UITabPanel, the instance replaces the tab's current child, and activating the
 * prefab already shown does nothing. When the parent has an on-click animation with a clip and
 * target, onClick only marks the tab busy, and Update activates once the animation stops.
 * PrefabsList and SceneObjectsList give the candidate names for Prefab and Parent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/Custom/Prefab Activator")]
public class UIPrefabActivator : UIWidget
{
    private UIButtonPlayAnimation currentAnimation;
    public string Prefab;
    public string Parent;

    private static string UIPrefabsPath = "Prefabs/UI";

    public List<string> PrefabsList
    {
        get
        {
            List<string> names = new List<string>();
            // Loads everything in the folder and keeps only the GameObject names.
            UnityEngine.Object[] assets = Resources.LoadAll(UIPrefabsPath);
            if (assets != null)
            {
                for (int i = 0; i < assets.Length; i++)
                {
                    GameObject prefab = assets[i] as GameObject;
                    if (prefab != null)
                    {
                        names.Add(prefab.name);
                    }
                }
            }
            return names;
        }
    }

    public List<string> SceneObjectsList
    {
        get
        {
            List<string> names = new List<string>();
            // Lists objects carrying a UICamera or UIPanel, but skips any object with a UIRoot
            // even if it has those components.
            UnityEngine.Object[] objects = UnityEngine.Object.FindSceneObjectsOfType(typeof(GameObject));
            for (int i = 0; i < objects.Length; i++)
            {
                GameObject sceneObject = objects[i] as GameObject;
                if (sceneObject.GetComponent<UIRoot>() != null)
                {
                    continue;
                }
                if (sceneObject.GetComponent<UICamera>() != null || sceneObject.GetComponent<UIPanel>() != null)
                {
                    names.Add(sceneObject.name);
                }
            }
            return names;
        }
    }

    public GameObject ActivatePrefab()
    {
        // Returns null if either name is missing, the parent cannot be found, the prefab is
        // already the active tab child, or the prefab is not in Resources.
        if (Prefab == null || Parent == null)
        {
            return null;
        }
        GameObject parentObject = GameObject.Find(Parent);
        if (parentObject == null)
        {
            Debug.Log("Failed to find parent game object " + Parent);
            return null;
        }
        UITabPanel tabPanel = parentObject.GetComponent<UITabPanel>();
        // Instantiated copies get the "(Clone)" suffix, so this catches a repeat click on the tab
        // already shown before anything is loaded or destroyed.
        if (tabPanel != null && tabPanel.GetActiveChildObject() != null && tabPanel.GetActiveChildObject().name.Equals(Prefab + "(Clone)"))
        {
            return null;
        }
        GameObject prefab = Resources.Load(UIPrefabsPath + "/" + Prefab, typeof(GameObject)) as GameObject;
        if (prefab == null)
        {
            Debug.Log("Failed to find prefab " + UIPrefabsPath + "/" + Prefab);
            return null;
        }
        if (tabPanel != null)
        {
            GameObject activeChild = tabPanel.GetActiveChildObject();
            if (activeChild != null)
            {
                // The old child is destroyed and unused assets are unloaded before the new
                // instance is added, so the tab holds only one child.
                UnityEngine.Object.Destroy(activeChild);
                tabPanel.SetActiveChildObject(null);
                Resources.UnloadUnusedAssets();
            }
        }
        GameObject instance = NGUITools.AddChild(parentObject, prefab);
        NGUITools.SetActive(instance, true);
        Debug.Log("Activated " + Prefab);
        if (tabPanel != null)
        {
            tabPanel.SetActiveChildObject(instance);
        }
        return instance;
    }

    public void onClick(GameObject go)
    {
        currentAnimation = transform.parent.GetComponent<UIButtonPlayAnimation>();
        Animation parentAnimation = transform.parent.GetComponent<Animation>();
        // If any part of the on-click animation setup is missing, the prefab is activated
        // immediately.
        if (currentAnimation == null || parentAnimation == null || parentAnimation.clip == null || currentAnimation.trigger != AnimationOrTween.Trigger.OnClick || currentAnimation.target == null)
        {
            ActivatePrefab();
        }
        else
        {
            UITabPanel tabPanel = transform.parent.GetComponent<UITabPanel>();
            if (tabPanel != null)
            {
                // Only marks the tab as animating. Update does the activation and clears the flag.
                tabPanel.SetAnimationInProgress(true);
            }
        }
    }

    private void Start()
    {
        // Hooks the parent's click, replacing any onClick already on its event listener.
        UIEventListener listener = UIEventListener.Get(transform.parent.gameObject);
        listener.onClick = onClick;
    }

    private void Update()
    {
        // Polled every frame. currentAnimation is cleared first so activation happens once per
        // animation.
        if (currentAnimation != null && currentAnimation.HasAnimationStopped)
        {
            currentAnimation = null;
            ActivatePrefab();
            UITabPanel tabPanel = transform.parent.GetComponent<UITabPanel>();
            if (tabPanel != null)
            {
                tabPanel.SetAnimationInProgress(false);
            }
        }
    }
}
