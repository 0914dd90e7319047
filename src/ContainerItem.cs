/*
 * A single item cell with an icon, a quality frame, a plate and a quantity label, which shows an
 * item tooltip when clicked. Setting CurrentItem picks the frame and plate sprite phases from the
 * item's quality and whether it uses an equipment icon. CustomIcon sets only the icon and drops
 * the item, so clicks then show nothing; clicks are also ignored in tutorial mode or while the
 * interface is locked.
 */
using UnityEngine;

#pragma warning disable 0169
public class ContainerItem : MonoBehaviour
{
    public UISprite Frame;
    public UISprite Icon;
    public UISprite Plate;

    public UILabel QuantityLabel;


    /// <summary>
    /// The order of the members matters, because each value's position is used as a sprite phase.
    /// </summary>
    private enum FrameTypes
    {
        EQUIPMENT_COMMON,
        EQUIPMENT_ADVANCED,
        EQUIPMENT_RARE,

        CONSUMABLE_COMMON,
        CONSUMABLE_ADVANCED,
        CONSUMABLE_RARE
    }

    private enum PlateTypes
    {
        CONSUMABLE_COMMON,
        CONSUMABLE_ADVANCED,
        CONSUMABLE_RARE
    }


    private Item currentItem;
    public Item CurrentItem
    {
        get { return currentItem; }
        set
        {
            currentItem = value;
            Icon.spriteName = currentItem.Icon;

            // A quality outside the three handled cases keeps the common equipment frame and the
            // common plate.
            var frameType = FrameTypes.EQUIPMENT_COMMON;
            var plateType = PlateTypes.CONSUMABLE_COMMON;

            switch (currentItem.Quality)
            {
                case ItemQuality.Advanced:
                    frameType = currentItem.IsEquipmentIcon ? FrameTypes.EQUIPMENT_ADVANCED : FrameTypes.CONSUMABLE_ADVANCED;
                    plateType = PlateTypes.CONSUMABLE_ADVANCED;
                    break;
                case ItemQuality.Common:
                    frameType = currentItem.IsEquipmentIcon ? FrameTypes.EQUIPMENT_COMMON : FrameTypes.CONSUMABLE_COMMON;
                    plateType = PlateTypes.CONSUMABLE_COMMON;
                    break;
                case ItemQuality.Rare:
                    frameType = currentItem.IsEquipmentIcon ? FrameTypes.EQUIPMENT_RARE : FrameTypes.CONSUMABLE_RARE;
                    plateType = PlateTypes.CONSUMABLE_RARE;
                    break;
            }

            // A rare consumable, for example, gives frame phase 5 and plate phase 2.
            Frame.Phase = (int)frameType;
            Plate.Phase = (int)plateType;
        }
    }

    public string CustomIcon
    {
        set
        {
            // With no item set, the click handler shows no tooltip.
            currentItem = null;
            Icon.spriteName = value;
        }
    }

    public string Quantity
    {
        set { QuantityLabel.text = value; }
    }

    private bool bVisible = true;
    public bool Visible
    {
        get { return bVisible; }
        set
        {
            bVisible = value;
            Frame.Visible = bVisible;
            Plate.Visible = bVisible;
            Icon.Visible = bVisible;
            QuantityLabel.Visible = bVisible;
        }
    }


    /// <summary>
    /// Passed to the tooltip call on click.
    /// </summary>
    private BoxCollider collision;


    private void Awake()
    {
        // Registered here and removed in OnDestroy, so the callback lives exactly as long as the
        // object.
        UICamera.AddEventsListener(gameObject, onEventCallback);
        collision = GetComponent<BoxCollider>();
    }

    private void OnDestroy()
    {
        UICamera.RemoveEventsListener(gameObject);
    }

    private void onEventCallback(UICamera.EventType eventType, object data)
    {
        if (TutorialController.TutorialMode || PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked)
        {
            return;
        }

        if (eventType == UICamera.EventType.ON_CLICK)
        {
            if (currentItem != null)
            {
                UIGlobal.ShowInfoTooltip(transform, collision, false, true, currentItem, null);
            }
        }
    }

}
#pragma warning restore 0169
