/*
 * Holds a body's planar motion state, namely position on the world x/z plane, a course direction,
 * a speed magnitude and roll, and hands control to navigators each frame. Position maps a Vector2
 * onto transform x and z, while PositionY carries the height separately. Navigators are registered
 * through AddNavigator. Update picks the active navigator with the highest priority and calls its
 * Move with SpaceTime.deltaTime, unless the player context is paused.
 */
using Navigators;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

/// <summary>
/// OptIn means only members marked JsonProperty are serialized, so RotationWithoutRoll, the virtual
/// tuning properties and Navigators are left out.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public abstract class NavigationBase : MonoBehaviorShimInterface
{
    internal Quaternion RotationWithoutRoll;
    [JsonProperty]
    internal Vector2 Course;
    [JsonProperty]
    internal float SpeedMagnitude;
    [JsonProperty]
    [DefaultValue(0.5f)]
    internal float Roll = 0.5f;

    public virtual float SustainedSpeed { get; set; }

    public virtual float LinearAcceleration { get; set; }
    public virtual float AngularAcceleration { get; set; }

    public virtual float RollSpeed { get; set; }
    public virtual float RollMaxAngle { get; set; }

    /// <summary>
    /// Uses v²/a, so speed 10 with angular acceleration 20 gives radius 5; with zero acceleration
    /// the float division gives infinity, or NaN at zero speed.
    /// </summary>
    public float CurrentTurnRadius { get { return SpeedMagnitude * SpeedMagnitude / AngularAcceleration; } }
    public float CollisionRadius { get; protected set; }

    internal Vector2? LastStepPosition { get; set; }

    internal Transform Transform { get { return transform; } }
    /// <summary>
    /// Course.y becomes the world z component, so the result has no vertical part.
    /// </summary>
    internal Vector3 Speed { get { return new Vector3(Course.x, 0, Course.y) * SpeedMagnitude; } }

    [JsonProperty]
    internal Vector2 Position
    {
        get
        {
            var pos = transform.position;
            return new Vector2(pos.x, pos.z);
        }
        // Keeps the current height; only x and z are replaced.
        set { transform.position = new Vector3(value.x, transform.position.y, value.y); }
    }

    [JsonProperty]
    internal float PositionY
    {
        get { return transform.position.y; }
        set
        {
            var pos = transform.position;
            transform.position = new Vector3(pos.x, value, pos.z);
        }
    }

    internal List<INavigator> Navigators = new List<INavigator>();

    public virtual NavigationBase BaseTarget { get; protected set; }

    public override void Update()
    {
        if (PlayerContext.S.IsPaused)
        {
            return;
        }
        INavigator curNavigator = null;
        // With a strict greater-than test, a navigator at int.MinValue + 1 or lower is never
        // chosen, and on equal priority the earliest in the list wins.
        int curPriority = int.MinValue + 1;
        for (var i = 0; i < Navigators.Count; ++i)
        {
            var navigator = Navigators[i];
            if (navigator.IsActive && navigator.Priority > curPriority)
            {
                curNavigator = navigator;
                curPriority = navigator.Priority;
            }
        }
        if (curNavigator != null && curNavigator.IsActive)
        {
            curNavigator.Move(SpaceTime.deltaTime);
        }
    }

    public void ResetNavigation()
    {
        Position = Vector2.zero;
        PositionY = 0;
        Course = Vector2.zero;
        SpeedMagnitude = 0;
        // Restores the same 0.5 roll used as the field's initial value.
        Roll = 0.5f;
    }

    public void AddNavigator(INavigator navigator)
    {
        Navigators.Add(navigator);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Navigators = null;
    }
}
