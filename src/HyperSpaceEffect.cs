/*
 * Plays hyperspace jump visuals on the GameObject it is attached to, for the player or another
 * ship, either entering hyperspace (StartEffectToHyper) or leaving it (StartEffectFromHyper). Each
 * start method finds a NavigationBase through a MonoBehaviorShim on the same object, spawns effect
 * prefabs turned along its course, and schedules timed Async steps. Those steps add more prefabs,
 * play an Animation clip or follow an animated child transform, and finally destroy the spawned
 * objects and this component. While isAnimation is set, Update copies the animated transform's
 * scale onto the ship every frame. OnDestroy disposes the scheduled steps so no step runs after
 * the component is gone.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class HyperSpaceEffect : MonoBehaviour 
{
    /// <summary>
    /// Prefabs and clips are loaded by static initializers, once per type, and shared by every
    /// instance; Resources.Load with an as-cast gives null if the asset is missing or has another
    /// type.
    /// </summary>
    private static GameObject prefabHyperEffectOut = Resources.Load("Prefabs/FX/SpaceShip/Space/FX_HyperDrive_Out") as GameObject;
    private static GameObject prefabHyperEffectOutPlayer = Resources.Load("Prefabs/FX/SpaceShip/Space/FX_HyperDrive_Main_Out") as GameObject;
    private static GameObject prefabHyperEffectOutPlayerShip = Resources.Load("Prefabs/FX/SpaceShip/Space/FX_HyperDrive_MainShip_Out") as GameObject;
    
    private static GameObject prefabHyperEffectIn = Resources.Load("Prefabs/FX/SpaceShip/Space/FX_HyperDrive_In") as GameObject;
    private static GameObject prefabHyperEffectInPlayer = Resources.Load("Prefabs/FX/SpaceShip/Space/FX_HyperDrivePlayer_In") as GameObject;
    private static GameObject prefabHyperEffectInPlayerShip = Resources.Load("Prefabs/FX/SpaceShip/Space/FX_HyperDrive_MainShip_In") as GameObject;
    private static GameObject prefabHyperEffectInPlayerAddShip_Big = Resources.Load("Prefabs/FX/SpaceShip/Space/FX_HyperDrive_AddShip_In_Big") as GameObject;
    private static GameObject prefabHyperEffectInPlayerAddShip_Medium = Resources.Load("Prefabs/FX/SpaceShip/Space/FX_HyperDrive_AddShip_In_Middle") as GameObject;
    private static GameObject prefabHyperEffectInPlayerAddShip_Small = Resources.Load("Prefabs/FX/SpaceShip/Space/FX_HyperDrive_AddShip_In_Small") as GameObject;

    private static AnimationClip animFromHyper = Resources.Load("Anim/FX_HyperDriveShip_Out") as AnimationClip;
    private static AnimationClip animToHyper = Resources.Load("Anim/FX_HyperDriveShip_In") as AnimationClip;

    /// <summary>
    /// Transform inside the spawned ship effect whose scale the ship follows, and which becomes the
    /// ship's parent when leaving hyperspace for the player; null until a scheduled step sets it.
    /// </summary>
    public Transform AnimObject { get; private set; }

    /// <summary>
    /// Kept for OnDestroy, which resets the scale only for non-player ships.
    /// </summary>
    private bool isPlayer = false;

    private GameObject hyperEffect = null;
    private GameObject hyperEffectShip = null;
    private GameObject hyperEffectShipAdd = null;
    /// <summary>
    /// The ship's own parent, saved before it is reparented under AnimObject so the last step can
    /// put it back.
    /// </summary>
    private Transform parent = null;

    /// <summary>
    /// Every scheduled step is recorded here so OnDestroy can dispose the steps that have not yet
    /// fired.
    /// </summary>
    private List<Async> asyncOperations = new List<Async>();

    /// <summary>
    /// Gates the per-frame scale copy in Update; only the player's jump into hyperspace sets it,
    /// from the 2 s step to the 3.5 s step.
    /// </summary>
    private bool isAnimation = false;
	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
        if(isAnimation == true && AnimObject != null)
        {
            // Copying every frame makes the ship shrink or grow along with the effect's animated
            // attach point.
            gameObject.transform.localScale = AnimObject.localScale;
        }
	}

    public void StartEffectToHyper(bool isPlayer)
    {
        this.isPlayer = isPlayer;

        // Navigation data is held by a shim component rather than a component of its own; the
        // first shim whose value is a NavigationBase supplies speed and course.
        MonoBehaviorShim shim = gameObject.GetComponents<MonoBehaviorShim>()
                           .FirstOrDefault(s => s.ShimValue is NavigationBase);
        NavigationBase nav = shim == null ? null : (NavigationBase)shim.ShimValue;

        Vector3 posEffect = Vector3.zero;

        if(nav != null)
        {
            if (isPlayer == true)
            {
                hyperEffect = Instantiate(prefabHyperEffectInPlayer) as GameObject;
                // Puts the effect ahead of the ship along its velocity: with Speed (0, 0, 2) it
                // sits 6 units forward, while other ships get 0.9 times the speed, 1.8 units.
                hyperEffect.transform.position = transform.position + nav.Speed * 3;
                
                posEffect = hyperEffect.transform.position;
                // The extra ship effect is chosen by the size of the player's visual ship model,
                // then parented at the ship's origin with no local rotation so it moves with the
                // ship.
                ShipParams param = PlayerContext.S.VisualShip.Model.GetComponentInChildren<ShipParams>();
                switch (param.size)
                {
                    case ShipParams.ShipSize.Small:
                        hyperEffectShipAdd = Instantiate(prefabHyperEffectInPlayerAddShip_Small) as GameObject;
                        break;
                    case ShipParams.ShipSize.Medium:
                        hyperEffectShipAdd = Instantiate(prefabHyperEffectInPlayerAddShip_Medium) as GameObject;
                        break;
                    case ShipParams.ShipSize.Big:
                        hyperEffectShipAdd = Instantiate(prefabHyperEffectInPlayerAddShip_Big) as GameObject;
                        break;
                }
                hyperEffectShipAdd.transform.parent = gameObject.transform;
                hyperEffectShipAdd.transform.localPosition = Vector3.zero;
                hyperEffectShipAdd.transform.localRotation = Quaternion.identity;
                
            }
            else
            {
                hyperEffect = Instantiate(prefabHyperEffectIn) as GameObject;
                hyperEffect.transform.position = transform.position + nav.Speed * 0.9f;
            }

            // Course is a 2D heading mapped onto the XZ plane; the added -90° turn about Y makes
            // the prefab's local +X axis point along it, so course (1, 0) aims local +X at world
            // +X.
            hyperEffect.transform.rotation = Quaternion.LookRotation(new Vector3(nav.Course.x, 0, nav.Course.y), new Vector3(0, 1f, 0f)) * Quaternion.AngleAxis(-90f, new Vector3(0, 1f, 0));
            
            if(isPlayer == true)
            {
                // Player timeline from this call: at 2 s the ship effect appears and scale
                // following starts, at 2.5 s trails are cleared, at 3 s the camera is pinned and
                // the size effect removed, at 3.5 s everything is torn down.
                asyncOperations.Add(new Async().Wait(2f).Do(() => {
                    if (nav != null)
                    {
                        hyperEffectShip = Instantiate(prefabHyperEffectInPlayerShip) as GameObject;
                        // Uses the position captured when the first effect was spawned, not
                        // wherever the ship is after 2 s.
                        hyperEffectShip.transform.position = posEffect;
                        hyperEffectShip.transform.rotation = Quaternion.LookRotation(new Vector3(nav.Course.x, 0, nav.Course.y), new Vector3(0, 1f, 0f)) * Quaternion.AngleAxis(-90f, new Vector3(0, 1f, 0));

                        AnimObject = Useful.findChildByName(hyperEffectShip.transform, "ShipAttach");
                        // Copied at once so the ship takes the attach point's scale without
                        // waiting for the next Update.
                        gameObject.transform.localScale = AnimObject.localScale;
                        isAnimation = true;
                    }
                }).Run());

                asyncOperations.Add(new Async().Wait(2.5f).Do(() =>
                {
                    PlayerContext.S.VisualShip.KillTrails();
                }).Run());

                asyncOperations.Add(new Async().Wait(3f).Do(()=> {
                    // The camera stops following and holds at the player's free-space position.
                    ActionScreenCamera.S.StayAtPointPoint = PlayerContext.S.FreeSpacePlayer.Position;
                    ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.StayAtPoint;
                    Destroy(hyperEffectShipAdd);
                }).Run());

                asyncOperations.Add(new Async().Wait(3.5f).Do(() => {
                    isAnimation = false;
                    Destroy(hyperEffectShip);
                    Destroy(hyperEffect);
                    // Destroying this component runs OnDestroy, which disposes the steps recorded
                    // in asyncOperations.
                    Destroy(this);
                }).Run());
            }
            else
            {
                // Other ships: after 0.2 s an Animation component is added and plays the to-hyper
                // clip on the ship itself; at 2 s that component, the effect and this script are
                // removed.
                asyncOperations.Add(new Async().Wait(0.2f).Do(() => {
                    gameObject.AddComponent<Animation>();
                    gameObject.animation.AddClip(animToHyper, "tohyper");
                    gameObject.animation.Play("tohyper");
                }).Run());

                asyncOperations.Add(new Async().Wait(2f).Do(() => {
                    if (gameObject.animation != null)
                        Destroy(gameObject.animation);
                    Destroy(hyperEffect);
                    Destroy(this);
                }).Run());
            }
        }
        else
        {
            Log.Print("HyperSpaceEffect: owner not NavigationBase. Owner - " + gameObject.name);
        }
    }

    public void StartEffectFromHyper(bool isPlayer)
    {
        this.isPlayer = isPlayer;

        MonoBehaviorShim shim = gameObject.GetComponents<MonoBehaviorShim>()
                               .FirstOrDefault(s => s.ShimValue is NavigationBase);
        NavigationBase nav = shim == null ? null : (NavigationBase)shim.ShimValue;

        if (nav != null)
        {
            if (isPlayer == true)
            {
                hyperEffect = Instantiate(prefabHyperEffectOutPlayer) as GameObject;
                hyperEffect.transform.position = transform.position;
            }
            else
            {
                hyperEffect = Instantiate(prefabHyperEffectOut) as GameObject;
                // Other ships' effect is placed ten times the course vector ahead, for example 10
                // units along +Z for course (0, 1).
                hyperEffect.transform.position = transform.position + new Vector3(nav.Course.x, 0, nav.Course.y) * 10;
            }

            hyperEffect.transform.rotation = Quaternion.LookRotation(new Vector3(nav.Course.x, 0, nav.Course.y), new Vector3(0, 1f, 0f)) * Quaternion.AngleAxis(-90f, new Vector3(0, 1f, 0));
            
            // The ship stays hidden until a scheduled step shows it again, after 0.2 s for other
            // ships and 2 s for the player.
            Useful.RendererEnableRecursively(gameObject, false);
            if (isPlayer == false)
            {
                asyncOperations.Add(new Async().Wait(0.2f).Do(() => {
                    Useful.RendererEnableRecursively(gameObject, true);
                    gameObject.AddComponent<Animation>();
                    gameObject.animation.AddClip(animFromHyper, "fromhyper");
                    gameObject.animation.Play("fromhyper");
                }).Run());

                asyncOperations.Add(new Async().Wait(2f).Do(() => {
                    if (gameObject.animation != null)
                        Destroy(gameObject.animation);
                    Destroy(hyperEffect);
                    Destroy(this);
                }).Run());
            }
            else
            {
                asyncOperations.Add(new Async().Wait(2f).Do(() => {
                    if(nav != null)
                    {
                        PlayerContext.S.VisualShip.IsVisible = true;
                        Useful.RendererEnableRecursively(gameObject, true);
                        hyperEffectShip = Instantiate(prefabHyperEffectOutPlayerShip) as GameObject;
                        hyperEffectShip.transform.position = transform.position;
                        hyperEffectShip.transform.rotation = Quaternion.LookRotation(new Vector3(nav.Course.x, 0, nav.Course.y), new Vector3(0, 1f, 0f)) * Quaternion.AngleAxis(-90f, new Vector3(0, 1f, 0));

                        // Here the child named AnimObject is used, while the to-hyper ship effect
                        // uses ShipAttach.
                        AnimObject = Useful.findChildByName(hyperEffectShip.transform, "AnimObject");
                        gameObject.transform.localScale = AnimObject.localScale;
                        
                        parent = gameObject.transform.parent;
                        // Parenting under AnimObject lets the effect's animation carry the ship;
                        // isAnimation stays false here, so the scale is copied once rather than
                        // each frame.
                        gameObject.transform.parent = AnimObject;
                    }
                }).Run());

                asyncOperations.Add(new Async().Wait(3.5f).Do(() => {
                    // Restores the parent saved at 2 s before the effect objects and this
                    // component are destroyed.
                    gameObject.transform.parent = parent;
                    Destroy(hyperEffectShip);
                    Destroy(hyperEffect);
                    Destroy(this);
                }).Run());
            }
        }
        else
        {
            Log.Print("HyperSpaceEffect: owner not NavigationBase. Owner - " + gameObject.name);
        }
    }

    void OnDestroy()
    {
        // Only non-player ships get their scale reset to one when the component goes away.
        if (isPlayer == false)
            gameObject.transform.localScale = Vector3.one;

        // Iterates over a copy because entries are removed from the list inside the loop.
        foreach (var async in asyncOperations.ToArray())
        {
            async.Dispose();
            asyncOperations.Remove(async);
        }
    }
}
