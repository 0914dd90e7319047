/*
 * Builds a modal window that lists items on sale in reachable shops. Equipment is kept only when
 * the player has nothing at least as good, and consumables and subsystems are also kept, each
 * taken from the nearest shop that sells it. AddToScene and RemoveFromScene either push and pop a
 * fresh window or, when Preload is set, keep one instance alive and hide or show it through
 * switchVisibility. Start builds the list, sets its materials and sets the first mode, so it must
 * run before the window is shown. The random pick is kept in selectedRandomItemIDs, so switching
 * modes shows the same items until the window is removed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Conditions;
using Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class BetterEquipmentWindow: MonoBehaviour
{
	public UILabel TitleLabel;
	public UILabel DescriptionLabel;
	public UIComplexImageButton CloseButton;
	public UIVirtualList EquipmentList;
	public UITable CategoriesTable;
	public UISprite LeftFrame;
	public UISprite RightFrame;
	public UITexture BackgroundImage;
	public UITexture Image;
	public UITexture Shade;
	public UITexture TutorialShade;

	public Material[] EquipmentListMaterials;

	[HideInInspector]
	public UICheckedImageButton EquipmentCategoryButton;
	[HideInInspector]
	public UICheckedImageButton ConsumablesCategoryButton;
	[HideInInspector]
	public UICheckedImageButton ShipsCategoryButton;

	public UICamera OverlayCamera;
	private UIPanel Panel;
	private UIPanel OverlayPanel;
	private UIPanel ScrollIndicatorsPanel;

	/// <summary>
	/// Starts true so that the switchVisibility call in a preloaded Start hides the window.
	/// </summary>
	private bool bVisible = true;
	private Modes mode;

	private float defaultLeftFrameWidth;
	private float defaultRightFrameWidth;

	/// <summary>
	/// Set only at the end of Start, so the switchVisibility call made during Start skips forcing
	/// widget updates.
	/// </summary>
	private bool bInitialized = false;

	/// <summary>
	/// Null means updateEquipmentList draws a new random pick. RemoveFromScene and a preloaded
	/// Start both reset it to null.
	/// </summary>
	private List<int> selectedRandomItemIDs;

	public static BetterEquipmentWindow Instance
	{
		get;
		private set;
	}

	public static bool Preload
	{
		get;
		set;
	}

	public static UITexture WindowShade
	{
		get { return Instance != null ? Instance.Shade : null; }
	}

	/// <summary>
	/// With Preload set, the first call only creates the window and returns, and Start then hides
	/// it. Later calls push that instance, show it, rebuild the list and reload the images that
	/// RemoveFromScene unloaded. Without Preload, a window is pushed only when none exists.
	/// </summary>
	public static void AddToScene()
	{
		if (Preload)
		{
			if (Instance == null)
			{
				GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/FreeSpace/BetterEquipmentWindow", typeof(GameObject));
				Instance = UITools.AddUIObject<BetterEquipmentWindow>(WindowManager.MainUICamera.gameObject, prefab);
				return;
			}

			UIGlobal.OnWindowOpened(Instance);
			WindowManager.PushWindow<BetterEquipmentWindow>("Prefabs/UI/FreeSpace/BetterEquipmentWindow", WindowManager.ShowFlags.Modal, Instance);
			Instance.switchVisibility();
			Instance.updateEquipmentList();
			Instance.UpdateImages("Quest_Johonson_Window");
			Instance.TutorialShade.alpha = 0;
		}
		else if (Instance == null)
		{
			Instance = WindowManager.PushWindow<BetterEquipmentWindow>("Prefabs/UI/FreeSpace/BetterEquipmentWindow", WindowManager.ShowFlags.Modal, null);
			UIGlobal.OnWindowOpened(Instance);
		}
	}

	public static void RemoveFromScene()
	{
		if (!WindowManager.IsOnTop<BetterEquipmentWindow>()) { return; }

		if (Preload)
		{
			Instance.switchVisibility();
			UITexturesManager.UnloadTexture(Instance.BackgroundImage);
			UITexturesManager.UnloadTexture(Instance.Image);
			Instance.unloadEquipmentListTextures();
		}

		// Clearing this makes the next opening draw a new random set of items.
		Instance.selectedRandomItemIDs = null;
		WindowManager.PopWindow<BetterEquipmentWindow>(!Preload);
	}

	public static void ProcessBackButton()
	{
		Instance.closeWindow();
	}

	private Modes Mode
	{
		get { return mode; }
		// Steps are 0, 1 and 2 for EQUIPMENT, CONSUMABLES and SHIPS. The left frame widens and the
		// right frame narrows by one button width plus table padding per step, so with width 100
		// and padding 10, SHIPS moves the edge by 220. addCategories deactivates the table, so
		// here only the frame refresh and list rebuild run.
		set
		{
			mode = value;

			if (CategoriesTable.gameObject.activeSelf)
			{
				int numberOfScaleSteps = 0;

				switch (mode)
				{
					case Modes.EQUIPMENT:
						EquipmentCategoryButton.Checked = true;
						break;

					case Modes.CONSUMABLES:
						ConsumablesCategoryButton.Checked = true;
						numberOfScaleSteps += 1;
						break;

					case Modes.SHIPS:
						ShipsCategoryButton.Checked = true;
						numberOfScaleSteps += 2;
						break;
				}

				EquipmentCategoryButton.skipAnimation();
				ConsumablesCategoryButton.skipAnimation();
				// ShipsCategoryButton may be null. The same null check gates material assignment
				// and texture unloading.
				if (ShipsCategoryButton != null) { ShipsCategoryButton.skipAnimation(); }

				float catButtonWidth = EquipmentCategoryButton.BoxCollision.size.x;

				UITools.SetScaleX(LeftFrame.cachedTransform, defaultLeftFrameWidth + numberOfScaleSteps * (catButtonWidth + CategoriesTable.padding.x));
				UITools.SetScaleX(RightFrame.cachedTransform, defaultRightFrameWidth - numberOfScaleSteps * (catButtonWidth + CategoriesTable.padding.x));
			}

			LeftFrame.UpdateOnce = true;
			RightFrame.UpdateOnce = true;

			updateEquipmentList();
		}
	}

	private void Awake()
	{
		// Caches the panels and the default frame widths before the Mode setter and
		// switchVisibility need them.
		Panel = GetComponent<UIPanel>();
		OverlayPanel = OverlayCamera.GetComponent<UIPanel>();
		ScrollIndicatorsPanel = EquipmentList.ScrollIndicators.GetComponent<UIPanel>();

		defaultLeftFrameWidth = LeftFrame.cachedTransform.localScale.x;
		defaultRightFrameWidth = RightFrame.cachedTransform.localScale.x;
	}

	// Use this for initialization
	private void Start()
	{
		GameObject itemPrefab = (GameObject)Resources.Load("Prefabs/UI/Fitting/BetterEquipmentPanelItem", typeof(GameObject));

		if (itemPrefab == null)
		{
			Log.Print("List item prefab was not found!");
		}

		TitleLabel.text = Localization.Instance.Get("BetterEquipmentWindow.Title");
		DescriptionLabel.text = Localization.Instance.Get("BetterEquipmentWindow.Description");

		addCategories();

		CloseButton.onClick = onCloseButtonClick;

		EquipmentList.Initialize(itemPrefab, 9);

		// r keeps counting across all buttons, so EquipmentListMaterials needs one entry for every
		// UITexture of every button, taken in order.
		int r = 0;
		for (int i = 0; i < EquipmentList.ButtonsList.size; i++)
		{
			UIComplexImageButton elem = EquipmentList.ButtonsList.buffer[i];
			Useful.SetLayerRecursively(elem.gameObject, OverlayPanel.gameObject.layer);

			// set materials
			if (ShipsCategoryButton != null)
			{
				UITexture[] children = elem.GetComponentsInChildren<UITexture>();
				for (int j = 0; j < children.Length; j++)
				{
					children[j].material = EquipmentListMaterials[r];
					r++;
				}
			}
		}

		TutorialShade.alpha = 0;

		UpdateImages("Quest_Johonson_Window");

		// Setting Mode here builds the list for the first time and draws the first random pick.
		Mode = Modes.EQUIPMENT;

		UIAnchor anchor = GetComponent<UIAnchor>();
		anchor.UpdateAndDeactivate();

		UITools.ScaleShade(Shade);
		UITools.ScaleTutorialShade(TutorialShade);

		// A preloaded window hides itself at once and drops the pick made above, so its first real
		// opening draws a new one.
		if (Preload)
		{
			BackgroundImage.Visible = false;
			Image.Visible = false;
			switchVisibility();
			selectedRandomItemIDs = null;
		}
		bInitialized = true;
	}

	private void switchVisibility()
	{
		bVisible = !bVisible;

		for (int i = 0; i < transform.childCount; i++)
		{
			var elem = transform.GetChild(i);
			// Each call shifts every child by 15000 in x, one way or the other, so the window is
			// restored only while hide and show calls alternate.
			UITools.RepositionX(elem, elem.localPosition.x + (bVisible ? 15000 : -15000));
		}

		for (int i = 0; i < OverlayCamera.transform.childCount; i++)
		{
			var elem = OverlayCamera.transform.GetChild(i);
			UITools.RepositionX(elem, elem.localPosition.x + (bVisible ? 15000 : -15000));
		}

		if (bInitialized)
		{
			UITools.ForceAllWidgetsUpdate(transform);
			UITools.ForceAllWidgetsUpdate(OverlayCamera.transform);
		}

		UITools.SetCameraState(OverlayCamera, bVisible);

		// Panel updates stay off while the window is hidden, and the overlay camera is switched
		// off with them.
		EquipmentList.Panel.DisableUpdates    = !bVisible;
		ScrollIndicatorsPanel.DisableUpdates  = !bVisible;
		Panel.DisableUpdates                  = !bVisible;
		OverlayPanel.DisableUpdates           = !bVisible;
	}

	private void OnDestroy()
	{
		UITexturesManager.UnloadTexture(BackgroundImage);
		UITexturesManager.UnloadTexture(Image);
		unloadEquipmentListTextures();
		Instance = null;
	}

	private void addCategories()
	{
		CategoriesTable.gameObject.SetActive(false);
	}

	/// <summary>
	/// Creates a checked button under the categories table, on the table's layer, with its icons
	/// and text, and routes its click to onCategoryButtonClick.
	/// </summary>
	private UICheckedImageButton addCategoryButton(string text, string iconName, string checkedIconName, GameObject prefab)
	{
		UICheckedImageButton button = UITools.AddUIObject<UICheckedImageButton>(CategoriesTable.gameObject, prefab);
		Useful.SetLayerRecursively(button.gameObject, CategoriesTable.gameObject.layer);
		button.SetLayerSprite(1, iconName, iconName, "Category_disabled", checkedIconName, checkedIconName);
		button.SetText(text);
		button.onClick = onCategoryButtonClick;
		return button;
	}

	private void onCategoryButtonClick(UIComplexImageButton button)
	{
		if (button == EquipmentCategoryButton) { Mode = Modes.EQUIPMENT; }
		else if (button == ConsumablesCategoryButton) { Mode = Modes.CONSUMABLES; }
		else if (ShipsCategoryButton != null && button == ShipsCategoryButton) { Mode = Modes.SHIPS; }
	}

	public void updateEquipmentList()
	{
		Stopwatch stopwatch = new Stopwatch();
		stopwatch.Start();

		// The list stays locked while it is cleared and refilled, and Unlock at the end releases
		// it.
		EquipmentList.Lock();
		EquipmentList.ClearAll();
		EquipmentList.ResetScrolling();

		var data = new List<UIBetterEquipmentListItemData>();

		// Create a list of consumable item types
		var consumableTypes = new[]
		{
			ItemType.Missile, ItemType.Nanite, ItemType.PowerCell, ItemType.PlasmaDrill, ItemType.Module
		};

		// Skips the main and PVP shops and any shop whose owner's activation conditions fail, then
		// keeps only reachable shops and records their distance. Stock that is out is dropped, and
		// unlimited stock counts as int.MaxValue. If a missile is sold at distances 2 and 5, the
		// copy at 2 is kept. Each pair of filter group and group then keeps its highest
		// StoreSortOrder.
		var items = TradeManager.S.Shops
			.Where(a => a != TradeManager.S.MainShop
						&& a != TradeManager.S.PVPShop
						&& (bool)Condition.ParseArrayDefaultsToAnd(
							EditorParsedData.S.Stations[a.I.Owners[0].TemplateID.ToString()]["condActivation"]
								.ValueDefaultIfNull<JArray>(), true))
			.Select(shop => new { shop, fsid = Useful.GetFreeSpaceIdsForObject(shop.I.Owners[0].Type, shop.I.Owners[0].TemplateID)[0] })
			.Where(a => Useful.IsLocationCanBeReached(a.fsid))
			.Select(a => new { a.shop, a.fsid, dist = Useful.DistanceBetween(PlayerContext.S.CurrentFreeSpaceID, a.fsid) })
			.SelectMany(sh => sh.shop.Entries.Values
				.Where(entry => !entry.IsOutOfStock)
				.Select(entry => new
								{
									sh.fsid,
									sh.dist,
									amount = entry.IsAmountInfinite ? int.MaxValue : entry.AmountLeft,
									item = ItemUtility.ItemReferences[entry.TemplateID]
								})
			)
			.Where(a => (bool)ItemUtility.CanUseItemStatus(a.item, FittingModeControler.FittingModes.NONE)
				&& ((a.item.IsEquipment
					&& !ItemUtility.PlayerHaveNotWorseItemThan(a.item))
					|| consumableTypes.Contains(a.item.Type)
					|| a.item.Type == ItemType.Subsystem)
			)
			.GroupBy(a => a.item.TemplateID)
			.Select(a => a.MinBy(b => b.dist))
			.GroupBy(a => new { a.item.RecommendedShopFilterGroup, a.item.Group })
			.Select(a => a.MaxBy(b => b.item.StoreSortOrder))
			.ToArray();

		if (selectedRandomItemIDs != null)
		{
			// Reuses the earlier pick. Picked items that no longer pass the filters drop out.
			items = items.Where(item => selectedRandomItemIDs.Contains(item.item.TemplateID)).ToArray();
		}
		else
		{
			// Select items
			var k = 0;
			var typeList = new List<ItemType>();
			// Takes up to 6 shuffled equipment items with distinct types, but subsystems may
			// repeat. Shuffled types Laser, Laser, Shield, Subsystem and Subsystem yield every
			// item except the second Laser. Up to 6 shuffled non-equipment items are added after
			// them. ToArray runs the filter once, so k and typeList are counted only once.
			items = items.Where(a => a.item.IsEquipment)
				.ToArray()
				.Shuffle()
				.Where(t =>
				{
					if (k >= 6) { return false; }
					if (!typeList.Contains(t.item.Type) || t.item.Type == ItemType.Subsystem)
					{
						typeList.Add(t.item.Type);
						k++;
						return true;
					}

					return false;
				})
				.Concat(items.Where(a => !a.item.IsEquipment).ToArray().Shuffle().Take(6))
				.ToArray();

			selectedRandomItemIDs =
				items.Select(item => item.item.TemplateID).ToList();

			Log.Print(string.Join(";", selectedRandomItemIDs.Select(a => a.ToString()).ToArray()));
		}

		const bool oldStyleEnumeration = true;

		if (oldStyleEnumeration)
		{
			// The type's sort order shifted 16 bits dominates the order while template IDs stay
			// below 65536. Order 2 with ID 15 gives 131087.
			foreach (var item in items
				.OrderBy(a =>
					(EditorParsedData.S.ItemTypes[a.item.Type].BetterEquipmentSortOrder << 16)
					+ a.item.TemplateID))
			{
				// Show items according to the selected mode
				if ((Mode == Modes.EQUIPMENT && !item.item.IsEquipment)
				 || (Mode == Modes.CONSUMABLES && item.item.IsEquipment)
				 || (Mode == Modes.SHIPS && item.item.Type != ItemType.Ship))
				{
					continue;
				}

				var listItem = new UIBetterEquipmentListItemData();
				// ID holds the Item itself, and GetEquipmentActionButton casts it back to Item.
				listItem.ID = item.item;
				listItem.item = item.item;
				listItem.ShopFreeSpaceID = item.fsid;
				listItem.ShopAmount = item.amount;
				data.Add(listItem);
			}
		}

		foreach (UIBetterEquipmentListItemData elem in data)
		{
			EquipmentList.Add(elem);
		}

		EquipmentList.Unlock();

		stopwatch.Stop();
		Log.Print("Better equipment list generated in " + stopwatch.ElapsedMilliseconds + " ms");
	}

	private void UpdateImages(string personaName)
	{
		UITexturesManager.LoadTexture(BackgroundImage, "Textures/" + UIQuality.GetPath() + "/", "Artefact_bg");
		// Loads the persona portrait from the QuestNPC folder for the current quality and passes
		// Quest_unknown as an alternative name.
		UITexturesManager.LoadTexture(Image, "Textures/" + UIQuality.GetPath() + "/QuestNPC/", personaName, "Quest_unknown");
		UITexturesManager.SetPlatformScale(Image);
	}

	/// <summary>
	/// Does nothing when there is no ShipsCategoryButton, which matches the material assignment in
	/// Start. Destroyed buttons are skipped.
	/// </summary>
	private void unloadEquipmentListTextures()
	{
		if (ShipsCategoryButton == null)
		{
			return;
		}

		for (int i = 0; i < EquipmentList.ButtonsList.size; i++)
		{
			UIComplexImageButton elem = EquipmentList.ButtonsList.buffer[i];
			if (elem == null || elem.gameObject == null)
			{
				continue;
			}

			// find the child texture and unload it
			UITexture tex = elem.GetComponentInChildren<UITexture>();
			UITexturesManager.UnloadTexture(tex);
		}
	}

	private void onCloseButtonClick(UIComplexImageButton button)
	{
		closeWindow();
	}

	private void closeWindow()
	{
		// Closing goes through the transition manager rather than calling RemoveFromScene
		// directly.
		UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
		UITransitionManager.Instance.StartTransition<BetterEquipmentWindow>(false);
	}

	// Get action button with specific item
	public UIComplexImageButton GetEquipmentActionButton(int id)
	{
		// Finds the entry by template ID among the current list items, so the item must be listed
		// in the current mode.
		return ((UIBetterEquipmentListItemData)(EquipmentList.ItemsList.AsEnumerable().FirstOrDefault(a => ((Item)a.ID).TemplateID == id))).GetActionButton();
	}

	/// <summary>
	/// The order matches the frame scale steps 0, 1 and 2 used in the Mode setter.
	/// </summary>
	private enum Modes
	{
		EQUIPMENT,
		CONSUMABLES,
		SHIPS,
	}
}
