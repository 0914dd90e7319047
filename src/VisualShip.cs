/*
 * Builds and runs the visuals of one ship in free space. Init loads prefabs for the shield type
 * and creates a "Model" child that holds the ship mesh. It then fits a shield ellipse to the
 * H_ForceField hook and gathers the hit, gun, turret, fire-smoke and trail hooks that later calls
 * use. After that, combat code drives shots, ability and buff effects, floating combat text and
 * engine sounds, and LateUpdate ticks weapons, shield hits and test rays and expires refill
 * effects. The trail templates, boost effect, boost sound and engine-damage prefab are static:
 * they load on first need and all instances share them. Init must run first, because nearly every
 * other member reads Model, context or the hook lists.
 */
using System.Linq;

using UnityEngine;

using System.Collections.Generic;

public class VisualShip : MonoBehaviour, UIFrameIndicator.IDataProvider
{
	/// <summary>
	/// Per-ship list handed to FlyingNumbers.Spawn for every combat text this ship shows, so each
	/// ship keeps its own set of floating numbers.
	/// </summary>
	private FlyingNumberList _numbers = new FlyingNumberList();
    /// <summary>
    /// Set once in Init. It supplies the Ship data (items, HP, class, graphics model) and the
    /// BattleShip used for targeting and name lookups.
    /// </summary>
    public CommonContext context { get; private set; }

    /// <summary>
    /// Turned off by SelectColor and back on by RestoreColor.
    /// </summary>
    public GameObject Siluet;

    public NavigationBase NavigationObject { get; set; }
    /// <summary>
    /// The H_ForceField hook found under the ship mesh in Init, or null when the mesh has no such
    /// hook. The shield field copies its rotation and scale, and the boost effect is parented to
    /// it.
    /// </summary>
    public Transform ShieldTransform { get; private set; }
    /// <summary>
    /// The hook's local scale after Init raises its smallest axis to the middle value.
    /// </summary>
    public Vector3 ShieldEllipseAxes;
    public Vector3 ShieldEllipseRotationAngles;

    public ShipSoundPreset PresetSound { get; private set; }

    GameObject prefabElectro = null;
    private GameObject prefabElectroBig = null;
    GameObject effectPowerShoot = null;
    float timeDisablePowerShootLaser = -float.MaxValue; //Время до которого нельзя активировать спец. эфекты, на присваиваемое время срабатывает эффект, затем анимация секунду.
    /// <summary>
    /// Set by ShowPowerShootHit to 3.5 seconds after the power-shot hit effect spawns.
    /// </summary>
    float timeDisablePowerShoot = -float.MaxValue;

    public GameObject Model			{ get; set; }
    GameObject laserTrailPrefab     = null;
    GameObject laserElectroTrail    = null;
    Transform  laserElectroTrailMesh = null;
    GameObject shipExplosionPrefab  = null;
    /// <summary>
    /// Built by initWeapon only when the ship carries an AutoTurret. LateUpdate ticks it, and
    /// ShootTarget uses it when isAutoTurret is true.
    /// </summary>
    VisualWeapon autoTurretVisualWeapon = null;
    /// <summary>
    /// Instance of the shield prefab under Model. It is active only while the ship is visible and
    /// IsShieldFieldEnabled is true.
    /// </summary>
    GameObject shieldField = null;
    /// <summary>
    /// Visual effect when hitting an stationary object
    /// </summary>
    public GameObject	 ShieldHitPrefab = null;

    /// <summary>
    /// Hyperjump effect
    /// </summary>
    public static GameObject hyperPrefab = null;
    /// <summary>
    /// Loaded once by the first Init of any ship and shared by all of them.
    /// </summary>
    private static GameObject damageEnginePrefab = null;
    /// <summary>
    /// Template only: EnableBoostEffect(false) copies it onto every AdvTrailRenderer under the
    /// ship.
    /// </summary>
    private static AdvTrailRenderer normalTrail = null;
    /// <summary>
    /// Template that EnableBoostEffect(true) copies onto every AdvTrailRenderer under the ship.
    /// </summary>
    private static AdvTrailRenderer boostTrail = null;

    GameObject refillHPPrefab = null;
    GameObject refillHPEffect = null;
    /// <summary>
    /// Time at which LateUpdate destroys refillHPEffect. RefillHPEffect sets it to two seconds
    /// after spawning.
    /// </summary>
    float refillHPEffectTime = 0.0f;
    GameObject refillEnergyPrefab = null; 
    GameObject refillEnergyEffect = null;
    /// <summary>
    /// Time at which LateUpdate destroys refillEnergyEffect. RefillEnergyEffect sets it to two
    /// seconds after spawning.
    /// </summary>
    float refillEnergyEffectTime = 0.0f;

    /// <summary>
    /// Shield hits added by AddShieldHit. Every frame LateUpdate filters this list by each entry's
    /// Update result.
    /// </summary>
    private SwapList<Visuals.ShieldHit> shieldHits = new SwapList<Visuals.ShieldHit>();
    /// <summary>
    /// Test rays added by ShootRocketTest. They are filtered by Update every frame in the same way
    /// as shield hits.
    /// </summary>
    private SwapList<Visuals.TurretTestRay> turretRays = new SwapList<Visuals.TurretTestRay>();
    private enum HYPER
    {
        Start,
        Effect,
        Spawn,
        Destroy,
        End
    }
    private float nextHyperEffect = 0;
    private HYPER stateHyper = HYPER.Start;

    GameObject hyperEffect = null;

    /// <summary>
    /// Filled by initDamageEngineHooks with the indices 0..n-1, one for each H_FireSmoke_ hook
    /// found.
    /// </summary>
    private int[] arrayNumDamageEngine;

    public static void Initialize()
    {

    }

    /// <summary>
    /// Indexed by slotId in ShootTarget and ShootAsteroid. initWeapon adds exactly one entry, which
    /// may be null, so index 0 is the only slot that exists after Init.
    /// </summary>
    List<VisualWeapon> listVisualWeapons = new List<VisualWeapon>();
    /// <summary>
    /// H_Hit_ hooks in their numbered order, collected by initHitEllipse.
    /// </summary>
    public List<Transform> listHitEllipse = new List<Transform>();
    public List<Transform> listDamageEngineHooks = new List<Transform>(3);
    /// <summary>
    /// H_Trail_ hooks in numbered order. DamageEngineEffect places engine fire on the first of
    /// these.
    /// </summary>
    public List<Transform> listTrail = new List<Transform>();
    /// <summary>
    /// Engine-fire instances that exist now. Every DamageEngineEffect call destroys them and
    /// empties the list.
    /// </summary>
    public List<GameObject> listDamageEffect = new List<GameObject>();

    /// <summary>
    /// Создание графических эффектов корабля
    /// </summary>
    public void Init (CommonContext context, NavigationBase nav, bool isMining = false)
    {
        this.context = context;
        NavigationObject = nav;

        //Shield
        GameObject shieldPrefab = null;
        // The shield's DefenceType picks both the base field prefab and the hit prefab. With no
        // shield, or a type not listed, shieldPrefab stays null and no shield field is created.
        Items.Shield shield = context.Ship.ItemsInSlots.Shield;
        if (shield != null)
        {
            switch(shield.DefenceType)
            {
                case Items.Shield.DefenceTypes.All:
                    shieldPrefab = Resources.Load("Prefabs/FX/SpaceShip/ForceField/FX_ForceFieldBase_HexBlue") as GameObject;
                    ShieldHitPrefab = Resources.Load("Prefabs/FX/SpaceShip/ForceField/FX_ForceFieldMiddle_Blue") as GameObject;
                    break;
                case Items.Shield.DefenceTypes.Rockets:
                    shieldPrefab = Resources.Load("Prefabs/FX/SpaceShip/ForceField/FX_ForceFieldBase_HexOrange") as GameObject;
                    ShieldHitPrefab = Resources.Load("Prefabs/FX/SpaceShip/ForceField/FX_ForceFieldMiddle_Orange") as GameObject;
                    break;
                case Items.Shield.DefenceTypes.Guns:
                    shieldPrefab = Resources.Load("Prefabs/FX/SpaceShip/ForceField/FX_ForceFieldBase_Blue") as GameObject;
                    ShieldHitPrefab = Resources.Load("Prefabs/FX/SpaceShip/ForceField/FX_ForceFieldMiddle_Blue") as GameObject;
                    break;
            }
        }
        // Static prefab and templates load only while their field is still null, so a single load
        // serves every ship.
        if (damageEnginePrefab == null)
        {
            damageEnginePrefab = Resources.Load("Prefabs/FX/SpaceShip/Damage/FX_DamageEngine") as GameObject;
        }
        if (normalTrail == null)
        {
            GameObject prefabTrail = Resources.Load("Prefabs/FX/SpaceShip/Trail/FX_TrailAssaultNew") as GameObject;
            normalTrail = prefabTrail.GetComponent<AdvTrailRenderer>();

        }
        if (boostTrail == null)
        {
            GameObject prefabTrail = Resources.Load("Prefabs/FX/SpaceShip/Trail/FX_TrailBoost") as GameObject;
            boostTrail = prefabTrail.GetComponent<AdvTrailRenderer>();
        }

        // Create model object
        Model = new GameObject("Model");
        Model.transform.parent = gameObject.transform;
        Model.transform.localPosition = Vector3.zero;
        Model.transform.localRotation = Quaternion.identity;

        // The mesh is parented under Model, so every later hook search that starts at
        // Model.transform finds the hooks inside it.
        GameObject shipModel = VisualFactory.createShip(context.Ship.GraphicsModel, context.Ship.ItemsInSlots, VisualFactory.CreateMode.FreeSpace, isMining);
        shipModel.transform.parent = Model.transform;
        shipModel.transform.localPosition = Vector3.zero;
        shipModel.transform.localRotation = Quaternion.identity;
        // Sets the backing field and bypasses the IsVisible setter. This keeps the setter's Model
        // activation and trail reset from running during Init.
        isVisible = true;

        const string shieldHookName = "H_ForceField";
        ShieldTransform = Useful.findChildByName(shipModel.transform, shieldHookName);
        if (ShieldTransform != null)
        {
            Vector3 ve = ShieldTransform.localScale;

            // Puts the three scale axes into an array so the smallest and the second smallest can
            // be found.
            float[] axes = new float[] { ve.x, ve.y, ve.z };

            // Index of the smallest axis. OrderBy is stable, so on a tie the lower index wins.
            var minAxisPair = axes.Select((v, i) => new { v = v, i = i }).OrderBy(a => a.v).First();

            // Second-smallest value. For a scale of (2, 0.5, 1): the smallest is index 1 (0.5),
            // the second smallest is 1, so the ellipse becomes (2, 1, 1). For (1, 1, 3) index 0 is
            // set to 1 and nothing changes.
            float minValue = axes.OrderBy(a => a).Skip(1).First();

            switch(minAxisPair.i)
            {
                case 0: ve.x = minValue; break; //forward
                case 1: ve.y = minValue;  break; //top
                case 2: ve.z = minValue;  break; //wings
            }

            // Writes the raised scale back onto the hook itself. Anything later parented to
            // ShieldTransform, such as the boost effect at unit local scale, then takes this
            // shape.
            ShieldTransform.localScale = ve;
            ShieldEllipseAxes = ShieldTransform.localScale;
            ShieldEllipseRotationAngles = ShieldTransform.localRotation.eulerAngles;

            if (shieldPrefab != null)
            {
                // Starts inactive. Only IsShieldFieldEnabled or the IsVisible setter turns it on.
                shieldField = Instantiate(shieldPrefab) as GameObject;
                shieldField.SetActiveRecursively(false);
                shieldField.transform.parent = Model.transform;
                shieldField.transform.localPosition = Vector3.zero;
                shieldField.transform.localRotation = ShieldTransform.localRotation;
                shieldField.transform.localScale = ShieldTransform.localScale;
            }
        }
        else
        {
            // Without the hook there is no shield field and no boost effect. ShieldEllipseAxes and
            // the rotation angles keep their default values.
            Log.PrintError("Ship '" + context.Ship.GraphicsModel + "': hook '" + shieldHookName + "' not found!");
        }

        // Boost and Sounds начало
        if (context is PlayerContext && ShieldTransform != null && boostEffect == null)
        {
            GameObject prefabBoost = Resources.Load("Prefabs/FX/SpaceShip/Boost/FX_ShipBoostWave") as GameObject;
            boostEffect = Instantiate(prefabBoost) as GameObject;
            // EnableBoostEffect shows and hides the effect through the renderer of the first
            // child. The object itself stays active.
            renderBoostEffect = boostEffect.transform.GetChild(0).renderer;
            renderBoostEffect.enabled = false;

            boostSound = Resources.Load("Sound/Sound_of_Engine/F_Engine_start") as AudioClip;
        }

        // Unlike the static prefabs, these are loaded again on every Init.
        prefabElectro = Resources.Load("Prefabs/FX/FX_ElectroDamageMiddle") as GameObject;
        prefabElectroBig = Resources.Load("Prefabs/FX/FX_ElectroDamageBig") as GameObject;

        shipExplosionPrefab = Resources.Load("Prefabs/FX/FX_ExploseShipBig") as GameObject;

        refillHPPrefab = Resources.Load("Prefabs/FX/Consumables/Refill/FX_RefillHp") as GameObject;
        refillEnergyPrefab = Resources.Load("Prefabs/FX/Consumables/Refill/FX_RefillEnergy") as GameObject;

        // All three searches walk Model.transform, so they must follow the mesh creation above.
        initHitEllipse();
        initWeapon(isMining);
        initDamageEngineHooks();

        if (this.context.BattleShip == PlayerContext.S.BattleShip) //Звуки двигателя проигрываются только для игрока
        {
            PresetSound = SoundManager.instance.GetShipPreset(this.context.Ship.Class);
            // soundObject is created only when a preset exists. Ships other than the player's keep
            // it null, so every engine-sound method below does nothing for them.
            if (PresetSound != null && soundObject == null)
            {
                soundObject = Instantiate(EffectBase.prefabSound3d) as GameObject;
                soundObject.transform.parent = transform;
                soundObject.transform.localPosition = Vector3.zero;
                // Ignores the listener volume. The volume comes from EffectsVolume here and again
                // on every play.
                soundObject.audio.ignoreListenerVolume = true;
                soundObject.audio.volume = GameSettings.S.EffectsVolume;
                soundObject.audio.playOnAwake = false;
            }
        }
    }

    //Effects-------------------------------------------------
    /// <summary>
    /// Boost
    /// </summary>
    private static GameObject boostEffect = null;
    private static Renderer renderBoostEffect = null;
    bool isBoostEffect = false;
    private static AudioClip boostSound = null;

    public GameObject soundObject;

    /// <summary>
    /// Returns early when the state does not change, so the boost sound plays once on each switch
    /// on. Enabling parents the shared boost effect to this ship's ShieldTransform at unit scale,
    /// so it follows the shield ellipse. Disabling detaches it to the scene root. Finally, every
    /// AdvTrailRenderer under the ship copies either the boost template or the normal template.
    /// </summary>
    public void EnableBoostEffect(bool enable)
    {
        if (isBoostEffect == enable) 
        {
            return;
        }
        isBoostEffect = enable;
        
        if (soundObject != null && enable)
        {
            playSoundEngine(boostSound);
        }

        if (renderBoostEffect != null)
        {
            if (enable)
            {
                boostEffect.transform.parent = ShieldTransform;
                boostEffect.transform.localPosition = Vector3.zero;
                boostEffect.transform.localRotation = Quaternion.identity;
                boostEffect.transform.localScale = Vector3.one;
            }
            else
            {
                boostEffect.transform.parent = null;
            }
            renderBoostEffect.enabled = enable;
        }

        // Unity's overloaded equality treats a destroyed object as null. In that case the trail
        // loop is skipped.
        if (gameObject == null)
        {
            Log.PrintError("EnableBoostEffect: VisualShip == null or destroyed");
            return;
        }

        foreach (var tr in gameObject.GetComponentsInChildren<AdvTrailRenderer>())
        {
            if (enable)
            {
                tr.copyFrom(boostTrail);
            }
            else
            {
                tr.copyFrom(normalTrail);
            }
        }
    }
    //---------------------------------sound-----------------------------------------
    private float prevTimeManoeuvre = 0;
    /// <summary>
    /// PresetSound is never null here, because soundObject is only created when a preset was found.
    /// </summary>
    public void HyperInSound()
    {
        if (soundObject != null)
        {
            playSoundEngine(PresetSound.hyperInSound);
        }
    }

    public void HyperOutSound()
    {
        if (soundObject != null)
        {
            playSoundEngine(PresetSound.hyperOutSound);
        }
    }

    /// <summary>
    /// Plays only when nothing is already playing, so an earlier clip is not cut off.
    /// </summary>
    public void EngineOnStart()
    {
        if (soundObject != null && !soundObject.audio.isPlaying)
        {
            playSoundEngine(PresetSound.engineSoundStart);
        }
    }

    public void EngineOnManoeuvre()
    {
        // Needs a silent source and at least five seconds since the last manoeuvre clip. After a
        // play at 10 s, a call at 13 s is skipped and a call at 15 s plays.
        if (soundObject != null && !soundObject.audio.isPlaying && SpaceTime.time - prevTimeManoeuvre >= 5f)
        {
            playSoundEngine(PresetSound.engineSound);
            prevTimeManoeuvre = SpaceTime.time;
        }
    }

    public void EngineOff()
    {
        if (soundObject != null)
        {
            soundObject.audio.Stop();
        }
    }

    /// <summary>
    /// Callers must check that soundObject is not null, because the first branch uses it without a
    /// check. A null clip clears the source, so nothing plays. A real clip gets the current effects
    /// volume and the preset's 3D settings before Play.
    /// </summary>
    void playSoundEngine(AudioClip clip)
    {
        if (clip != null)
        {
            soundObject.audio.clip = clip;
            soundObject.audio.volume = GameSettings.S.EffectsVolume;
            Useful.Apply3DSound(soundObject.audio, PresetSound);
        }
        else if (soundObject != null)
        {
            soundObject.audio.clip = null;
        }
        if (soundObject.audio.clip != null)
        {
            soundObject.audio.Play();
        }
    }
    //--------------------------------------------------------------------------------

    private void LateUpdate()
    {
        // While the game is paused, no weapon ticks, no shield hit or ray updates and no refill
        // expiry run.
        if (PlayerContext.S.IsPaused)
        {
            return;
        }

        // Entries may be null when the ship had no turret or drill, so each one is checked.
        for (int index = 0; index < listVisualWeapons.Count; index++)
        {
            VisualWeapon wp = listVisualWeapons[index];
            if (wp != null)
            {
                wp.tick();
            }
        }
        if (autoTurretVisualWeapon != null)
        {
            autoTurretVisualWeapon.tick();
        }
        shieldHits.Filter(a => a.Update());
        turretRays.Filter(a => a.Update());

        // Removes the refill effect once its two-second window has passed.
        if (refillHPEffect != null && SpaceTime.time > refillHPEffectTime)
        {
            Destroy(refillHPEffect);
            refillHPEffect = null;
        }
        if (SpaceTime.time > refillEnergyEffectTime)
        {
            Destroy(refillEnergyEffect);
            refillEnergyEffect = null;
        }
    }

    /// <summary>
    /// Turns every mesh renderer and trail renderer under go on or off. Passing true to
    /// GetComponentsInChildren includes inactive children, so hidden parts are switched too.
    /// </summary>
    private void switchRenders(GameObject go, bool enable)
    {
        MeshRenderer[] meshRenders=null;   
        meshRenders = go.GetComponentsInChildren<MeshRenderer>(true);
        foreach (MeshRenderer mRen in meshRenders)
            mRen.enabled = enable;

        TrailRenderer[] trailRenders = go.GetComponentsInChildren<TrailRenderer>(true);
        foreach (TrailRenderer tRen in trailRenders)
            tRen.enabled = enable;
        
    }

    public void ShowInScrollCombatText(string text, FlyingNumbers.FlyNumberType type, NavigationBase owner)
    {
        FlyingNumbers.Instance.Spawn(owner, type, text, _numbers);
    }

    /// <summary>
    /// Maps the damage kind to a text style. Kinds not listed fall back to DamageNormal. The number
    /// is rounded and raised to at least 1, so 0.4 shows as "1". On the player's ship, normal
    /// damage of 12.6 shows as "-13", critical damage as "13" and a heal as "+13". Dodge and
    /// ShieldAbsorb replace the number with localized evade or reflect text.
    /// </summary>
    public void ShowInScrollCombatText(AttackResult result, NavigationBase owner)
    {
        FlyingNumbers.FlyNumberType type = FlyingNumbers.FlyNumberType.DamageNormal;
        string begin = string.Empty;
        string end = string.Empty;
        switch (result.DamageKind)
        {
            case AttackResult.DamageKinds.Normal: type = FlyingNumbers.FlyNumberType.DamageNormal; break;
            case AttackResult.DamageKinds.Critical: type = FlyingNumbers.FlyNumberType.DamageCritical; break;
            case AttackResult.DamageKinds.Dodge: type = FlyingNumbers.FlyNumberType.DamageReduced; break;
            case AttackResult.DamageKinds.ShieldAbsorb: type = FlyingNumbers.FlyNumberType.DamageReduced; break;
            case AttackResult.DamageKinds.Heal: type = FlyingNumbers.FlyNumberType.Heal; begin = "+"; end = string.Empty; break;
            case AttackResult.DamageKinds.RestoreEnergy: type = FlyingNumbers.FlyNumberType.RefillEnergy; begin = "+"; end = string.Empty; break;
        }
        string sV = System.Math.Max(1, Mathf.RoundToInt(result.Damage)).ToString();

        if (begin.Length == 0 && owner == PlayerContext.S.BattleShip && result.DamageKind != AttackResult.DamageKinds.Critical)
        {
            begin = "-";
        }
        string text;
        if (type == FlyingNumbers.FlyNumberType.DamageReduced)
        {
            text = Localization.Instance.Get(result.DamageKind == AttackResult.DamageKinds.ShieldAbsorb ? "Battle.Reflect" : "Battle.Evade");
        }
        else
        {
            text = begin + sV + end;
        }
        FlyingNumbers.Instance.Spawn(owner, type, text, _numbers);
    }

    /// <summary>
    /// Adds a new effect component to this ship for each use, but only while the ship has a target.
    /// The lightning types spread over listObjects, and the other two groups go from this ship to
    /// its target. Other ability types do nothing here. The ability sound plays only when an effect
    /// started and a sound name is set.
    /// </summary>
    public void PlayEffectForAbility(Ability ability, List<GameObject> listObjects, Vector2 endPos, BattleActions.ManualAction onHit)
    {
        bool hasSound = false;
        switch (ability.I.Type)
        {
            case AbilityTypes.Discharge:
            case AbilityTypes.ChainLightning:
            case AbilityTypes.LightningStorm:
                if (context.BattleShip.Target != null)
                {
                    ChainLightingEffect lightEffect = gameObject.AddComponent<ChainLightingEffect>();
                    lightEffect.PlayEffect(context.BattleShip.gameObject, listObjects, ability.I, onHit);
                    hasSound = true;
                }
                break;

            case AbilityTypes.TelekineticThrow:
            case AbilityTypes.Ravage:
            case AbilityTypes.ShockWave:
                if (context.BattleShip.Target != null)
                {
                    TelekinesisEffect throwEffect = gameObject.AddComponent<TelekinesisEffect>();
                    throwEffect.PlayEffect(context.BattleShip.gameObject, context.BattleShip.Target.gameObject, ability.I, onHit);
                    hasSound = true;
                }
                break;

            case AbilityTypes.FirePulse:
            case AbilityTypes.HeatBlast:
            case AbilityTypes.Retaliation:
                if (context.BattleShip.Target != null)
                {
                    BurnoutEffect burnoutEffect = gameObject.AddComponent<BurnoutEffect>();
                    burnoutEffect.PlayEffect(context.BattleShip.gameObject, context.BattleShip.Target.gameObject, ability.I, onHit);
                    hasSound = true;
                }
                break;
        }
        if (hasSound && ability.I.Sound != null && ability.I.Sound.Length > 0)
        {
            Useful.AddSoundAndPlayAutoDestroy(transform, ability.I.Sound, null);
        }
    }

    /// <summary>
    /// Adds the damage-over-time effect for the buff type only when no component of that type is
    /// already on the ship. A second buff of the same type therefore leaves the running effect
    /// unchanged.
    /// </summary>
    public void PlayEffectForBuff(Buff buff)
    {
        Log.Info(Log.Subsystems.Effects, "VisualShip.PlayEffectForBuff, owner: " + context + ", buff: " + buff.I.Name);

        if (buff != null)
        {
            switch (buff.I.Type)
            {
                case BuffTypes.Fire:
                    FireDotEffect obj = gameObject.GetComponent<FireDotEffect>();
                    if (obj == null)
                    {
                        obj = gameObject.AddComponent<FireDotEffect>();
                        obj.PlayEffect(this);
                    }
                    break;
                case BuffTypes.Disruption:
                    DisruptionDotEffect dis = gameObject.GetComponent<DisruptionDotEffect>();
                    if (dis == null)
                    {
                        dis = gameObject.AddComponent<DisruptionDotEffect>();
                        dis.PlayEffect(this);
                    }
                    break;
                case BuffTypes.Radiation:
                    RadiationDotEffect rad = gameObject.GetComponent<RadiationDotEffect>();
                    if (rad == null)
                    {
                        rad = gameObject.AddComponent<RadiationDotEffect>();
                        rad.PlayEffect(this);
                    }
                    break;
                case BuffTypes.Cavitation:
                    CavitationDotEffect cav = gameObject.GetComponent<CavitationDotEffect>();
                    if (cav == null)
                    {
                        cav = gameObject.AddComponent<CavitationDotEffect>();
                        cav.PlayEffect(this);
                    }
                    break;
                case BuffTypes.Destabilization:
                    DestabilizationDotEffect dest = gameObject.GetComponent<DestabilizationDotEffect>();
                    if (dest == null)
                    {
                        dest = gameObject.AddComponent<DestabilizationDotEffect>();
                        dest.PlayEffect(this);
                    }
                    break;
                case BuffTypes.Overheat:
                    OverheatDotEffect over = gameObject.GetComponent<OverheatDotEffect>();
                    if (over == null)
                    {
                        over = gameObject.AddComponent<OverheatDotEffect>();
                        over.PlayEffect(this);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Finds the component for the buff type and calls StopEffect on it. When no such component
    /// exists, nothing happens. The component is not removed here.
    /// </summary>
    public void StopEffectForBuff(Buff buff)
    {
        Log.Info(Log.Subsystems.Effects, "VisualShip.StopEffectForBuff, owner: " + context + ", buff: " + buff.I.Name);

        if (buff != null)
        {
            switch (buff.I.Type)
            {
                case BuffTypes.Fire:
                    FireDotEffect fire = gameObject.GetComponent<FireDotEffect>();
                    if (fire != null)
                    {
                        fire.StopEffect();
                    }
                    break;
                case BuffTypes.Disruption:
                    DisruptionDotEffect dis = gameObject.GetComponent<DisruptionDotEffect>();
                    if (dis != null)
                    {
                        dis.StopEffect();
                    }
                    break;
                case BuffTypes.Radiation:
                    RadiationDotEffect rad = gameObject.GetComponent<RadiationDotEffect>();
                    if (rad != null)
                    {
                        rad.StopEffect();
                    }
                    break;
                case BuffTypes.Cavitation:
                    CavitationDotEffect cav = gameObject.GetComponent<CavitationDotEffect>();
                    if (cav != null)
                    {
                        cav.StopEffect();
                    }
                    break;
                case BuffTypes.Destabilization:
                    DestabilizationDotEffect dest = gameObject.GetComponent<DestabilizationDotEffect>();
                    if (dest != null)
                    {
                        dest.StopEffect();
                    }
                    break;
                case BuffTypes.Overheat:
                    OverheatDotEffect over = gameObject.GetComponent<OverheatDotEffect>();
                    if (over != null)
                    {
                        over.StopEffect();
                    }
                    break;
            }
        }
    }
    /// <summary>
    /// Always removes the current engine fire first, so calling with false just clears it. With
    /// true the count follows ship size: 1 for small, 2 for medium or big, capped by the number of
    /// H_Trail_ hooks. A medium ship with one trail hook gets one fire.
    /// </summary>
    public void DamageEngineEffect(bool bStart)
    {
        foreach (GameObject effect in listDamageEffect)
        {
            Destroy(effect);
        }
        listDamageEffect.Clear();

        if (bStart)
        {
            ShipParams shipP = Model.GetComponentInChildren<ShipParams>();
            if(shipP!=null)
            {
                int num = 0;
                switch(shipP.size)
                {
                    case ShipParams.ShipSize.Small: num = 1; break;
                    case ShipParams.ShipSize.Medium: num = 2; break;
                    case ShipParams.ShipSize.Big: num = 2; break;
                }
                num = Mathf.Min(num, listTrail.Count);
                for (int t = 0; t < num; t++)
                {
                    Transform hook = listTrail[t];
                    GameObject fireEffect = Instantiate(damageEnginePrefab) as GameObject;
                    if (EnvironmentParams.S != null)
                    {
                        // Applies the scene's environment settings to the new fire when an
                        // EnvironmentParams instance exists.
                        EnvironmentParams.S.ApplyTo(fireEffect, true);
                    }
                    fireEffect.transform.parent = hook;
                    fireEffect.transform.localPosition = Vector3.zero;
                    fireEffect.transform.localRotation = Quaternion.identity;

				listDamageEffect.Add(fireEffect);
                }
            }
        }
    }
    public void SelectColor()
    {
        if (Siluet != null)
        {
            Siluet.gameObject.SetActiveRecursively(false);
        }
    }
    public void RestoreColor()
    {
        if (Siluet != null)
        {
            Siluet.gameObject.SetActiveRecursively(true);
        }
    }

    /// <summary>
    /// Shorthand overload: no shot is a shield shot, and the gun class is Laser.
    /// </summary>
    public void ShootTarget(NavigationBase target, int slotId, bool isAutoTurret, BattleActions.ManualAction hitAction, int countShoot, float shootInterval, float volleyInterval,AbilityStaticInfo ability)
    {
        ShootTarget(target, slotId, isAutoTurret, Useful.FillWithValue(new bool[countShoot], false), hitAction, countShoot, shootInterval, volleyInterval,ability,GunClass.Laser);
    }
    /// <summary>
    /// Does nothing for a null target. isShieldShot holds one flag per shot. With isAutoTurret
    /// false, slotId indexes listVisualWeapons, where only slot 0 exists.
    /// </summary>
    public void ShootTarget(NavigationBase target,int slotId, bool isAutoTurret, bool[] isShield, BattleActions.ManualAction hitAction, int countShoot, float shootInterval, float volleyInterval, AbilityStaticInfo ability, GunClass gunClass)
    {
        if (target != null)
        {
            //Выбор выстрелов
            VisualWeapon visualWeapon = isAutoTurret ? autoTurretVisualWeapon : listVisualWeapons[slotId];
            //Если weapon отображается
            if (visualWeapon != null)
            {
                visualWeapon.shoot(isShield, hitAction, countShoot, shootInterval, volleyInterval, target, ability,gunClass);
            }
        }
    }
    /// <summary>
    /// Fires a single shot at the asteroid and builds a Mining ability in the Attack group on the
    /// spot.
    /// </summary>
    public void ShootAsteroid( NavigationBase target, int effectIndex, int slotId, BattleActions.ManualAction hitAction, float shootInterval, float volleyInterval)
    {
        VisualWeapon visualWeapon = listVisualWeapons[slotId];
        if (visualWeapon != null)
        {
            visualWeapon.shoot(new bool[1], hitAction, 1, shootInterval, volleyInterval, target, new AbilityStaticInfo() { Type = AbilityTypes.Mining, Group = AbilityGroups.Attack },GunClass.Laser);
        }
    }

    /// <summary>
    /// Stops the entries in listVisualWeapons only. The auto turret's visual weapon is not
    /// included.
    /// </summary>
    public void StopShootingAndClearEffects()
    {
        foreach (var vw in listVisualWeapons)
        {
            if (vw != null)
            {
                vw.StopShootingAndClearEffects();
            }
        }
    }

    /// <summary>
    /// The hit is then updated each frame in LateUpdate until its Update filters it out.
    /// </summary>
    public void AddShieldHit(Visuals.ShieldHit hit)
    {
        shieldHits.Items.Add(hit);
    }

    /// <summary>
    /// Draws a test ray from this ship's battle transform to the rocket with laserTrailPrefab.
    /// </summary>
    public void ShootRocketTest(BattleRocket rocket)
    {
        turretRays.Items.Add(new Visuals.TurretTestRay(context.BattleShip.transform, rocket.transform, laserTrailPrefab, 0.1f));
    }
    /// <summary>
    /// Replaces any current power-shot effect. A GameObject named "Boss" gets the big electro
    /// prefab, and any other gets the middle one.
    /// </summary>
    public void ShowPowerShootHit()
    {
        if (effectPowerShoot)
        {
            Destroy(effectPowerShoot);
        }
        GameObject obj;
        if (this.gameObject.name == "Boss")
        {
            obj = Instantiate(prefabElectroBig) as GameObject;
        }
        else
        {
            obj = Instantiate(prefabElectro) as GameObject;
        }
        obj.transform.parent = transform;
        obj.transform.localPosition = Vector3.zero;

        effectPowerShoot = obj;
        timeDisablePowerShoot = SpaceTime.time + 3.5f;
    }

    public void ShowPowerShootLaser()
    {
        if (context.BattleShip.Target == null)
        {
            return;
        }
    }

	/// <summary>
	/// Stops engine sound, then explodes with the explosion clip for the ship's class. Returns the
	/// wreck model, or null when Explode did not create one.
	/// </summary>
	public GameObject Die(Vector3 velocity)
    {
        EngineOff();
        GameObject explModel;
        // Активируются сработки взрыва корабля (анимации и далее по тексту)
        // Разлет осколков корабля, свободное вращение и далее:
		Explode(this, out explModel, velocity, SoundManager.instance.GetExplosionClip(context.Ship.Class));
		return explModel;
    }

    /// <summary>
    /// Attaches the ship's burn-on-death effect at the model's origin, when its ShipParams defines
    /// one.
    /// </summary>
    public static void SpawnDeathBurn(GameObject model)
    {
        ShipParams shipP = model.GetComponentInChildren<ShipParams>();
        if (shipP != null && shipP.BurnDeathEffect != null)
        {
            GameObject burnModel = Instantiate(shipP.BurnDeathEffect) as GameObject;
            burnModel.transform.parent = model.transform;
            burnModel.transform.localPosition = Vector3.zero;
            burnModel.transform.localRotation = Quaternion.identity;
            burnModel.transform.localScale = Vector3.one;
        }
    }

	/// <summary>
	/// Returns true only when the ShipParams explosion model has an ExplodedShip component. In that
	/// case the wreck is placed at Model's world pose under the free-space objects, IsExploding is
	/// set and the wreck plays. Otherwise any wreck made here is destroyed, explModel ends up null
	/// and the result is false.
	/// </summary>
	public static bool Explode(VisualShip vs, out GameObject explModel, Vector3 velocity, 
                               AudioClip sound = null)
    {
        explModel = null;
        //ищем начало эксплоуда
        ShipParams shipP = vs.Model.GetComponentInChildren<ShipParams>();
        if (shipP == null)
        {
            return false;
        }
        if (shipP.explosionModel != null)
        {
            explModel = Instantiate(shipP.explosionModel) as GameObject;
            explModel.transform.parent = FreeSpaceLevel.S.freeSpaceObjects.transform;
            explModel.transform.position = vs.Model.transform.position;
            explModel.transform.rotation = vs.Model.transform.rotation;
            ExplodedShip esp = explModel.GetComponent<ExplodedShip>();
            if (esp != null)
            {
                vs.IsExploding = true;
				esp.Play(vs, shipP.DeathRollSpeed, velocity, sound);
                return true;
            }
            else
            {
                //Делаем попытку удалить "никчемный" ручной экплоуд, если компонента нет, то
                //мы его и не запускали, а просто проигнорим результат false, ибо это тривиальный экплоуд
                Destroy(explModel);
                explModel = null;
            }
        }
        return false;
    }

    /// <summary>
    /// Spawns the HP refill effect on the ship. LateUpdate destroys it two seconds later.
    /// </summary>
    public void RefillHPEffect()
    {
        refillHPEffect = Instantiate(refillHPPrefab) as GameObject;
        refillHPEffect.transform.parent = transform;
        refillHPEffect.transform.localPosition = Vector3.zero;
        refillHPEffectTime = SpaceTime.time + 2f; //f == Время действия самого эффекта
    }

    /// <summary>
    /// Spawns the energy refill effect, which expires two seconds later the same way.
    /// </summary>
    public void RefillEnergyEffect()
    {
        refillEnergyEffect = Instantiate(refillEnergyPrefab) as GameObject;
        refillEnergyEffect.transform.parent = transform;
        refillEnergyEffect.transform.localPosition = Vector3.zero;
        refillEnergyEffectTime = SpaceTime.time + 2f;
    }

    /// <summary>
    /// Collects H_Hit_ hooks with numbers 0, 1, 2 and so on until the first one that is missing. A
    /// gap in the numbering ends the search.
    /// </summary>
    private void initHitEllipse()
    {
        int num = 0;
        while (true)
        {
#region Loop exit condition

            var hookObject = Useful.getHookObject(Model.transform, "H_Hit_", num++);
            if (hookObject == null)
            {
                break;
            }

#endregion

            listHitEllipse.Add(hookObject);
        };
    }
    /// <summary>
    /// Adds exactly one visual weapon, built from the drill when mining or the turret otherwise.
    /// With an empty slot it uses the first Drill in ItemReferences, and First needs at least one
    /// to exist. The guns of slots 00 to 09 all go into this one weapon.
    /// </summary>
    private void initWeapon(bool isMining)
    {
        Items.TurretLikeItem[] slots = new Items.TurretLikeItem[] { isMining ? context.Ship.Drill : context.Ship.ItemsInSlots.Turret };

        Transform turretHook;
        var firstTurret = slots[0] ?? ItemUtility.ItemReferences.Values.OfType<Items.Drill>().First();
        if (firstTurret != null)
        {
            int num = 0;
            VisualWeapon vw = new VisualWeapon(this, firstTurret);
            for (int slotId = 0; slotId < 10; slotId++)
            {
				num = 0;
                // Within each two-digit slot, hooks are numbered from 0 until the first gap. A
                // hook that has a child gives its first child as the gun point, otherwise the hook
                // itself.
                while ((turretHook = Useful.getHookObject(Model.transform, "H_Gun_" + slotId.ToString("00") + "_", num++)) != null)
                {
                    if (turretHook.transform.childCount > 0)
                    {
                        vw.addGun(turretHook.transform.GetChild(0));
                    }
                    else
                    {
                        vw.addGun(turretHook);
                    }
                }
            }
            listVisualWeapons.Add(vw);
        }
        else
        {
            listVisualWeapons.Add(null);
        }

        // Builds the auto turret from H_Turret_ hooks with the same slot and numbering scheme, but
        // only when the ship carries an AutoTurret.
        Items.AutoTurret autoTurret = context.Ship.ItemsInSlots.AutoTurret;
        if (autoTurret != null)
        {
            int num = 0;
            VisualWeapon vw = new VisualWeapon(this, autoTurret);
            for (int slotId = 0; slotId < 10; slotId++)
            {
                num = 0;
                while ((turretHook = Useful.getHookObject(Model.transform, "H_Turret_" + slotId.ToString("00") + "_", num++)) != null)
                {
                    if (turretHook.transform.childCount > 0)
                    {
                        vw.addGun(turretHook.transform.GetChild(0));
                    }
                    else
                    {
                        vw.addGun(turretHook);
                    }
                }
            }
            autoTurretVisualWeapon = vw;
        }
    }
    /// <summary>
    /// Collects H_FireSmoke_ hooks and fills arrayNumDamageEngine with the identity indices. It
    /// then collects the H_Trail_ hooks that DamageEngineEffect uses.
    /// </summary>
    private void initDamageEngineHooks()
    {
        Transform hook;
        int num = 0;
        while ((hook = Useful.getHookObject(Model.transform, "H_FireSmoke_", num++)) != null)
        {
            listDamageEngineHooks.Add(hook);
        }
        int hookCount = listDamageEngineHooks.Count;
        arrayNumDamageEngine = new int[hookCount];
        for (int t = 0; t < hookCount; t++)
        {
            arrayNumDamageEngine[t] = t;
        }
        // Resets the running hook number so the trail search starts again at index 0.
        num = 0;
        //Трейлы
        while ((hook = Useful.getHookObject(Model.transform, "H_Trail_", num++)) != null)
        {
            listTrail.Add(hook);
        }
    }

    #region UIFrameIndicator.IDataProvider
    public UIFrameIndicator.ViewType ViewType
    {
        get { return UIFrameIndicator.ViewType.Battle; }
    }

    /// <summary>
    /// Shows the fleet title when the ship's name is not overridden and a fleet exists. Otherwise
    /// it shows the ship's own name.
    /// </summary>
    public string ObjectName
    {
        get
        {
            return
                !context.Ship.IsNameOverriden && context.BattleShip != null && context.BattleShip.Fleet != null
                ? context.BattleShip.Fleet.Title
                : context.Ship.Name;
        }
    }

    /// <summary>
    /// Battle frames show no level and no action progress, so these return fixed empty values.
    /// </summary>
    public int Level
    {
        get { return 0; }
    }

    /// <summary>
    /// Read live from the ship data each time, so the frame follows HP changes.
    /// </summary>
    public float MaxHealth
    {
        get { return context.Ship.MaxHP; }
    }
    public float Health
    {
        get { return context.Ship.HP; }
    }
    public float MaxActionProgress
    {
        get { return 0.0f; }
    }

    public float ActionProgress
    {
        get { return 0.0f; }
    }

    public bool IsActionProgressVisible
    {
        get { return false; }
    }
    public string ActionLabel
    {
        get { return string.Empty; }
    }

	bool isVisible;
	/// <summary>
	/// The setter acts only on a real change. It activates or deactivates Model, clears
	/// IsExploding, and shows the shield field only when visible and enabled. When the ship is
	/// shown again, it resets the trails so they do not stretch from the old position.
	/// </summary>
	public bool 		IsVisible
	{	get	{ 	return isVisible; }
		set {
				if (isVisible != value) 
				{	isVisible = value;
					Model.SetActiveRecursively(value);
					IsExploding = false;

                    if (shieldField != null)
                    {
                        shieldField.SetActiveRecursively(isVisible ? isShieldFieldEnabled : false);
                    }

					if (isVisible) { ResetTrails(); }
				}
			}
	}
    /// <summary>
    /// Set by Explode when the wreck starts playing. Any change to IsVisible clears it.
    /// </summary>
    public bool IsExploding { get; set; }

	/// <summary>
	/// Calls Reset on every AdvTrailRenderer under the ship.
	/// </summary>
	public void ResetTrails()
	{
		foreach (var it in gameObject.GetComponentsInChildren<AdvTrailRenderer>()) { 
			it.Reset(); 
		}
	}
	
	/// <summary>
	/// Calls _Clear on every AdvTrailRenderer under the ship.
	/// </summary>
	public void ClearTrails() 
	{ 
		foreach (var it in gameObject.GetComponentsInChildren<AdvTrailRenderer>()) { 
			it._Clear(); 
		}
	}
	/// <summary>
	/// Kills every trail with a 0.3-second fade.
	/// </summary>
	public void KillTrails() 
	{
		foreach (var a in gameObject.GetComponentsInChildren<AdvTrailRenderer>())
		{
			a.DeathFadeTime = 0.3f;
			a.Kill();
		}
	}


	#endregion

	//Shield
	bool isShieldFieldEnabled = false;
	/// <summary>
	/// On a change, turns the shield field on or off directly, without checking isVisible. The
	/// IsVisible setter later applies this flag when the ship is shown or hidden.
	/// </summary>
	public bool 		IsShieldFieldEnabled
	{	get	{ 	return isShieldFieldEnabled; }
		set {
				if (isShieldFieldEnabled!=value) 
				{	isShieldFieldEnabled = value;

					if (shieldField!=null)
					{
						if (isShieldFieldEnabled) 
						{	shieldField.SetActiveRecursively(true);
						}
						else 
						{	shieldField.SetActiveRecursively(false);
						}
					}
				}
			}
	}
	Async shieldFieldAnimationOperation = null;

	/// <summary>
	/// Goes through the property, so the shield field is deactivated at once.
	/// </summary>
	public void DisableShieldFieldInstantly()
	{
		IsShieldFieldEnabled = false;
	}
    /// <summary>
    /// Stops visual weapon effects, removes the engine sound object and drops the navigation
    /// reference when the ship object is destroyed.
    /// </summary>
    void OnDestroy()
    {
        StopShootingAndClearEffects();
        Destroy(soundObject);
        NavigationObject = null;
    }
}
