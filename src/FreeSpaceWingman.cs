/*
 * Moves a fleet wingman that keeps formation beside its leader and can switch to attacking the
 * player. Init copies the leader's speed and acceleration, derives turn and roll rates from ship
 * stats, and adds one formation navigator. AttackPlayerInFreeSpace adds an attack navigator, which
 * StopAttackingPlayerInFreeSpace removes. Update skips base navigation while there is no level,
 * the game is paused, the ship is not visible or the battle screen is shown.
 */
using System;
using System.Linq;
using UnityEngine;

public class FreeSpaceWingman : NavigationBase
{
    public override NavigationBase BaseTarget
    {
        get { return BehaviorTarget; }
    }

    public CommonContext Context { get; private set; }
    public NavigationBase BehaviorTarget { get; set; }
    public NewFreeSpaceFleet Leader { get; private set; }

    private readonly Vector2 FormFirstPosition = new Vector2(20.0f, -10.0f);

    public void Init(NewFreeSpaceFleet leader, Ship ship, int index)
    {
        Context = ship.Context;
        Leader = leader;
        LinearAcceleration = leader.LinearAcceleration;
        SustainedSpeed = SpeedMagnitude = leader.SustainedSpeed;
        // Centripetal relation v²/r: speed 20 with turn radius 100 gives 4.
        AngularAcceleration = SustainedSpeed * SustainedSpeed / Context.Ship.TurnRadius;
        RollSpeed = 0.5f / Context.Ship.RollTime;
        RollMaxAngle = Context.Ship.RollAngle;
        // Indices pair up by slot, mirrored on x for odd indices: 0 gives (20,-10), 1 gives
        // (-20,-10), 2 gives (40,-20), 3 gives (-40,-20).
        var formOffset = FormFirstPosition * (index / 2 + 1);
        if (index % 2 == 1)
        {
            formOffset.x = -formOffset.x;
        }
        var wingmanFreeSpaceNavigator = new Navigators.WingmanFreeSpaceNavigator(this, leader, formOffset, 1);
        wingmanFreeSpaceNavigator.Init();
        Navigators.Add(wingmanFreeSpaceNavigator);
    }

    public void InitNavigation()
    {
        ((Navigators.WingmanFreeSpaceNavigator)Navigators.Single()).Init();
        Context.VisualShip.ResetTrails();
    }

    public void AttackPlayerInFreeSpace()
    {
        BehaviorTarget = PlayerContext.S.FreeSpacePlayer;
        Navigators.Add(new Navigators.AttackNavigator(this, 999, false,
            30f, 40f, Context.Ship.Speed * 0.1f));
    }

    public void StopAttackingPlayerInFreeSpace()
    {
        BehaviorTarget = null;
        Navigators.RemoveAll(a => a is Navigators.AttackNavigator);
    }

    public override void Update()
    {
        if (FreeSpaceLevel.S == null || PlayerContext.S.IsPaused || !Context.VisualShip.IsVisible ||
            PlayerContext.S.CurrentScreen == GameScreen.Battle) return;

        base.Update();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Context = null;
        BehaviorTarget = null;
        Leader = null;
    }
}
