/*
 * Shows a modal window describing one item, with OK, close and optional action buttons. Callers
 * set the static properties (item, texts, WarningMode, InventoryMode, SellableItem,
 * QuantityOverride, CustomIconName, IsRankImage, OnClick) before AddToScene, because Awake and
 * Start read them while the pushed window is built. Awake wires the buttons and fills the texts
 * and amount. Start picks the visual phase, which buttons show, their captions and positions, and
 * whether the icon is an atlas sprite or a loaded texture. Closing starts a UITransitionManager
 * transition, and RemoveFromScene pops the window and resets only three of the statics.
 */
using UnityEngine;

public class ItemInfoWindow : MonoBehaviour
{
    /// <summary>
    /// Selects the WARNING phase and the repair action in Start; RemoveFromScene does not reset it,
    /// so callers must set it for every opening.
    /// </summary>
    static public bool WarningMode = false;

    public UISprite         Background;
    public UISprite         EquipmentPlate;

    public UIEquipmentButton    Equipment;
    
    public UIComplexImageButton CloseButton;
    public UIComplexImageButton OKButton;
    public UIComplexImageButton ActionButton;

    public UILabel          DescriptionLabel;
    public UILabel          TitleLabel;

    public UIInteractiveCollision globalCollision;
    
    public UITexture        Image;
    public UITexture        Shade;

    /// <summary>
    /// May be null: Start then shows CustomIconName as the sprite. UpdateAmount still reads its
    /// TemplateID whenever QuantityOverride is null, so a null item needs an override.
    /// </summary>
    static public Item CurrentItem
    {
        get;
        set;
    }

    static public string TitleText
    {
        get;
        set;
    }

    static public string DescriptionText
    {
        get;
        set;
    }

    static public ActionButtonClick OnClick
    {
        get;
        set;
    }

    static public bool SellableItem
    {
        get;
        set;
    }

    static public bool IsRankImage
    {
        get;
        set;
    }

    /// <summary>
    /// Null means count the item's copies on board; an empty string shows an empty amount and hides
    /// EquipmentPlate in Start; any other text is shown as given.
    /// </summary>
    static public string QuantityOverride
    {
        get;
        set;
    }

    /// <summary>
    /// Used as the sprite name when there is no item and no rank image, and as the texture name
    /// when IsRankImage is set.
    /// </summary>
    static public string CustomIconName
    {
        get;
        set;
    }
    
    static public UITexture WindowShade
    {
        get { return Instance != null ? Instance.Shade : null; }
    }
    
    static public ItemInfoWindow Instance
    {
        get;
        set;
    }
    
    /// <summary>
    /// A second call while the window exists does nothing. The ship view is paused before the modal
    /// push, and RemoveFromScene resumes it.
    /// </summary>
    static public void AddToScene()
    {
        if (Instance != null)
        {
            return;
        }
        
        if (FittingModeControler.Instance.IsShipVisible)
        {
            FittingModeControler.Instance.ShipView.Pause();
        }
        
        Instance = WindowManager.PushWindow<ItemInfoWindow>("Prefabs/UI/Common/ItemInfoWindow", WindowManager.ShowFlags.Modal); 
    }
    
    /// <summary>
    /// Does nothing, not even resuming the ship view, unless this window is on top of the stack.
    /// </summary>
    static public void RemoveFromScene()
    {
        if (!WindowManager.IsOnTop<ItemInfoWindow>())
        {
            return;
        }
        
        if (FittingModeControler.Instance.IsShipVisible)
        {
            FittingModeControler.Instance.ShipView.Resume();
        }
        
        WindowManager.PopWindow<ItemInfoWindow>();

        // Clears these so the next opening starts from defaults; every other static keeps its last
        // value.
        QuantityOverride = null;
        InventoryMode = false;
        IsRankImage = false;
    }
    
    /// <summary>
    /// Requires an open window, since Instance is read without a null check.
    /// </summary>
    static public void ProcessBackButton()
    {
        Instance.closeWindow();
    }
    
    /// <summary>
    /// Its values are the Phase indices applied to the background, close button and labels: 0 for
    /// default, 1 for warning.
    /// </summary>
    private enum Mode
    {
        DEFAULT,
        WARNING
    }

    /// <summary>
    /// Writes into text slot 3 of the equipment button. For example, with QuantityOverride null and
    /// 4 copies of the item's template on board, the slot shows "4"; with QuantityOverride "x10" it
    /// shows "x10".
    /// </summary>
    public void UpdateAmount()
    {
        string textAmount = string.Empty;
        
        if (QuantityOverride == null)
        {
            textAmount = ItemUtility.CountItems(CurrentItem.TemplateID, ItemUtility.CountItemsLocation.AllOnBoard).ToString();
        }
        else
        {
            textAmount = QuantityOverride;
        }

        Equipment.SetText(3, textAmount);
    }
    
    void Awake()
    {
        // OK and close share one handler, so both only start the closing transition.
        CloseButton.onClick = onCloseButtonClick;
        OKButton.onClick = onCloseButtonClick;
        ActionButton.onClick = onActionButtonClick;
        
        globalCollision.onClick = onGlobalCollisionClick;
        
        TitleLabel.text = (TitleText == null || TitleText.Length == 0) ? "//TODO: localization!" : TitleText;
        DescriptionLabel.text = (DescriptionText == null || DescriptionText.Length == 0) ?  "//TODO: localization!" : DescriptionText;

        // The icon is display only in this window.
        Equipment.Clickable = false;

        UpdateAmount();
        
        // The anchor places the window once and is then deactivated, so the layout stays fixed
        // while the window is open.
        UIAnchor        anchor = GetComponentInChildren<UIAnchor>();
        
        anchor.UpdateAndDeactivate();
        
        UITools.ScaleShade(Shade);
    }
    
    void Start()
    {
        int windowPhase = WarningMode ? (int)Mode.WARNING : (int)Mode.DEFAULT;

        Background.Phase = windowPhase;
        CloseButton.Phase = windowPhase;
        TitleLabel.Phase = windowPhase;
        DescriptionLabel.Phase = windowPhase;

        // The OK button is hidden in warning mode, and the action button is shown in warning mode
        // or, for a sellable item, in inventory mode.
        OKButton.Visible = !WarningMode;
        ActionButton.Visible = WarningMode || (InventoryMode && SellableItem);

        if (OKButton.Visible)
        {
            OKButton.SetText(Localization.Instance.Get("Global.OK"));
        }

        if (ActionButton.Visible)
        {
            if (WarningMode)
            {
                ActionButton.SetText(Localization.Instance.Get("Fitting.Repair"));
                // Slot 1 shows the first repair cost value, or "0" when there is no item or its
                // cost list is empty.
                ActionButton.SetText(1, CurrentItem != null && CurrentItem.RepairCost.Count > 0 ? CurrentItem.RepairCost[0].Value.ToString() : "0");
            }
            else if (InventoryMode)
            {
                ActionButton.SetText(Localization.Instance.Get("Store.SellButton"));
                ActionButton.SetText(1, ItemUtility.GetItemSellPrice(CurrentItem).ToString());
            }
        }

        // Inventory mode moves both buttons to the x positions set on the component.
        if (InventoryMode)
        {
            UITools.RepositionX(OKButton.cachedTransform, xInventoryModeOKButtonPos, true);
            UITools.RepositionX(ActionButton.cachedTransform, xInventoryModeActionButtonPos, true);
        }

        // Ship items, and rank images, are shown as a loaded texture instead of an atlas sprite.
        bool bShipMode = (CurrentItem != null && CurrentItem.Type == global::ItemType.Ship);
        bool bPetMode  = false;

        Equipment.Type  = (CurrentItem != null && CurrentItem.IsEquipmentIcon)
                        ? UIEquipmentButton.EquipmentType.EQUIPMENT
                        : UIEquipmentButton.EquipmentType.CONSUMABLE;

        Equipment.Quality = CurrentItem != null ? CurrentItem.Quality : ItemQuality.Common;

        // "dummy" fills the sprite slot whenever the texture is used in its place.
        Equipment.SpriteName = bShipMode || bPetMode || IsRankImage || CurrentItem == null ? "dummy" : CurrentItem.Icon;

        if (!bShipMode && !bPetMode && !IsRankImage && CurrentItem == null)
        {
            Equipment.SpriteName = CustomIconName;
        }

        Image.Visible = bShipMode || bPetMode || IsRankImage;
        
        if (bShipMode || bPetMode || IsRankImage)
        {
            string SpritesPath = string.Empty;
            
            if (bShipMode)
            {
                // Ships and other items use GetPath(false) and rank images use GetPath(true);
                // "noIcon" is passed as the fallback texture name.
                SpritesPath = UIQuality.GetPath(false) + "/Icons/Ships/";
            }
            else if (IsRankImage)
            {
                SpritesPath = UIQuality.GetPath(true) + "/Icons/Rank/";
            }
            else
            {
                SpritesPath = UIQuality.GetPath(false) + "/Icons/ArtifactParts/";
            }
            
            UITexturesManager.LoadTexture(Image, "Textures/" + SpritesPath,
                IsRankImage ? CustomIconName : CurrentItem.Icon, "noIcon", true);
            Image.MarkAsChangedLite();
        }

        if (QuantityOverride != null && QuantityOverride.Length == 0)
        {
            EquipmentPlate.Visible = false;
        }
    }

    /// <summary>
    /// Frees the loaded texture and clears Instance, which lets AddToScene open the window again.
    /// </summary>
    void OnDestroy()
    {
        UITexturesManager.UnloadTexture(Image);

        Instance = null;
    }

    private void onCloseButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }
    
    /// <summary>
    /// In inventory mode the callback runs at once and the window stays open; otherwise it is
    /// deferred to AnimationEndAction, so it runs after the closing transition ends.
    /// </summary>
    private void onActionButtonClick(UIComplexImageButton button)
    {
        if (InventoryMode)
        {
            if (OnClick != null)
            {
                OnClick();
            }
        }
        else
        {
            if (OnClick != null)
            {
                UITransitionManager.Instance.AnimationEndAction = delegate() { OnClick(); };
            }
            
            closeWindow();
        }
    }

    private void onGlobalCollisionClick()
    {
        closeWindow();
    }
    
    /// <summary>
    /// Every close path comes here; it starts the closing transition for this window type instead
    /// of destroying the window directly.
    /// </summary>
    private void closeWindow()
    {
        UITransitionManager.Instance.StartTransition<ItemInfoWindow>(false);
    }

    public delegate void ActionButtonClick();

    /// <summary>
    /// Read only in inventory mode, in Start.
    /// </summary>
    public float xInventoryModeOKButtonPos = 0.0f;
    public float xInventoryModeActionButtonPos = 0.0f;
    /// <summary>
    /// Reset to false by RemoveFromScene.
    /// </summary>
    static public bool InventoryMode = false;
}
