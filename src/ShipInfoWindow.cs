/*
 * Shows a modal info card for one item, configured through static properties that must be set
 * before AddToScene because Awake and Start read them when the prefab is created. Start chooses
 * the warning or default look, which buttons appear and their captions, and either an icon sprite
 * or a loaded texture for ships and rank images. For ships, updateTable adds one row per tooltip
 * stat, comparing the shown ship with the reference for the player's current ship. RemoveFromScene
 * resets QuantityOverride, InventoryMode and IsRankImage; WarningMode, CurrentItem, OnClick and
 * the other statics keep their values for the next opening.
 */
using System.Linq;
using UnityEngine;

public class ShipInfoWindow : MonoBehaviour
{
    public delegate void ActionButtonClick();

    public UISprite Background;
    public UISprite EquipmentPlate;
    public UIEquipmentButton Equipment;
    public UIComplexImageButton CloseButton;
    public UIComplexImageButton OKButton;
    public UIComplexImageButton ActionButton;
    public UITable ShipInfoTable;
    public UILabel TitleLabel;
    public UIInteractiveCollision globalCollision;
    public UITexture Image;
    public UITexture Shade;
    public float xInventoryModeOKButtonPos;
    public float xInventoryModeActionButtonPos;

    /// <summary>
    /// Selects the WARNING phase for background, close button and title, hides OK and shows the
    /// repair action.
    /// </summary>
    public static bool WarningMode = false;
    /// <summary>
    /// Combined with SellableItem, shows a sell action. OK and the action button are moved to the
    /// inventory X positions.
    /// </summary>
    public static bool InventoryMode;
    public static Item CurrentItem { get; set; }
    public static string TitleText { get; set; }
    public static string DescriptionText { get; set; }
    /// <summary>
    /// Run by the action button: immediately in inventory mode, otherwise after the closing
    /// transition ends.
    /// </summary>
    public static ActionButtonClick OnClick { get; set; }
    public static bool SellableItem { get; set; }
    public static bool IsRankImage { get; set; }
    /// <summary>
    /// Null means the shown amount is counted from the item's template ID across all on-board
    /// locations. An empty string hides the equipment plate, and any other text is shown as it is.
    /// </summary>
    public static string QuantityOverride { get; set; }
    /// <summary>
    /// Sprite name when there is no CurrentItem and no rank image. Texture name when IsRankImage is
    /// set.
    /// </summary>
    public static string CustomIconName { get; set; }

    /// <summary>
    /// Loaded in Start before updateTable, which instantiates it for each stat row.
    /// </summary>
    private GameObject hangarCharacteristicPrefab;

	public static UITexture WindowShade {
		get {
			return Instance!=null ? Instance.Shade : null;
		}
	}

    public static ShipInfoWindow Instance { get; set; }

    /// <summary>
    /// Values are used directly as Phase indices.
    /// </summary>
    private enum Mode
    {
        DEFAULT,
        WARNING,
    }

    private void Awake()
    {
        CloseButton.onClick = new UIComplexImageButton.ClickDelegate(onCloseButtonClick);
        OKButton.onClick = new UIComplexImageButton.ClickDelegate(onCloseButtonClick);
        ActionButton.onClick = new UIComplexImageButton.ClickDelegate(onActionButtonClick);
        globalCollision.onClick = new UIInteractiveCollision.ClickDelegate(onGlobalCollisionClick);
        TitleLabel.text = TitleText == null || TitleText.Length == 0 ? "//TODO: localization!" : TitleText;
        Equipment.Clickable = false;
        // With QuantityOverride null this reads CurrentItem.TemplateID, so CurrentItem must be
        // set.
        UpdateAmount();
        UIAnchor anchor = GetComponentInChildren<UIAnchor>();
        anchor.UpdateAndDeactivate();

        UITools.ScaleShade(Shade);
    }

    private void Start()
    {
        int mode = WarningMode ? (int)Mode.WARNING : (int)Mode.DEFAULT;
        Background.Phase = mode;
        CloseButton.Phase = mode;
        TitleLabel.Phase = mode;

        hangarCharacteristicPrefab = (GameObject)Resources.Load("Prefabs/UI/Fitting/HangarCharacteristic", typeof(GameObject));

        OKButton.Visible = !WarningMode;
        ActionButton.Visible = WarningMode || (InventoryMode && SellableItem);

        // The action button is shown in warning mode, or in inventory mode for a sellable item;
        // when both modes are set it shows repair.
        if (OKButton.Visible)
        {
            OKButton.SetText(Localization.Instance.Get("Global.OK"));
        }
        
        if (ActionButton.Visible)
        {
            if (WarningMode)
            {
                ActionButton.SetText(Localization.Instance.Get("Fitting.Repair"));
                // Second text slot shows the first repair cost's value, or "0" when there is no
                // item or no cost.
                ActionButton.SetText(1, CurrentItem != null && CurrentItem.RepairCost.Count > 0 ? CurrentItem.RepairCost[0].Value.ToString() : "0");
            }
            else if (InventoryMode)
            {
                ActionButton.SetText(Localization.Instance.Get("Store.SellButton"));
                // Sell price comes from ItemUtility for the current item.
                ActionButton.SetText(1, ItemUtility.GetItemSellPrice(CurrentItem).ToString());
            }
        }

        if (InventoryMode)
        {
            UITools.RepositionX(OKButton.cachedTransform, xInventoryModeOKButtonPos);
            UITools.RepositionX(ActionButton.cachedTransform, xInventoryModeActionButtonPos);
        }

        var isShip = CurrentItem != null && CurrentItem.Type == ItemType.Ship;
		var isModule = false;

        // Without an item the button falls back to CONSUMABLE type and Common quality.
        Equipment.Type = CurrentItem != null && CurrentItem.IsEquipmentIcon ? UIEquipmentButton.EquipmentType.EQUIPMENT : UIEquipmentButton.EquipmentType.CONSUMABLE;
        Equipment.Quality = CurrentItem != null ? CurrentItem.Quality : ItemQuality.Common;
        Equipment.SpriteName = isShip || isModule || IsRankImage || CurrentItem == null ? "dummy" : CurrentItem.Icon;

        // Only the no-item, non-rank case takes CustomIconName as the sprite.
        if (!isShip && !isModule && !IsRankImage && CurrentItem == null)
        {
            Equipment.SpriteName = CustomIconName;
        }

        Image.Visible = isShip || isModule || IsRankImage;

        // Ships load from the quality-dependent Ships folder and rank images from GetPath(true)
        // plus Rank. The remaining branch uses ArtifactParts. The texture name is CustomIconName
        // for ranks and the item's icon otherwise.
        if (isShip || isModule || IsRankImage)
        {
            string path = string.Empty;

            if (isShip)
            {
                path = UIQuality.GetPath() + "/Icons/Ships/";
            }
            else if (IsRankImage)
            {
                path = UIQuality.GetPath(true) + "/Icons/Rank/";
            }
            else
            {
                path = UIQuality.GetPath() + "/Icons/ArtifactParts/";
            }

            UITexturesManager.LoadTexture(Image,
                "Textures/" + path,
                IsRankImage ? CustomIconName : CurrentItem.Icon, "noIcon");

            Image.MarkAsChangedLite();
        }

        updateTable();

        // An empty override hides the plate, while null still shows the counted amount.
        if (QuantityOverride != null && QuantityOverride.Length == 0)
        {
            EquipmentPlate.Visible = false;
        }
    }

    private void OnDestroy()
    {
        // Releases the texture that Start may have loaded into Image.
        UITexturesManager.UnloadTexture(Image);
        Instance = null;
    }

    public void UpdateAmount()
    {
        string amount = string.Empty;

        if (QuantityOverride == null)
        {
            amount = ItemUtility.CountItems(CurrentItem.TemplateID, ItemUtility.CountItemsLocation.AllOnBoard).ToString();
        }
        else
        {
            amount = QuantityOverride;
        }

        Equipment.SetText(3, amount);
    }

    /// <summary>
    /// Ignored while a window exists. The ship view is paused here and resumed in RemoveFromScene.
    /// </summary>
    public static void AddToScene()
    {
        if (Instance != null)
        {
            return;
        }

		if (FittingModeControler.Instance.IsShipVisible)
		{
			FittingModeControler.Instance.ShipView.Pause();
        }

        Instance = WindowManager.PushWindow<ShipInfoWindow>("Prefabs/UI/Common/ShipInfoWindow", WindowManager.ShowFlags.Modal);
    }

    public static void RemoveFromScene()
    {
        if (!WindowManager.IsOnTop<ShipInfoWindow>())
        {
            return;
        }

		if (FittingModeControler.Instance.IsShipVisible)
        {
            FittingModeControler.Instance.ShipView.Resume();
        }
        
        WindowManager.PopWindow<ShipInfoWindow>();

        QuantityOverride = null;
        InventoryMode = false;
        IsRankImage = false;
    }

    public static void ProcessBackButton()
    {
        Instance.closeWindow();
    }

    private void onCloseButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }

    private void onActionButtonClick(UIComplexImageButton button)
    {
        // The InventoryMode check comes first, so with both modes set the callback runs at once
        // and the window stays open.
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
                // Deferred to the end of the closing animation, so the callback runs after this
                // window has gone.
                UITransitionManager.Instance.AnimationEndAction = ()=>
                {
                    OnClick();
                };
            }

            closeWindow();
        }
    }

    private void onGlobalCollisionClick()
    {
        closeWindow();
    }

    private void closeWindow()
    {
        UITransitionManager.Instance.StartTransition<ShipInfoWindow>(false);
    }

    /// <summary>
    /// For each stat code in the ship type's TooltipStatsOrder, finds that stat on the shown ship
    /// and on the reference ship for the player's current ship template. Single throws unless
    /// exactly one stat matches each code. Rows are then laid out by Reposition.
    /// </summary>
    private void updateTable()
    {
        var isShip = CurrentItem != null && CurrentItem.Type == ItemType.Ship;

        if (isShip)
        {
            Items.PackagedShip currentShip = CurrentItem as Items.PackagedShip;
            Items.PackagedShip defaultShip = ItemUtility.PackagedShipReferences[PlayerContext.S.Ship.TemplateID];

            foreach(string statCode in Data.EditorParsedData.S.ItemTypes[ItemType.Ship].TooltipStatsOrder)
            {
                Items.ItemStatAndValue currentStat = currentShip.AllStats.Single(a => (a.Stat.Code == statCode));
                Items.ItemStatAndValue defaultStat = defaultShip.AllStats.Single(a => (a.Stat.Code == statCode));
                AddHangarCharacteristic(System.Convert.ToSingle(currentStat.Value), System.Convert.ToSingle(defaultStat.Value), currentStat.Stat.TooltipName, "hardness_icon");
            }

            ShipInfoTable.Reposition();
        }
    }

    private UIEquipmentFeature AddHangarCharacteristic(float newValue, float oldValue, string name, string iconName)
    {
        // Truncates toward zero before comparing. For example, 12.9 and 12.1 both become 12 and
        // the row shows as DEFAULT.
        return AddHangarCharacteristic((int)newValue, (int)oldValue, name, iconName);
    }

    private UIEquipmentFeature AddHangarCharacteristic(int newValue, int oldValue, string name, string iconName)
    {
        UIEquipmentFeature.FeatureValueType type = UIEquipmentFeature.FeatureValueType.DEFAULT;

        // Higher than the reference is GOOD and lower is BAD. For example, 150 against 120 is GOOD
        // and the row shows "150".
        if (newValue != oldValue)
        {
            type = newValue > oldValue ? UIEquipmentFeature.FeatureValueType.GOOD : UIEquipmentFeature.FeatureValueType.BAD;
        }

        UIEquipmentFeature characteristic = UITools.AddUIObject<UIEquipmentFeature>(ShipInfoTable.gameObject, hangarCharacteristicPrefab);
        // Puts the new row on the same layer as the table it was added to.
        Useful.SetLayerRecursively(characteristic.gameObject, ShipInfoTable.gameObject.layer);
        characteristic.ValueType = type;
        characteristic.TypeIcon.spriteName = iconName;
        characteristic.Name = name;
        characteristic.Value = newValue.ToString();

        return characteristic;
    }
}
