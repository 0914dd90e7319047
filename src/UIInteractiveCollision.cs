/*
 * A full-screen click catcher. It registers with UICamera for events on its own object and
 * forwards clicks to onClick. Unless IgnoreTutorialMode is set, it swallows every event while
 * tutorial mode is on or the tutorial state locks the interface. Under pixel-perfect scaling it
 * stretches its BoxCollider to the root's active size. The listener is added in Awake and removed
 * in OnDestroy.
 */
using UnityEngine;

public class UIInteractiveCollision : MonoBehaviour
{
    public bool DisableScaling;
    public ClickDelegate onClick;

    public bool IgnoreTutorialMode { get; set; }

    public virtual void Awake()
    {
        Log.Info(Log.Subsystems.Interface, "UIInteractiveCollision awake", false, false);
        UICamera.AddEventsListener(gameObject, onEventCallback);
        // A BoxCollider is required whenever scaling applies. Only x and y are replaced, and z
        // keeps its old value.
        if (!DisableScaling && UIRoot.Root.scalingStyle == UIRoot.Scaling.PixelPerfect)
        {
            BoxCollider boxCollider = GetComponent<BoxCollider>();
            Vector3 size = boxCollider.size;
            size.x = UIRoot.Root.activeWidth;
            size.y = UIRoot.Root.activeHeight;
            boxCollider.size = size;
        }
    }

    public virtual void OnDestroy()
    {
        UICamera.RemoveEventsListener(gameObject);
    }

    private void onEventCallback(UICamera.EventType eventType, object data)
    {
        // Presses and clicks are logged together with the tutorial conditions that decide whether
        // they go through.
        if (eventType == UICamera.EventType.ON_PRESS || eventType == UICamera.EventType.ON_CLICK)
        {
            Log.Info(Log.Subsystems.Interface, "UIInteractiveCollision event: " + eventType.ToString() + ", data: " + (data == null ? "null" : data.ToString()) + ", checking tutorial conds: " + IgnoreTutorialMode + " " + TutorialController.TutorialMode + " " + (PlayerContext.S.TutorialInterfaceState != null && PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked), false, false);
        }
        if (!IgnoreTutorialMode)
        {
            if (TutorialController.TutorialMode || (PlayerContext.S.TutorialInterfaceState != null && PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked))
            {
                return;
            }
        }
        // Only ON_CLICK reaches onClick. Presses and other event types stop here.
        if (onClick != null && eventType == UICamera.EventType.ON_CLICK)
        {
            Log.Info(Log.Subsystems.Interface, "UIInteractiveCollision onClick", false, false);
            onClick();
        }
    }

    public delegate void ClickDelegate();
}
