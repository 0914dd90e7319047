/*
 * Shows a modal trading-info window for one commodity, taken from the static CommodityParams, with
 * up to three rows listing other stations' offers for the same item template. Callers set
 * CommodityParams, IsDemand, StationPrice and InventoryAmount before AddToScene, because Awake
 * reads them once to fill the labels and build the rows. With Preload set, the window is built
 * once and kept: AddToScene and RemoveFromScene hide or show it by shifting its children 15000
 * units sideways and pausing panel updates, rather than destroying it. Closing goes through
 * UITransitionManager.
 */
using System;
using System.Linq;
using UnityEngine;


public class DemandWindow : MonoBehaviour
{
	public UILabel TitleLabel;
	public UILabel DescriptionLabel;
	public UILabel NameLabel;
	public UILabel InfoLabel;
	public UILabel AmountLabel;
    public UILabel AmountValueLabel;
    public UILabel PriceLabel;
    public UILabel PriceValueLabel;
	public UILabel InventoryAmountLabel;
	public UILabel InventoryAmountValueLabel;
	public UILabel StationHeaderLabel;
	public UILabel DemandHeaderLabel;
	public UILabel PriceHeaderLabel;
	public UILabel FuelHeaderLabel;
	public UILabel ProfitHeaderLabel;

	public UISprite ItemBackground;
	public UISprite ItemIcon;
	public UIComplexImageButton CloseButton;
	
    public UIComplexImageButton OkButton;
	
	public UITable StationsTable;

	public UITexture BackgroundImage;
	public UITexture Shade;
	public UITexture TutorialShade;
	public UICamera OverlayCamera;


	private UIPanel Panel;
	private UIPanel OverlayPanel;
	private bool bInitialized = false;
	
	/// <summary>
	/// Set by AddToScene and cleared in OnDestroy, so a null value means the next AddToScene builds
	/// a new window.
	/// </summary>
	public static DemandWindow Instance { get; private set; }

	public static bool Preload { get; set; }

	/// <summary>
	/// Yields null when no window exists, so callers can ask for the shade without checking
	/// Instance first.
	/// </summary>
	public static UITexture WindowShade { get { return Instance != null ? Instance.Shade : null; } }

	public static SalesPoint.ICommodityParams CommodityParams { get; set; }
	public static bool IsDemand { get; set; }
	/// <summary>
	/// CurrentItem and StationAmount both dereference CommodityParams, so it must be assigned
	/// before the window's Awake runs.
	/// </summary>
	public static Item CurrentItem { get { return CommodityParams.Item; } }
	public static string StationAmount { get { return CommodityParams.Amount.ToString(); } }
	public static int StationPrice { get; set; }

	public static int InventoryAmount { get; set; }

	/// <summary>
	/// Capacity of three matches the three rows that Awake instantiates.
	/// </summary>
	private BetterList<UIStationDemand> stationsList = new BetterList<UIStationDemand>(3);

	/// <summary>
	/// Starts true, so the switchVisibility call in Awake under Preload flips it to false and the
	/// freshly built window starts hidden.
	/// </summary>
	private bool bVisible = true;


	/// <summary>
	/// Member order matters: Awake casts the chosen value to int for ItemBackground.Phase, so
	/// CONSUMABLE_ADVANCED gives phase 4.
	/// </summary>
	private enum IconBackgroundTypes
	{
		EQUIPMENT_COMMON,
		EQUIPMENT_ADVANCED,
		EQUIPMENT_RARE,
		CONSUMABLE_COMMON,
		CONSUMABLE_ADVANCED,
		CONSUMABLE_RARE
	}

	public static void AddToScene()
	{
		// With preload, the first call only creates the object, which hides itself in Awake; later
		// calls push the existing instance as modal and reveal it.
		if (DemandWindow.Preload)
		{
			if (DemandWindow.Instance == null)
			{
				GameObject gameObject = (GameObject)UnityEngine.Resources.Load("Prefabs/UI/Trading/DemandWindow", typeof(GameObject));
				DemandWindow.Instance = UITools.AddUIObject<DemandWindow>(WindowManager.MainUICamera.gameObject, gameObject);
			}
			else
			{
				WindowManager.PushWindow<DemandWindow>("Prefabs/UI/Trading/DemandWindow", WindowManager.ShowFlags.Modal, DemandWindow.Instance);
				// Reveals the window that RemoveFromScene hid.
				DemandWindow.Instance.switchVisibility();
				// Reloads the background texture, which RemoveFromScene unloaded when hiding.
				DemandWindow.Instance.UpdateImage();
                DemandWindow.Instance.TutorialShade.alpha = 0f;
			}
		}
		else if (!(DemandWindow.Instance != null))
		{
			DemandWindow.Instance = WindowManager.PushWindow<DemandWindow>("Prefabs/UI/Trading/DemandWindow", WindowManager.ShowFlags.Modal, null);
		}
	}

	public static void RemoveFromScene()
	{
		// Does nothing unless this window is on top of the window stack.
		if (!WindowManager.IsOnTop<DemandWindow>())
		{
			return;
		}
		if (DemandWindow.Preload)
		{
			DemandWindow.Instance.switchVisibility();
			UITexturesManager.UnloadTexture(DemandWindow.Instance.BackgroundImage);
		}
		WindowManager.PopWindow<DemandWindow>(!DemandWindow.Preload);
	}

	public static void ProcessBackButton()
	{
		// Relies on Instance being non-null at the time of the back press.
		DemandWindow.Instance.closeWindow();
	}

	private void Awake()
	{
		this.Panel = base.GetComponent<UIPanel>();
		this.OverlayPanel = OverlayCamera.GetComponent<UIPanel>();
		// Stays as the default for any quality other than the three handled below.
		DemandWindow.IconBackgroundTypes phase = DemandWindow.IconBackgroundTypes.EQUIPMENT_COMMON;
		switch (DemandWindow.CurrentItem.Quality)
		{
			case ItemQuality.Common:
				phase = (DemandWindow.CurrentItem.IsEquipmentIcon ? DemandWindow.IconBackgroundTypes.EQUIPMENT_COMMON : DemandWindow.IconBackgroundTypes.CONSUMABLE_COMMON);
				break;
			case ItemQuality.Advanced:
				phase = (DemandWindow.CurrentItem.IsEquipmentIcon ? DemandWindow.IconBackgroundTypes.EQUIPMENT_ADVANCED : DemandWindow.IconBackgroundTypes.CONSUMABLE_ADVANCED);
				break;
			case ItemQuality.Rare:
				phase = (DemandWindow.CurrentItem.IsEquipmentIcon ? DemandWindow.IconBackgroundTypes.EQUIPMENT_RARE : DemandWindow.IconBackgroundTypes.CONSUMABLE_RARE);
				break;
		}
		this.ItemBackground.Phase = (int)phase;
		this.ItemIcon.spriteName = DemandWindow.CurrentItem.Icon;
		this.ItemIcon.MakePixelPerfect();
		// The title says Demand when IsDemand is set, while the table header at 145 uses the
		// opposite word, because the rows list the counterpart side of the trade.
		this.TitleLabel.text = ((!DemandWindow.IsDemand) ? Localization.Instance.Get("TradingWindow.Bid") : Localization.Instance.Get("TradingWindow.Demand"));
		this.NameLabel.text = ((DemandWindow.CurrentItem.Type != ItemType.Product) ? DemandWindow.CurrentItem.StoreName : DemandWindow.CurrentItem.Name);
		this.DescriptionLabel.text = DemandWindow.CurrentItem.InfoWindowDescription;
		this.InfoLabel.text = Localization.Instance.Get("DemandWindow.Info");
		this.AmountLabel.text = Localization.Instance.Get("TradeDealWindow.QuantityHeader") + ":";
		this.AmountValueLabel.text = DemandWindow.StationAmount;
		this.PriceLabel.text = Localization.Instance.Get("TradingWindow.Price") + ":";
		this.PriceValueLabel.text = DemandWindow.StationPrice.ToString();
		this.InventoryAmountLabel.text = Localization.Instance.Get("TradingWindow.Stored");
		this.InventoryAmountValueLabel.text = DemandWindow.InventoryAmount.ToString();
		this.StationHeaderLabel.text = Localization.Instance.Get("SpaceStation.Station");
		this.DemandHeaderLabel.text = ((!DemandWindow.IsDemand) ? Localization.Instance.Get("TradingWindow.Demand") : Localization.Instance.Get("TradingWindow.Bid"));
		this.PriceHeaderLabel.text = Localization.Instance.Get("TradingWindow.Price");
		this.FuelHeaderLabel.text = Localization.Instance.Get("DemandWindow.Fuel");
		this.ProfitHeaderLabel.text = Localization.Instance.Get("DemandWindow.Profit");
		this.OkButton.SetText(Localization.Instance.Get("Global.Close"));
		// If the row prefab fails to load, no rows are created and updateStationsList has nothing
		// to fill.
		GameObject gameObject = (GameObject)UnityEngine.Resources.Load("Prefabs/UI/Trading/StationDemand");
		if (gameObject != null)
		{
			for (int i = 0; i < 3; i++)
			{
				UIStationDemand item = UITools.AddUIObject<UIStationDemand>(this.StationsTable.gameObject, gameObject);
				this.stationsList.Add(item);
			}
			this.StationsTable.Reposition();
		}
		this.CloseButton.onClick = new UIComplexImageButton.ClickDelegate(this.onCloseButtonClick);
		this.OkButton.onClick = new UIComplexImageButton.ClickDelegate(this.onOkButtonClick);
        this.TutorialShade.alpha = 0;
		this.UpdateImage();
		this.updateStationsList();
		UIAnchor uianchor = base.GetComponent<UIAnchor>();
		uianchor.UpdateAndDeactivate();
		UITools.ScaleShade(this.Shade);
		UITools.ScaleTutorialShade(this.TutorialShade);
		// A preloaded window hides itself at once; switchVisibility runs here before bInitialized
		// is set, so it skips the forced widget refresh.
		if (DemandWindow.Preload)
		{
			this.BackgroundImage.Visible = false;
			this.switchVisibility();
		}
		this.bInitialized = true;
	}

	private string fixName(string name)
	{
		return name[0].ToString().ToLower() + name.Substring(1);
	}

	private void updateStationsList()
	{
		// When IsDemand is false, rows come from other points' Demand entries with the same
		// template, profit being min(their amount, ours) times (their price minus ours): ours 10
		// at 50, theirs 4 at 70 gives 4*20=80. When true, Supply entries use (our price minus
		// theirs), plus shops that have owners: AmountLeft 2, StoreStack 5, Price[0] 120 gives
		// amount 10 and price 24. Fuel cost is measured to TradingWindow.Instance's sales point,
		// so that window must exist.
		var enumerable = (!IsDemand ? TradeManager.S.SalesPoints.SelectMany((SalesPoint sp) => sp.Demand,
		                                              (SalesPoint sp, SalesPoint.ICommodityParams entry) => new { sp, entry })
                        .Where(a => (a.entry.Item.TemplateID == CommodityParams.Item.TemplateID))
                        .Select(a => new { StationName = a.sp.I.Object.Name, a.entry.Amount, a.entry.Price, 
                                           Profit = Math.Min(a.entry.Amount, CommodityParams.Amount) * (a.entry.Price - CommodityParams.Price),
		                                   FuelCost = Useful.FuelCostBetween(a.sp.I.Object, TradingWindow.Instance.SalesPoint.I.Object) }) :

                        TradeManager.S.SalesPoints.SelectMany((SalesPoint sp) => sp.Supply,
		                                              (SalesPoint sp, SalesPoint.CommonCommodityParams entry) => new { sp, entry })
                        .Where(a => (a.entry.Item.TemplateID == CommodityParams.Item.TemplateID))
                        .Select(a => new { StationName = a.sp.I.Object.Name, a.entry.Amount, a.entry.Price, 
                                           Profit = Math.Min(a.entry.Amount, CommodityParams.Amount) * (CommodityParams.Price - a.entry.Price),
                                           FuelCost = Useful.FuelCostBetween(a.sp.I.Object, TradingWindow.Instance.SalesPoint.I.Object)}).Concat(
						 TradeManager.S.Shops.Where(shop => shop.I.Owners != null && shop.I.Owners.Length>0).SelectMany(shop => shop.Entries, (shop, entry) => new { shop,
		                                                                                                                                           entry })
						.Where(a => (a.entry.Key == CommodityParams.Item.TemplateID))
		                .Select(a => new { StationName = a.shop.I.Owners[0].Name, Amount = a.entry.Value.AmountLeft*(CommodityParams.Item.StoreStack),
						               Price = (CommodityParams.Item.Price[0].Value/CommodityParams.Item.StoreStack), 
                                               Profit = (int)(Math.Min(a.entry.Value.AmountLeft*(CommodityParams.Item.StoreStack), CommodityParams.Amount)
		                                                          * (CommodityParams.Price - (float) CommodityParams.Item.Price[0].Value/(float)CommodityParams.Item.StoreStack)),
							                           FuelCost = Useful.FuelCostBetween(a.shop.I.Owners[0], TradingWindow.Instance.SalesPoint.I.Object)})));

		// Sorted by ascending fuel cost, so the cheapest trips fill the rows first.
		var list = enumerable.ToList();
		var array = list.OrderBy(a => a.FuelCost).ToArray();

			UIStationDemand.ComparisonTypes comparisonType;

			// Only as many results as there are rows are shown; rows beyond the number of matches
			// are cleared with SetNullData.
			for (int i = 0; i < stationsList.size; i++) {
				UIStationDemand dem = stationsList.buffer [i];
				if (i >= array.Length)
					dem.SetNullData ();
				else {
				// No comparison highlighting is applied; every filled row gets NONE.
				comparisonType = UIStationDemand.ComparisonTypes.NONE;
						dem.SetData(array[i].StationName, array[i].Amount, array[i].Price, array[i].FuelCost, array[i].Profit, comparisonType);
				}
			}
	}

	private void switchVisibility()
	{
		// Each call flips the state and moves children +15000 on showing and -15000 on hiding, so
		// calls must alternate for the children to return to their original spot.
		this.bVisible = !this.bVisible;
		for (int i = 0; i < base.transform.childCount; i++)
		{
			Transform child = base.transform.GetChild(i);
			UITools.RepositionX(child, child.localPosition.x + (float)((!this.bVisible) ? (-15000) : 15000), true);
		}
		for (int j = 0; j < OverlayCamera.transform.childCount; j++)
		{
			Transform child2 = OverlayCamera.transform.GetChild(j);
			UITools.RepositionX(child2, child2.localPosition.x + (float)((!this.bVisible) ? (-15000) : 15000), true);
		}
		// Skipped during Awake, before the widgets have been set up.
		if (this.bInitialized)
		{
			UITools.ForceAllWidgetsUpdate(base.transform);
			UITools.ForceAllWidgetsUpdate(OverlayCamera.transform);
		}
		// While hidden, the overlay camera is off and both panels stop updating, so the off-screen
		// window costs little.
		UITools.SetCameraState(this.OverlayCamera, this.bVisible);
		this.Panel.DisableUpdates = !this.bVisible;
		this.OverlayPanel.DisableUpdates = !this.bVisible;
	}

	private void OnDestroy()
	{
		// Clearing Instance lets the next AddToScene build a new window instead of reusing a
		// destroyed one.
		UITexturesManager.UnloadTexture(this.BackgroundImage);
		DemandWindow.Instance = null;
	}

	private void UpdateImage()
	{
		  // The folder depends on the current UI quality setting, so the texture matches the
		  // chosen resolution tier.
		  UITexturesManager.LoadTexture(this.BackgroundImage, "Textures/" + UIQuality.GetPath(true) + "/", "Image_vendor_bg", null, true);
	}

	private void onCloseButtonClick(UIComplexImageButton button)
	{
		this.closeWindow();
	}

	private void onOkButtonClick(UIComplexImageButton button)
	{
		this.closeWindow();
	}

	private void closeWindow()
	{
		// The close button, the OK button and the back button all end here, so closing always runs
		// through the transition manager rather than popping the window directly.
		UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
		UITransitionManager.Instance.StartTransition<DemandWindow>(false, null, null);
	}
}
