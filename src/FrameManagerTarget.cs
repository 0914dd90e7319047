/*
 * Keeps a pair of animated UI frames and an optional indicator over one tracked interaction entry.
 * Each LateUpdate first decides visibility from the entry's camera and active state and from the
 * mode in visFlags (free space, galaxy or minimap), checked against open windows, UI transitions
 * and minimap mode. It then turns the entry's world position into centerPos, which both
 * UIFramePhase components copy in their tick. UIFramePhase swaps between its select, deselect and
 * default child objects, with Async delays that move on once an animation clip ends. Init has to
 * run before the first LateUpdate, because LateUpdate, Select and Deselect all use the frames it
 * creates.
 */
using System;
using UnityEngine;


public class FrameManagerTarget : MonoBehaviour
{
    private UIFramePhase normalFrame;
    private UIFramePhase selectFrame;

    public InteractionManager.Entry owner;
    /// <summary>
    /// Frame centre read by both UIFramePhase ticks; in galaxy and free-space modes x spans about
    /// -aspect..aspect and y spans -1..1.
    /// </summary>
    public Vector3 centerPos = new Vector3(0, 0, 0);

    private UIFrameIndicator indicator;
    private UIFrameIndicator.IDataProvider dataProvider;

    /// <summary>
    /// IsSelect is kept while hidden so Show can restore it; IsVisible starts true, so the Deselect
    /// in Init switches the normal frame on at once.
    /// </summary>
    private bool IsSelect;
    private bool IsVisible = true;

    /// <summary>
    /// Cached in Start and used to stretch x so that it matches the width of the UI camera.
    /// </summary>
    private float aspectCamera;
    private FrameManagerPrefabController.Type typeNormal;


    private FrameManager.VisFlags visFlags;



    /// <summary>
    /// Cached so LateUpdate can compare it with the transition's window type and the top window.
    /// </summary>
    private Type ModulesControllerType;

    private void Start()
    {
        aspectCamera = WindowManager.MainUICamera.camera.aspect;
        ModulesControllerType = typeof(ModulesController);
    }

    private void LateUpdate()
    {
        if( FreeSpaceLevel.S == null ) 
            return;

        // Show checks run only for a hidden target whose entry is in view and active; each mode
        // then needs its own screen state.
        if (owner != null && owner.IsInCamera && owner.IsActive && !IsVisible )
        {
            if (visFlags == FrameManager.VisFlags.Freespace && !WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress && !FreeSpaceLevel.S.IsInMinimapMode )
            {
                Show();
            }

            if (visFlags == FrameManager.VisFlags.Galaxy && WindowManager.IsOnTop<GalaxyWindow>() )
            {
                Show();
            }

            if( visFlags == FrameManager.VisFlags.Minimap && FreeSpaceLevel.S.IsInMinimapMode && !WindowManager.HasWindows )
            {
                Show();                
            }


        }

        // Every hide check below sits behind this outer test, so a mode rule only applies while
        // the entry is gone, out of view or inactive, minimap mode is on, or a window is open.
        if( owner == null || !owner.IsInCamera || !owner.IsActive || FreeSpaceLevel.S.IsInMinimapMode || WindowManager.HasWindows)
        {
            if( IsVisible )
            {
                // Hide clears IsVisible, and the later checks still run and may call Hide again.
                if( owner == null || !owner.IsInCamera || !owner.IsActive)
                {
                    Hide();
                }
                
                if (visFlags == FrameManager.VisFlags.Freespace)
                {
                    // A modules window, whether opening or already on top, keeps free-space frames
                    // visible.
                    bool isModulesController = ((UITransitionManager.IsAnimationInProgress && UITransitionManager.CurrentWindowType == ModulesControllerType) || (WindowManager.HasWindows && WindowManager.IsOnTop(ModulesControllerType)));
                    if (!isModulesController)
                    {
                        if (WindowManager.HasWindows || UITransitionManager.IsAnimationInProgress || FreeSpaceLevel.S.IsInMinimapMode)
                        {
                            Hide();
                        }
                    }
                }

                if (visFlags == FrameManager.VisFlags.Galaxy && !WindowManager.IsOnTop<GalaxyWindow>() )
                {
                    Hide();
                }

                if (visFlags == FrameManager.VisFlags.Minimap )
                {
                    if( !FreeSpaceLevel.S.IsInMinimapMode || WindowManager.HasWindows )
                    {
                        Hide();
                    }
                }
            }            
        }

        // Repositioning and ticking happen only while visible, so hidden frames keep their last
        // place.
        if(IsVisible && owner.GameObject != null)
        {
            var p = owner.GameObject.transform.position;
            if( visFlags == FrameManager.VisFlags.Galaxy )
            {
                p = GalaxyCamera.S.camera.WorldToViewportPoint(p);
                // Viewport 0..1 is mapped to -1..1 and then scaled by the aspect; e.g. p.x 0.75
                // with aspect 1.5 gives (1.5 - 1) * 1.5 = 0.75, and p.y 0.25 gives -0.5.
                centerPos.x = (p.x * 2f - 1f) * aspectCamera;
                centerPos.y = (p.y * 2f - 1f);                
            }
            else if( visFlags == FrameManager.VisFlags.Minimap     )
            {
                // Minimap targets use the world x and y directly, with no camera projection.
                centerPos.x = p.x;
                centerPos.y = p.y;
            }
            else
            {
                p = ActionScreenCamera.S.camera.WorldToViewportPoint(p);
                centerPos.x = (p.x * 2f - 1f) * aspectCamera;
                centerPos.y = (p.y * 2f - 1f);                
            }

            if(indicator != null)
            {
                // The indicator is moved before the frames tick, using the centerPos that was just
                // computed.
                indicator.UpdatePosition(this);
            }
            
            normalFrame.tick();
            selectFrame.tick();
        }

        // A destroyed entry object is logged, and FrameManager is asked to stop tracking this
        // entry.
        if (owner != null && owner.GameObject == null)
        {
            Log.PrintWarning("FrameManager: GameObject == null !!!");
            FrameManager.Instance.StopTrack(owner);
        }
            
    }

    /// <summary>
    /// Stores the settings, builds the normal and select frames from their prefab types, starts in
    /// the deselected state and takes an indicator when a data provider is given.
    /// </summary>
    public void Init(InteractionManager.Entry owner, FrameManagerPrefabController.Type typeNormal, FrameManagerPrefabController.Type typeSelect, UIFrameIndicator.IDataProvider dataProvider, FrameManager.VisFlags visFlags)
    {
        this.owner = owner;
        this.dataProvider = dataProvider;
        this.typeNormal = typeNormal;
        this.visFlags = visFlags;

        // Both frames are parented outside this object, under FrameSystemNew, so OnDestroy has to
        // destroy them explicitly.
        var parent = WindowManager.MainUICamera.transform.parent.FindChild("FrameSystemNew");


        var o = Instantiate(FrameManagerPrefabController.Instance.GetPrefabTarget(typeNormal)) as GameObject;
        o.transform.parent = parent;
        o.transform.localScale = Vector3.one;
        o.transform.localPosition = Vector3.zero;
        o.transform.rotation = Quaternion.identity;
        // AddComponent runs Awake straight away on an active object, so the phase children are
        // mapped before Deselect uses them.
        normalFrame = o.AddComponent<UIFramePhase>();
        normalFrame.owner = this;



        o = Instantiate(FrameManagerPrefabController.Instance.GetPrefabTarget(typeSelect)) as GameObject;
        o.transform.parent = parent;
        o.transform.localScale = Vector3.one;
        o.transform.localPosition = Vector3.zero;
        o.transform.rotation = Quaternion.identity;
        selectFrame = o.AddComponent<UIFramePhase>();
        selectFrame.owner = this;



        // Because IsVisible starts true, this plays the normal frame's On animation and turns the
        // select frame off.
        Deselect();

        if(dataProvider != null)
        {
            indicator = FrameSystem.Instance.getIndicator();
            indicator.Init(typeNormal, dataProvider.ViewType, dataProvider);
            indicator.UpdatePosition(this);
            indicator.Selected = IsSelect;
        }
        
    }


    public void Select()
    {
        Select(false);
    }

    public void Deselect()
    {
        Deselect(false);
    }


    /// <summary>
    /// While hidden only the flag changes; Show later reapplies it instantly.
    /// </summary>
    private void Select(bool isInstant)
    {
        IsSelect = true;
        if (IsVisible)
        {
            normalFrame.Off(isInstant);
            selectFrame.On(isInstant);

            if (indicator != null) indicator.Selected = IsSelect;
        }
    }

    private void Deselect(bool isInstant)
    {
        IsSelect = false;
        if (IsVisible)
        {
            normalFrame.On(isInstant);
            selectFrame.Off(isInstant);

            if (indicator != null) indicator.Selected = IsSelect;
        }
    }

    /// <summary>
    /// The indicator goes back to FrameSystem and a new one is fetched in Show.
    /// </summary>
    private void Hide()
    {
        IsVisible = false;
        normalFrame.Hide();
        selectFrame.Hide();

        FrameSystem.Instance.removeIndicator(indicator);
        indicator = null;
    }

    /// <summary>
    /// The phases only have their flag restored here; the instant Select or Deselect that follows
    /// is what switches their objects back on.
    /// </summary>
    private void Show()
    {

        IsVisible = true;
        normalFrame.Show();
        selectFrame.Show();

        if (IsSelect)
        {
            Select(true);
        }
        else
        {
            Deselect(true);
        }


        if(dataProvider != null)
        {

            indicator = FrameSystem.Instance.getIndicator();
            indicator.Init(typeNormal, dataProvider.ViewType, dataProvider);
            indicator.UpdatePosition(this);
            indicator.Selected = IsSelect;

        }
    }

    /// <summary>
    /// Returns the indicator to FrameSystem if it still exists and destroys both frame objects,
    /// which are not children of this one.
    /// </summary>
    private void OnDestroy()
    {
        if(indicator != null && FrameSystem.Instance != null )
            FrameSystem.Instance.removeIndicator(indicator);

        if (normalFrame != null )
            Destroy(normalFrame.gameObject);

        if(selectFrame != null )
            Destroy(selectFrame.gameObject);
    }
}


/// <summary>
/// Runs one frame's phase objects: the select (On), deselect (Off) and default children, switched
/// on and off with timed animations.
/// </summary>
public class UIFramePhase : MonoBehaviour
{
    public enum Phase
    {
        On,
        Default,
        Off
    }

    private GameObject defaultObject;
    private GameObject onObject;
    private GameObject offObject;

    public FrameManagerTarget owner;

    private GameObject current;
    private GameObject nextPhase;
    private Async asyncOp;

    private Transform transformCache;

    private bool IsVisible = true;

    /// <summary>
    /// Pushed onto the local position after each tick so the frame sits 300 units deeper than
    /// centerPos.
    /// </summary>
    private Vector3 deltaZ = new Vector3(0, 0, 300.0f);
    private void Awake()
    {

        // Each direct child is matched by its lowercased name suffix and gives up its own first
        // child as the phase object; any other name is logged as an error.
        var n = transform.childCount;
        for (int i = 0; i < n; i++)
        {
            var c = transform.GetChild(i).gameObject;
            var name = c.name.ToLower();
            if (name.EndsWith("_select"))
            {
                onObject = c.transform.GetChild(0).gameObject;
            }
            else if (name.EndsWith("_deselect"))
            {
                offObject = c.transform.GetChild(0).gameObject;
            }
            else if (name.EndsWith("_default"))
            {
                defaultObject = c.transform.GetChild(0).gameObject;
            }
            else
            {
                Log.PrintError(name);
            }
        }

        transformCache = transform;
    }


    /// <summary>
    /// Places the frame at the owner's centre and then adds the depth offset in local space.
    /// </summary>
    public void tick()
    {
        if (IsVisible)
        {
            transformCache.position = owner.centerPos;
            transformCache.localPosition += deltaZ;
        }
    }

    public void Hide()
    {
        IsVisible = false;
        clearAsync();
        defaultObject.SetActiveRecursively(false);
        offObject.SetActiveRecursively(false);
        onObject.SetActiveRecursively(false);

    }

    /// <summary>
    /// Only the flag changes; the objects stay off until On or Off runs.
    /// </summary>
    public void Show()
    {
        IsVisible = true;
    }



    /// <summary>
    /// Plays the On object's animation and, after its clip length, swaps it for the Default object;
    /// when instant, it goes straight to Default. Without instant, the On object needs an Animation
    /// with a clip.
    /// </summary>
    public void On(bool instant)
    {
        clearAsync();
        getObjectForPhase(Phase.Off).SetActiveRecursively(false);
        current = getObjectForPhase(Phase.On);
        nextPhase = getObjectForPhase(Phase.Default);

        if (instant)
        {
            current.SetActiveRecursively(false);
            nextPhase.SetActiveRecursively(true);
            current = nextPhase;
            if (current.animation != null) current.animation.Play();

        }
        else
        {
            current.SetActiveRecursively(true);
            current.animation.Play();
            asyncOp = new Async().Wait(current.animation.clip.length).Do(() =>
            {
                current.SetActiveRecursively(false);
                nextPhase.SetActiveRecursively(true);
                current = nextPhase;
                if (current.animation != null) current.animation.Play();
            }).Run();

        }


    }

    /// <summary>
    /// Stops and clears the particle systems under the Default object's first child and switches it
    /// off, then plays the Off object's animation and turns it off once the clip ends; an instant
    /// call leaves the Off object inactive.
    /// </summary>
    public void Off(bool instant)
    {
        clearAsync();
        getObjectForPhase(Phase.On).SetActiveRecursively(false);
        current = getObjectForPhase(Phase.Default);

        var n = current.transform.GetChild(0).childCount;
        for (int i = 0; i < n; i++)
        {
            if (current.transform.GetChild(0).GetChild(i).GetComponent<ParticleSystem>() != null)
            {
                current.transform.GetChild(0).GetChild(i).GetComponent<ParticleSystem>().Stop();
                current.transform.GetChild(0).GetChild(i).GetComponent<ParticleSystem>().Clear();
            }

        }

        current.SetActiveRecursively(false);
        nextPhase = getObjectForPhase(Phase.Off);
        if (!instant && nextPhase.animation != null)
        {
            nextPhase.SetActiveRecursively(true);
            nextPhase.animation.Play();
            asyncOp = new Async().Wait(nextPhase.animation.clip.length).Do(() =>
            {

                current = nextPhase;
                current.SetActiveRecursively(false);
            }).Run();
        }

    }

    /// <summary>
    /// Disposes any pending delayed step and drops the reference; it runs before each transition,
    /// on Hide and on destroy.
    /// </summary>
    private void clearAsync()
    {
        if (asyncOp != null)
        {
            asyncOp.Dispose();
            asyncOp = null;
        }
    }

    private GameObject getObjectForPhase(Phase phase)
    {
        switch (phase)
        {
            case Phase.On:
                return onObject;

            case Phase.Off:
                return offObject;

            case Phase.Default:
                return defaultObject;
        }

        // Returned only for a value outside the three phases.
        return null;
    }

    private void OnDestroy()
    {
        clearAsync();
    }

}
