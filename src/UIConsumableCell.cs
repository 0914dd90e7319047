/*
 * A cooldown button that acts as a draggable consumable slot. It holds an item and its icon
 * sprite, and maps the item's quality to a display phase. During a drag it always runs the base
 * drag handling first. It then passes the drag to the fitting mode controller, but only while that
 * window is on top and has no PVP data. The IDraggableCell members are implemented explicitly and
 * pass straight through to the inherited button members.
 */
using UnityEngine;

public class UIConsumableCell : UICooldownImageButton, IDraggableCell
{
    private enum CellTypes
    {
        CONSUMABLE_COMMON,
        CONSUMABLE_ADVANCED,
        CONSUMABLE_RARE
    }

    private ItemQuality quality;

    public Item EquipmentItem { get; set; }

    public string IconSpriteName
    {
        get
        {
            // Reads the name stored for sprite layer 1, the same layer index the setter writes
            // through SetAllLayersSprite.
            return NormalSpriteNames[1];
        }
        set
        {
            Icon.spriteName = value;
            SetAllLayersSprite(1, value);
        }
    }

    public ItemQuality Quality
    {
        set
        {
            // Any quality not listed below keeps CONSUMABLE_COMMON. For example, Rare gives
            // CONSUMABLE_RARE, which is phase 2 by enum order.
            CellTypes phase = CellTypes.CONSUMABLE_COMMON;
            switch (value)
            {
                case ItemQuality.Advanced:
                    phase = CellTypes.CONSUMABLE_ADVANCED;
                    break;
                case ItemQuality.Common:
                    phase = CellTypes.CONSUMABLE_COMMON;
                    break;
                case ItemQuality.Rare:
                    phase = CellTypes.CONSUMABLE_RARE;
                    break;
            }

            Phase = (int)phase;
        }
    }

    public UISprite ItemIcon => Icon;

    #region UI Events

    public void MakeIconPixelPerfect()
    {
        Icon.MakePixelPerfect();
    }

    public override void Awake()
    {
        base.Awake();
    }

    public override void OnDragCallback(GameObject draggedObject, Vector2 delta)
    {
        base.OnDragCallback(draggedObject, delta);
        // The base handling has already run. The controller is only called when it exists, is the
        // top window, has no PVP data and a dragged object is present, and the source slot is
        // passed as null.
        if (FittingModeControler.Instance != null && WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.PVPData == null && draggedObject != null)
        {
            FittingModeControler.Instance.ProcessDragAndDrop(null, draggedObject, delta);
        }
    }

    #region IDraggableCell

    /// <summary>
    /// Explicit interface implementations let the interface reach the inherited members without
    /// widening the class's public surface.
    /// </summary>
    void IDraggableCell.CancelPressedState()
    {
        CancelPressedState();
    }

    bool IDraggableCell.Clickable
    {
        get
        {
            return Clickable;
        }
        set
        {
            Clickable = value;
        }
    }

    Transform IDraggableCell.transform
    {
        get
        {
            return transform;
        }
    }

    #endregion IDraggableCell

    #endregion UI Events
}
