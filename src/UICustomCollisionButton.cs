/*
 * A checked image button with two hit tests. If the sphere collider is disabled at Awake, it uses
 * custom collisions: two buttons intersect when their PrimaryCustomCollisionPos points are within
 * the collider radius. Otherwise the colliders' bounds are compared. ProcessEvent sends press,
 * click and double-click events to the matching callbacks. In tutorial mode or with a locked
 * interface, it drops events unless this button is in the tutorial button list.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UICustomCollisionButton : UICheckedImageButton
{
    #region Protected members

    protected float sphereCollisionRadius;
    protected float squareCollisionRadius;

    #endregion Protected members

    public bool UseCustomCollisions { get; set; }

    public float SquareCollisionRadius
    {
        get
        {
            return squareCollisionRadius;
        }
    }

    public override void Awake()
    {
        base.Awake();
        if (sphereCollision != null)
        {
            sphereCollisionRadius = sphereCollision.radius;
            // The radius is squared so it can be compared against sqrMagnitude without a square
            // root. For example, a radius of 3 gives 9, and points 2 apart on each axis (8)
            // intersect.
            squareCollisionRadius = sphereCollisionRadius * sphereCollisionRadius;
            // A disabled sphere collider at Awake switches this button to custom collisions.
            UseCustomCollisions = !sphereCollision.enabled;
        }
    }

    public Vector2 PrimaryCustomCollisionPos { get; set; }

    public bool Intersects(UIArrowButton button)
    {
        if (UseCustomCollisions)
        {
            // Only this button's radius is used; the other button's radius is ignored.
            return (PrimaryCustomCollisionPos - button.PrimaryCustomCollisionPos).sqrMagnitude <= SquareCollisionRadius;
        }
        else
        {
            return sphereCollision.bounds.Intersects(button.SphereCollision.bounds);
        }
    }

    public void ProcessEvent(UICamera.EventType eventType, object data)
    {
        if (TutorialController.TutorialMode || PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked)
        {
            if (!UIComplexImageButton.GetTutorialButtonsList().Contains(this))
            {
                return;
            }
        }
        if (eventType == UICamera.EventType.ON_PRESS)
        {
            // ON_PRESS data must be a boxed bool. Event types other than the three handled here
            // are ignored.
            OnPressCallback((bool)data);
        }
        else if (eventType == UICamera.EventType.ON_CLICK)
        {
            OnClickCallback();
        }
        else if (eventType == UICamera.EventType.ON_DOUBLE_CLICK)
        {
            OnDoubleClickCallback();
        }
    }

}
