/*
 * Drives the visible side of one ship weapon. It holds the gun's shoot graphics and sound presets,
 * and one VisualWeaponModel per mounted gun transform, or a default model on the ship itself. It
 * plays an ability's shots as a timed Async sequence. tick turns every gun model toward the ship's
 * current target and cancels the running sequence once the target or the firing ship dies in
 * battle. shoot must set target, ability and hit action before shootInternal runs, and each shot's
 * aim point receives the gun model's hit time as its Duration. The sequence ends by marking the
 * hit action for deletion once the expected number of shots have reached the target.
 */
using System;
using UnityEngine;
using BattleActions;
using System.Collections.Generic;
using System.Linq;
using Data;

public class VisualWeapon
{
    /// <summary>
    /// Presets are looked up by the gun item's Type and Race. The default model wraps the ship's
    /// own transform and is used by shootInternal whenever no gun has been added.
    /// </summary>
    public VisualWeapon(VisualShip vship, Items.TurretLikeItem gun)
    {
        this.VShip = vship;

        this.GraphicsEffect = EffectManager.Instance.GetShootPreset(gun.Type, gun.Race);
        this.SoundEffect = SoundManager.instance.GetShootPreset(gun.Type, gun.Race);

        this.defaultVisWeaponModel = new VisualWeaponModel(this, vship.transform);
    }

    /// <summary>
    /// Stored by shoot so that tick and StopShootingAndClearEffects can mark it for deletion when
    /// the sequence is cut short.
    /// </summary>
    private ManualAction hitAction;
    private int effectIndex;
    private NavigationBase target;
    private AbilityStaticInfo ability;
    private VisualWeaponModel defaultVisWeaponModel;
    /// <summary>
    /// The shot sequence built in shoot; tick disposes it on death and StopShootingAndClearEffects
    /// disposes it on demand.
    /// </summary>
    private Async shootOperation;
    /// <summary>
    /// Number of shots that reached the target; the shot sequence waits until it equals the
    /// expected total before releasing the hit action.
    /// </summary>
    private int shootsReachedTargetCount;
    /// <summary>
    /// Hit point that aimed shots and Rupture reuse, so their consecutive shots strike the same
    /// spot; shoot resets it to null.
    /// </summary>
    public GameObject prevHitObject;

    /// <summary>
    /// One model per gun transform passed to addGun, in the order added; shootInternal indexes it
    /// by gunIndex, so that order is the firing order within a volley.
    /// </summary>
    public List<VisualWeaponModel> listGuns = new List<VisualWeaponModel>();

    public VisualShip VShip { get; private set; }
    public NavigationBase Ship { get { return this.VShip.NavigationObject; } }
    public ShootEffectPreset GraphicsEffect { get; private set; }
    public ComboEffectInfo CurrentComboEffect { get; private set; }
    public ShootSoundPreset SoundEffect { get; private set; }
    public EffectWeaponType EffectType { get; private set; }

    public int ShootsReachedTargetCount
    {
        get
        {
            return this.shootsReachedTargetCount;
        }
        set
        {
            this.shootsReachedTargetCount = value;
        }
    }

    public void addGun(Transform gun)
    {
        listGuns.Add(new VisualWeaponModel(this, gun));
    }

    public void tick()
    {
        // Guns track the ship's BaseTarget every tick, even while idle, and this need not be the
        // target passed to shoot.
        if (Ship.BaseTarget != null)
        {
            for (int i = 0; i < listGuns.Count; i++)
            {
                listGuns[i].tick(Ship.BaseTarget.transform);
            }
        }

        // Each cast yields null for other types, so only a dead battle ship or anti-ship rocket
        // target, or the firing ship's own death, ends the sequence here.
        BattleShip battleTarget = target as BattleShip;
        AntiShipBattleRocket battleRocket = target as AntiShipBattleRocket;

        if (PlayerContext.S.CurrentScreen == GameScreen.Battle &&
           ((battleTarget is BattleShip && battleTarget.IsDead) ||
           (target is AntiShipBattleRocket && battleRocket.isDead) ||
           (Ship is BattleShip && ((BattleShip)Ship).IsNullOrDead())))
        {
            // Nulling the operation makes this cancel happen only once, and nothing is cancelled
            // outside the battle screen.
            if (this.shootOperation != null)
            {
                this.shootOperation.Dispose();
                this.shootOperation = null;
                hitAction.IsMarkedForDeletion = true;
            }
        }
    }

    public void shoot(bool[] inShield, ManualAction hitAction, int shotsCount, float shootInterval, float volleyInterval, NavigationBase target, AbilityStaticInfo ability, GunClass gunClass)
    {
        this.hitAction = hitAction;
        this.target = target;
        this.ability = ability;

        // Single throws unless exactly one combo effect matches both the ability ID and the gun
        // class. It must run before the switch, which reads CurrentComboEffect for Rupture,
        // DoubleVolley and Barrage.
        if (ability.Group == AbilityGroups.Combos)
        {
            Log.Print(ability.Type + " " + gunClass);
            CurrentComboEffect = EditorParsedData.S.ComboEffects.Values.Single(a => a.AbilityID == ability.ID && a.GunClass == gunClass);
        }

        string effectName = string.Empty;

        // Volleys, mining and auto-turret use preset effect 0, salvos effect 1 and aimed shots
        // effect 2. Any other ability type leaves effectName empty.
        switch (ability.Type)
        {
            case AbilityTypes.VolleyRed:
            case AbilityTypes.VolleyGreen:
            case AbilityTypes.VolleyBlue:
            case AbilityTypes.VolleyTutorial:
            case AbilityTypes.Mining:
            case AbilityTypes.AutoTurret:
                effectName = this.GraphicsEffect.Effects[0].Trace.name;
                break;
            case AbilityTypes.AimedShootRed:
            case AbilityTypes.AimedShootGreen:
            case AbilityTypes.AimedShootBlue:
            case AbilityTypes.AimedShootTutorial:
                effectName = this.GraphicsEffect.Effects[2].Trace.name;
                break;
            case AbilityTypes.SalvoRed:
            case AbilityTypes.SalvoGreen:
            case AbilityTypes.SalvoBlue:
            case AbilityTypes.SalvoTutorial:
                effectName = this.GraphicsEffect.Effects[1].Trace.name;
                break;
            case AbilityTypes.Rupture:
            case AbilityTypes.DoubleVolley:
            case AbilityTypes.Barrage:
                effectName = this.CurrentComboEffect.Effects.Trace.name;
                break;
        }

        // The trace name's suffix picks the effect type. If no suffix matches, EffectType keeps
        // the value from the previous shoot call.
        if (effectName.EndsWith("_Trail"))
        {
            EffectType = EffectWeaponType.Trail;
        }
        else if (effectName.EndsWith("_Trac"))
        {
            EffectType = EffectWeaponType.Trace;
        }
        else if (effectName.EndsWith("_TrailImpuls"))
        {
            EffectType = EffectWeaponType.TrailImpulse;
        }

        int gunIndex = 0;
        int shotIndex = 0;
        // Resetting here gives each ability a fresh hit point and a zeroed arrival count.
        this.prevHitObject = null;
        this.ShootsReachedTargetCount = 0;
        // Example: 3 guns and 2 shots expect 6 arrivals. With no guns the default model counts as
        // one gun, so 2 shots expect 2.
        int neededReachedCount = Math.Max(this.listGuns.Count, 1) * shotsCount;

        // The outer loop runs shotsCount volleys and the inner loop fires each gun in turn, with
        // volleyInterval between guns and shootInterval between volleys. gunIndex and shotIndex
        // are captured by the closures and advanced inside the sequence.
        this.shootOperation = new Async().Repeat(() =>
                new Async().Repeat(
                    () => new Async().Do(() =>
                    {
                        // Only gun 0 of each volley carries the hit callback, so it is handed on
                        // once per volley. Only shots of the first volley are flagged for sound.
                        this.shootInternal(inShield[shotIndex], gunIndex, (gunIndex == 0 ? hitAction.Action : null), shotIndex == 0);
                        gunIndex++;})
                    .WaitGameTime(gunIndex == this.listGuns.Count ? 0 : volleyInterval),
                   this.listGuns.Count)
                .Do(() => { gunIndex = 0; shotIndex++; })
                .WaitGameTime(shotIndex == shotsCount ? 0 : shootInterval),
            shotsCount)
        .Wait(() => neededReachedCount == this.ShootsReachedTargetCount)
        .Do(() => hitAction.IsMarkedForDeletion = true)
        .Run();
    }

    /// <summary>
    /// Cancels any running sequence, releases the hit action and clears shoot effects on every gun
    /// model, including the default one.
    /// </summary>
    public void StopShootingAndClearEffects()
    {
        if (this.shootOperation != null)
        {
            this.shootOperation.Dispose();
        }
        if (this.hitAction != null)
        {
            hitAction.IsMarkedForDeletion = true;
        }

        for (int i = 0; i < this.listGuns.Count; i++)
        {
            this.listGuns[i].ClearShootEffects();
        }

        defaultVisWeaponModel.ClearShootEffects();
    }

    private void shootInternal(bool inShield, int gunIndex, Action hitAction, bool isSoundShoot)
    {
        // Each guard drops the shot without firing when the player's ship model, the target, the
        // target's model or either side's life is gone.
        if (PlayerContext.S.VisualShip == null || PlayerContext.S.VisualShip.Model == null)
        {
            return;
        }

        if (this.target == null)
        {
            return;
        }

        if (this.target is BattleShip)
        {
            if (((BattleShip)this.target).Context.VisualShip == null || ((BattleShip)this.target).Context.VisualShip.Model == null)
            {
                return;
            }
        }

        Transform targetModel = null;

        bool randomPointInHitEllipsoid = false;

        if (this.Ship is BattleShip && ((BattleShip)Ship).IsNullOrDead())
        {
            return;
        }

        if (this.target is BattleShip && ((BattleShip)this.target).IsDead || (this.target is BattleRocket && ((BattleRocket)this.target).isDead))
        {
            return;
        }

        // Ships, fleets and the free-space player may carry hit ellipses. When one exists, a
        // random ellipse becomes the aim reference instead of the model.
        VisualShip targetVisualShip = null;
        if (this.target is BattleShip)
        {
            targetVisualShip = ((BattleShip)this.target).Context.VisualShip;
        }
        else if (this.target is NewFreeSpaceFleet)
        {
            targetVisualShip = ((NewFreeSpaceFleet)this.target).Context.VisualShip;
        }
        else if (this.target is FreeSpacePlayer)
        {
            targetVisualShip = PlayerContext.S.VisualShip;
        }

        if (targetVisualShip != null && targetVisualShip.listHitEllipse.Count > 0)
        {
            targetModel = Useful.Random(targetVisualShip.listHitEllipse);
            randomPointInHitEllipsoid = true;
        }
        else if (this.target is BattleShip)
        {
            targetModel = ((BattleShip)this.target).Context.VisualShip.Model.transform;
        }
        else if (this.target is NewFreeSpaceFleet)
        {
            NewFreeSpaceFleet fleet = (NewFreeSpaceFleet)this.target;
            if (fleet.Context == null || fleet.Context.VisualShip == null || fleet.Context.VisualShip.Model == null)
            {
                Log.PrintError("shootInternal. Target invalid.");
                return;
            }
            else
            {
                targetModel = fleet.Context.VisualShip.Model.transform;
            }
        }
        else if (this.target is FreeSpacePlayer)
        {
            targetModel = PlayerContext.S.VisualShip.Model.transform;
        }
        else if (this.target is MiningAsteroid)
        {
            targetModel = ((MiningAsteroid)this.target).Visual.transform;
        }
        else if (this.target is FreeSpaceAsteroid)
        {
            targetModel = ((FreeSpaceAsteroid)this.target).Visual.transform;
        }
        else if (this.target is MiningFragment)
        {
            targetModel = ((MiningFragment)this.target).Visual.transform;
        }
        else if (this.target is BattleRocket)
        {
            targetModel = this.target.transform.GetChild(0);
        }

        VisualWeaponModel weapon;

        // With no mounted guns every shot goes through the default model, whatever gunIndex is.
        if (this.listGuns.Count > 0)
        {
            weapon = this.listGuns[gunIndex];
        }
        else
        {
            weapon = this.defaultVisWeaponModel;
        }

        GameObject hitOb = null;
        HitPoint hit = null;
        // Aimed shots and Rupture create a hit point only for their first shot after shoot and
        // reuse it afterwards. Every other ability creates a new one per shot.
        if ((ability.Type != AbilityTypes.AimedShootRed &&
             ability.Type != AbilityTypes.AimedShootGreen &&
             ability.Type != AbilityTypes.AimedShootBlue &&
             ability.Type != AbilityTypes.AimedShootTutorial &&
             ability.Type != AbilityTypes.Rupture) ||
             prevHitObject == null)
        {
            hitOb = new GameObject("hitRandom");
            hit = hitOb.AddComponent<HitPoint>();
            // Parenting beside the aim reference, under its parent, makes the hit point move with
            // the target.
            hitOb.transform.parent = targetModel.transform.parent;
            hitOb.transform.localRotation = Quaternion.identity;
            hitOb.transform.localScale = Vector3.one;

            if (randomPointInHitEllipsoid)
            {
                // A random point on an ellipsoid centred on the parent's origin, with semi-axes
                // from the ellipse's local scale. For example, scale (2,1,3) maps direction
                // (1,0,0) to (2,0,0).
                hitOb.transform.localPosition = Vector3.Scale(UnityEngine.Random.onUnitSphere, targetModel.localScale);
            }
            else
            {
                hitOb.transform.localPosition = Vector3.zero;
            }

            prevHitObject = hitOb;
        }
        else
        {
            hitOb = prevHitObject;
            hit = hitOb.GetComponent<HitPoint>();
        }

        // Asteroid targets pass layer 20 to the effect; all others pass -1.
        int collidingLayer = this.target is MiningAsteroid || this.target is FreeSpaceAsteroid ? 20 : -1;
        // Duration becomes an absolute time: a hit time of 0.4 at SpaceTime.time 10 gives 10.4.
        hit.Duration = weapon.shoot(target, hitOb, inShield, this.EffectType, collidingLayer, hitAction, ability.Type, isSoundShoot) + SpaceTime.time;
    }

    /// <summary>
    /// Destroys laser rays on the added gun models only; the default model is left as it is.
    /// </summary>
    public void clear()
    {
        foreach (var item in listGuns)
        {
            item.clear();
        }
    }
}
