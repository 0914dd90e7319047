/*
 * Animates and fires one gun mount. tick yaws the "Base" child and pitches the "Barrel" child
 * toward a target at a limited rate, and shoot launches an effect from the next "H_Shoot_" hook
 * through a WeaponEffectSystem. The angle still to turn after each tick is kept in lastDeltaMax,
 * which isAim reads. initWeapon finds the parts and records their rest directions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Visuals;
using BattleActions;

public class VisualWeaponModel
{
    /// <summary>
    /// The owner is set before initWeapon because initWeapon reads VisualWeapon.Ship. The effect
    /// system is built last, after the parts have been found.
    /// </summary>
    public VisualWeaponModel(VisualWeapon owner, Transform weapon)
    {
        this.VisualWeapon = owner;
        weaponTransform = weapon;
        initWeapon();
        effectSystem = new WeaponEffectSystem(this);
    }

    public VisualWeapon VisualWeapon { get; private set; }

    private Transform weaponTransform;
    private Transform weaponBaseTransform;
    private Transform weaponGunTransform;

    private float minAngleBase;
    private float maxAngleBase;
    private float minAngleGun;
    private float maxAngleGun;
    private Vector3 startBaseDir;
    private Vector3 startGunDir;

    /// <summary>
    /// Base turn speed in degrees per second; the barrel uses the same value as a per-tick cap.
    /// </summary>
    private float ANGLES_PER_SECOND = 180;

    /// <summary>
    /// Muzzle hooks found by initWeapon, which shoot fires from in turn.
    /// </summary>
    private List<Transform> listHGun = new List<Transform>();

    private int barrelRotate = 0;
    /// <summary>
    /// Starts at MaxValue so that isAim is false until the first tick.
    /// </summary>
    private float lastDeltaMax = float.MaxValue;
    private WeaponEffectSystem effectSystem;

    private SwapList<LaserRay> laserRays = new SwapList<LaserRay>();

    public void tick(Transform target)
    {
        this.laserRays.Filter(a => a.Update());

        // Yaw error is the signed angle between the base's X axis and the target's projection onto
        // the base's XZ plane, with the sign taken from z.
        Vector3 destAngle = weaponBaseTransform.InverseTransformPoint(target.position);
        float deltaAngle = Mathf.Sign(destAngle.z) * Vector3.Angle(new Vector3(1, 0, 0), new Vector3(destAngle.x, destAngle.z, 0));

        // Current yaw is measured against the rest direction startBaseDir, with the sign taken
        // from the cross product.
        Vector3 nowDir = weaponTransform.InverseTransformDirection(weaponBaseTransform.right);
        Vector3 sideDir = Vector3.Cross(startBaseDir, nowDir);
        float nowAngle = Mathf.Sign(-sideDir.y) * Vector3.Angle(startBaseDir, nowDir);

        // The resulting yaw is wrapped into -180..180. If wrapping flips its sign and turning
        // through ±180 is shorter than the direct sum, the turn direction is reversed.
        float destAngle2 = nowAngle + deltaAngle;
        if (destAngle2 < -180) destAngle2 = 360 + destAngle2;
        if (destAngle2 > 180) destAngle2 = destAngle2 - 360;
        if (Mathf.Sign(destAngle2) != Mathf.Sign(nowAngle))
        {
            if (Mathf.Abs(Mathf.Abs(nowAngle) - 180) < Mathf.Abs(nowAngle + deltaAngle))
            {
                deltaAngle = -deltaAngle;
            }
        }

        // Keeps the base within its limits, which initWeapon sets to a full circle.
        if (nowAngle + deltaAngle > maxAngleBase) deltaAngle = maxAngleBase - nowAngle;
        if (nowAngle + deltaAngle < minAngleBase) deltaAngle = minAngleBase - nowAngle;

        lastDeltaMax = deltaAngle;

        // Rate limit example: with deltaTime 0.02 the base turns at most 3.6°, so from 30° needed,
        // 26.4 is left in lastDeltaMax.
        float tickAngle = ANGLES_PER_SECOND * SpaceTime.deltaTime;
        deltaAngle = Mathf.Clamp(deltaAngle, -tickAngle, tickAngle);

        lastDeltaMax = Mathf.Abs(lastDeltaMax) - Mathf.Abs(deltaAngle);

        weaponBaseTransform.RotateAroundLocal(-Vector3.up, deltaAngle * Mathf.Deg2Rad);

        // The same steps repeat for barrel pitch in the barrel's XY plane, with limits of -10 to
        // 90.
        destAngle = weaponGunTransform.InverseTransformPoint(target.position);
        deltaAngle = Mathf.Sign(destAngle.y) * Vector3.Angle(new Vector3(1, 0, 0), new Vector3(destAngle.x, destAngle.y, 0));

        nowDir = weaponBaseTransform.InverseTransformDirection(weaponGunTransform.right);
        sideDir = Vector3.Cross(startGunDir, nowDir);
        nowAngle = Mathf.Sign(sideDir.z) * Vector3.Angle(startGunDir, nowDir);

        destAngle2 = nowAngle + deltaAngle;
        if (destAngle2 < -180) destAngle2 = 360 + destAngle2;
        if (destAngle2 > 180) destAngle2 = destAngle2 - 360;
        if (Mathf.Sign(destAngle2) != Mathf.Sign(nowAngle))
        {
            if (Mathf.Abs(Mathf.Abs(nowAngle) - 180) < Mathf.Abs(nowAngle + deltaAngle))
            {
                deltaAngle = -deltaAngle;
            }
        }

        if (nowAngle + deltaAngle > maxAngleGun) deltaAngle = maxAngleGun - nowAngle;
        if (nowAngle + deltaAngle < minAngleGun) deltaAngle = minAngleGun - nowAngle;

        float rest = deltaAngle;

        // The barrel step is capped at ±ANGLES_PER_SECOND per tick, without deltaTime scaling.
        deltaAngle = Mathf.Clamp(deltaAngle, -this.ANGLES_PER_SECOND, this.ANGLES_PER_SECOND);

        rest = Mathf.Abs(rest) - Mathf.Abs(deltaAngle);

        // lastDeltaMax keeps the larger of the base and barrel angles still to turn.
        if (rest > lastDeltaMax)
        {
            lastDeltaMax = rest;
        }

        weaponGunTransform.RotateAroundLocal(Vector3.forward, deltaAngle * Mathf.Deg2Rad);
    }

    public bool isAim()
    {
        // The gun counts as aimed once neither part has 10 or more degrees left to turn.
        return lastDeltaMax < 10;
    }

    public float shoot(NavigationBase target, GameObject hitObject, bool inShield, EffectWeaponType effectType, int collidingLayer, Action hitAction, AbilityTypes type, bool isSoundShoot)
    {
        float innerInterval = 0f;

        // barrelRotate cycles through the hooks: with 2 hooks, shots 0, 1 and 2 use hooks 0, 1 and
        // 0.
        Transform shootPoint = listHGun[barrelRotate % listHGun.Count];

        ShieldHit shieldHit = null;

        VisualShip vShip = null;
        BattleShip battle = null;
        if (target is BattleShip)
        {
            battle = (BattleShip)target;
            vShip = battle.Context.VisualShip;
        }

        // A shield hit reads the target as a BattleShip, registering a ShieldHit on its visual
        // ship.
        if (inShield)
        {
            shieldHit = new ShieldHit(battle.Context.VisualShip.ShieldHitPrefab, 0.3f, 0.4f, battle);
            vShip.AddShieldHit(shieldHit);
        }

        float hitTime = effectSystem.shoot(shootPoint, hitObject.transform, 0.4f, inShield, shieldHit, collidingLayer, hitAction, type, effectType, vShip, isSoundShoot);

        // A negative hit time becomes 0.
        innerInterval = Mathf.Max(innerInterval, hitTime);

        barrelRotate++;

        return innerInterval;
    }

    public void ClearShootEffects()
    {
        effectSystem.ClearEffects();
    }

    private void initWeapon()
    {
        listHGun.Clear();

        weaponBaseTransform = Useful.findChildByName(weaponTransform, "Base");
        weaponGunTransform = Useful.findChildByName(weaponTransform, "Barrel");

        // A missing part falls back to the mount transform itself, which then both yaws and
        // pitches.
        if (weaponBaseTransform == null) weaponBaseTransform = weaponTransform;
        if (weaponGunTransform == null) weaponGunTransform = weaponTransform;

        int index = 0;
        Transform ob;
        // Hooks are read by index from 0 until the first missing index, so a gap ends the search.
        while ((ob = Useful.getHookObject(weaponGunTransform, "H_Shoot_", index++)) != null)
        {
            listHGun.Add(ob);
        }

        // Rest directions recorded here are the zero angles that tick measures yaw and pitch from.
        startBaseDir = this.VisualWeapon.Ship.transform.InverseTransformDirection(weaponBaseTransform.right);
        startGunDir = weaponBaseTransform.InverseTransformDirection(weaponGunTransform.right); ;

        minAngleBase = -180;
        maxAngleBase = 180;
        minAngleGun = -10;
        maxAngleGun = 90;
    }

    public void clear()
    {
        foreach (var item in this.laserRays.Items)
        {
            item.Destroy();
        }

        this.laserRays.Items.Clear();
    }
}
