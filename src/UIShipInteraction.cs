/*
 * Passes raw move, down and up events to the ship view's gesture methods, unless a tutorial or
 * locked interface blocks input. Disabled collapses the box collider to zero size and restores the
 * size recorded in Start.
 */
using UnityEngine;


public class UIShipInteraction : MonoBehaviour
{
    public UIShipView ShipView;

    BoxCollider collision;
    bool bDisabled;
    /// <summary>
    /// Start must have run before this is set, since it assigns collision and the default size.
    /// </summary>
    public bool Disabled
    {
        get
        {
            return bDisabled;
        }
        set
        {
            if (bDisabled != value)
            {
                bDisabled = value;
                collision.size = (bDisabled ? Vector3.zero : defaultCollisionSize);
            }
        }
    }
    Vector3 defaultCollisionSize = Vector3.zero;


    public void OnRawInput(UICamera.RawInputEvent ev)
    {
        // Every event is dropped during tutorial mode or while the player's interface is locked.
        if (TutorialController.TutorialMode || (PlayerContext.S != null && PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked))
            return;

        if (ShipView != null)
        {
            // Other raw event types are ignored.
            switch (ev.type)
            {
                case UICamera.RawEventType.OnMove:
                    ShipView.GestureMove(ev.position, ev.delta); break;
                case UICamera.RawEventType.OnDown:
                    ShipView.GestureDown(ev.position); break;
                case UICamera.RawEventType.OnUp:
                    ShipView.GestureUp(ev.position); break;
            }
        }
    }


    void Start()
    {
        collision = GetComponent<BoxCollider>();
        defaultCollisionSize = collision.size;
    }
}
