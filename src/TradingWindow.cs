/*
 * Runs the screen shown while docked at a station, a single shared instance that switches between
 * a station view, a stock market list and a warehouse list, and hands the shop and hangar tabs
 * over to FittingModeControler. The RequestedMode setter is the main entry: it either removes this
 * window and forwards the request, or pushes the window and assigns Mode, which lays out category
 * tabs, frames, labels, lists and the weight bar. In station view, updateStationData builds up to
 * three NPC buttons from the station's NPCs, active tasks, launchable events and registered
 * wants-to-talk entries. Clicking an NPC starts a dialogue that updateDialog steps through phrase
 * by phrase; at its end it completes a task, launches an event or runs a callback. When Preload is
 * set, the window is created once and hidden or shown by switchVisibility instead of being
 * rebuilt. Trades and storage moves go through deal windows whose confirmation callbacks change
 * money and items and then refresh the affected list row.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;


public class TradingWindow : MonoBehaviour
{
	#region Fields
	/// <summary>
	/// When false, DialogMode swaps the background shader instead of animating the material's
	/// "_Blend" value, and Update no longer drives the blend.
	/// </summary>
	public static bool AllowBackgroundImageAnimation = true;

	public UIComplexImageButton UndockButton = null;
	public UINPCButton FirstNPCButton = null;
	public UINPCButton SecondNPCButton = null;
	public UINPCButton ThirdNPCButton = null;
	public UITable CategoriesTable = null;
	public UICamera OverlayCamera = null;
	public UICamera DialogCamera = null;
	public UIVisiblePanel PersonaPanel = null;
	public UIQuestDialogue LeftPersonaDialog = null;
	public UIQuestDialogue RightPersonaDialog = null;
	public UIVirtualList StockMarketList = null;
	public UIVirtualList WarehouseList = null;
	/// <summary>
	/// Filter state for the warehouse tab; configureFilters fills it and onFilterSelect reloads the
	/// warehouse list from its selected type.
	/// </summary>
	public UIFilters Filters = new UIFilters();
	public UIVirtualList FiltersList = null;
	public UILabel HeaderLabel = null;
	public UILabel DescriptionHeaderLabel = null;
	public UILabel DescriptionLabel = null;
	public UILabel WeightLabel = null;
	public UILabel WeightValueLabel = null;
	public UILabel StockMarketMerchandise = null;
	public UILabel StockMarketPrice = null;
	public UILabel StockMarketStoredAtStation = null;
	public UILabel StockMarketStoredInInventory = null;
	public UILabel WarehouseMerchandise = null;
	public UILabel WarehouseInStock = null;
	public UILabel WarehouseInInventory = null;
	public UISprite LeftFrame = null;
	public UISprite RightFrame = null;
	public UISprite YellowFrame = null;
	public UISprite FirstFrameSeparator = null;
	public UISprite SecondFrameSeparator = null;
	public UISprite WeightIcon = null;
	public UISprite BackgroundFrame = null;
	public UISprite FrameOverlay = null;
	public UISprite DescriptionOverlay = null;
	public UITexture Shade = null;
	public UITexture BackgroundImage = null;
	public UISlicedProgressBar WeightProgressBar = null;
	public UIInteractiveCollision globalCollision = null;
	/// <summary>
	/// Target height of the persona image in dialogs; setDialogPersonaImage derives the width from
	/// the texture's aspect ratio.
	/// </summary>
	public float PersonaImageHeight = 1024F;
	public Shader DialogModeBackgroundImageShader = null;
	public Shader StationModeBackgroundImageShader = null;
	/// <summary>
	/// Full length of the background blend between station and dialog looks; a reversed blend runs
	/// only for the time that is left.
	/// </summary>
	public float BackgroundBlendingAnimationDuration = 0F;
	/// <summary>
	/// The warehouse tab uses these widths and positions in the Mode setter; other tabs fall back
	/// to the defaults captured in Awake and Start.
	/// </summary>
	public float WarehouseModeFrameWidth = 0F;
	public float WarehouseModeFrameOverlayWidth = 0F;
	public float WarehouseModeFirstSepatorXPos = 0F;
	public float WarehouseModeScrollIndicatorsXPos = 0F;

	/// <summary>
	/// These tab buttons are created at runtime by addCategories, not assigned in the inspector, so
	/// they stay null until that has run.
	/// </summary>
	[HideInInspector]
	public UICheckedImageButton SpaceStationCategoryButton = null;
	[HideInInspector]
	public UICheckedImageButton HangarCategoryButton = null;
	[HideInInspector]
	public UICheckedImageButton StockMarketCategoryButton = null;
	[HideInInspector]
	public UICheckedImageButton WarehouseCategoryButton = null;

	private UICheckedImageButton ShopCategoryButton = null;
	private GameObject stockMarketItemPrefab = null;
	private GameObject warehouseItemPrefab = null;
	private GameObject warehouseFilterButtonPrefab = null;
	private UIPanel StationPanel = null;
	private UIPanel OverlayPanel = null;
	private UIPanel DialogPanel = null;
	private UITexture PersonaImage = null;
	private GameObject CategoryButtonPrefab = null;
	/// <summary>
	/// Layout values read in Awake from the prefab's starting layout, so later tab switches can
	/// restore the original sizes.
	/// </summary>
	private float defaultFrameWidth = 0;
	private float defaultFrameOverlayWidth = 0;
	private float defaultLeftFrameWidth = 0;
	private float defaultRightFrameWidth = 0;
	private float defaultFirstSepatorXPos = 0;
	private float defaultPersonaImageXPos = 0;
	private float defaultScrollIndicatorsXPos = 0;
	/// <summary>
	/// Horizontal gaps kept between the weight label, icon and value label; updateWeights passes
	/// them to RepositionWeightGroup.
	/// </summary>
	private float weightIconXOffset = 0;
	private float weightValueLabelXOffset = 0;
	/// <summary>
	/// X position of the first NPC button and the spacing between buttons; repositionNPCButtons
	/// uses both to centre however many buttons are visible.
	/// </summary>
	private float xFirstNPCButtonPos = 0;
	private float xNPCButtonsOffset = 0;
	private float yDescriptionLabelsOffset = 0;
	/// <summary>
	/// Ratio of the two description labels' combined height to the overlay's scale, used by
	/// updateStationData to rescale the overlay for new text.
	/// </summary>
	private float descriptionOverlayHeightCoefficient = 0;
	/// <summary>
	/// Set at the end of Awake; until then switchVisibility only moves objects and skips widget
	/// updates, refreshes and the polling task.
	/// </summary>
	private bool bInitialized = false;
	/// <summary>
	/// Starts true; each switchVisibility call flips it, so under Preload the Awake call leaves the
	/// window hidden.
	/// </summary>
	private bool bVisible = true;
	/// <summary>
	/// Guards the Mode setter against re-entry while it is still applying a mode.
	/// </summary>
	private bool bModeUpdate = false;
	private bool dialogMode = false;
	/// <summary>
	/// Stays true for one frame after a dialogue ends, until the persona texture is unloaded, so
	/// the periodic refresh does not run in that gap.
	/// </summary>
	private bool bDialogShow = false;

	/// <summary>
	/// Drives the background material's "_Blend" value; Update reads it on every frame while it
	/// animates.
	/// </summary>
	private CustomAnimation blendingInterpolator = new CustomAnimation((GameObject)null);
	/// <summary>
	/// mode is what is on screen; requestedMode can also hold SHOP or HANGAR, which are never shown
	/// in this window.
	/// </summary>
	private TradingWindow.StationModes mode = StationModes.STATION;
	private TradingWindow.StationModes requestedMode = StationModes.STATION;
	private DialogueSide dialogSide = DialogueSide.Left;

	/// <summary>
	/// Pending dialogues that quests asked to start with a given NPC; cleared on undock after each
	/// entry's left-station callback has run.
	/// </summary>
	private List<WantsToTalkInfo> wantsToTalkInfos = new List<WantsToTalkInfo>();
	/// <summary>
	/// NPCs shown on the buttons, in button order; rebuilt by updateStationData.
	/// </summary>
	private NPCStaticInfo[] stationNPCs = null;
	/// <summary>
	/// Reused by repositionNPCButtons so no new list is made on every layout.
	/// </summary>
	private BetterList<UIComplexImageButton> tempButtonsList = new BetterList<UIComplexImageButton>(3);
	/// <summary>
	/// These four arrays are indexed by NPC button (0 to 2) and reallocated on each
	/// updateStationData call.
	/// </summary>
	private Events.TaskProgress[] dialogueNPCTasks = null;
	private bool[] isGiveCargoTask = null;
	private GameEventLaunchInfo[] npcQuestsToTake = null;
	private Events.Dialogue[] npcDialogs = null;
	private Events.Dialogue currentDialogue = null;
	private Events.TaskProgress currentDialogueTask = null;
	/// <summary>
	/// Starts at -1 because updateDialog increments before reading, so the first call shows phrase
	/// 0.
	/// </summary>
	int phraseIndex = -1;
	private int currentNPCIndex = 0;
	/// <summary>
	/// Event to launch once the dialogue ends; while set, the last phrase is shown as an
	/// accept/refuse choice, and refusing clears it.
	/// </summary>
	private int? launchEventOnDialogEnd = null;
	private bool finishTutorialTaskOnDialogEnd = false;
	private System.Action dialogEndCallback = null;
	/// <summary>
	/// Polls for a station refresh while the window is visible; created and disposed by
	/// switchVisibility.
	/// </summary>
	private Async checkNewQuestOperation = null;
	private Async checkStationScreenOperation = null;
	/// <summary>
	/// Delayed unload of the persona texture after a dialogue; a new dialogue or phrase disposes it
	/// so the image is not unloaded while in use.
	/// </summary>
	private Async unloadDialogImageAsync = null;
	#endregion


	#region Properties
	public NPCStaticInfo[] StationNPCs { get {return stationNPCs;} }
	public static UITexture WindowShade
	{
		get
		{
			// Yields null while no window instance exists.
			return (Instance != null) ? Instance.Shade : null;
		}
	}

	public static TradingWindow Instance { get; set; }

	/// <summary>
	/// When set, the window is created once and then hidden and shown by moving its children
	/// instead of being pushed and popped anew.
	/// </summary>
	public static bool Preload { get; set; }
	public static bool DisableTransition { get; set; }
	public static bool CancelRestorationAnimation { get; set; }

	public SalesPoint SalesPoint { get; set; }
	public FreeSpaceStaticObject Station { get; set; }

	/// <summary>
	/// Read once by the Mode setter, which then clears it, so only the first mode applied after a
	/// tutorial opening hides the NPC buttons and description.
	/// </summary>
	public static bool IsOpenedFromTutorial { get; set; }

	public int InformationServicesCost { get; private set; }

	/// <summary>
	/// True after updateStationData pointed a guide arrow at some NPC action button.
	/// </summary>
	public static bool HasTalkToArrow { get; private set; }

	/// <summary>
	/// Index of the first NPC button whose action takes or gives cargo, or null when there is none.
	/// </summary>
	public static int? CargoTaskButtonIndex { get; private set; }

	public TradingWindow.StationModes RequestedMode
	{
		get
		{
			return requestedMode;
		}
		set
		{
			// The value is stored before the early return, so RequestedMode reads back SHOP or
			// HANGAR even though this window is then removed.
			requestedMode = value;

			if (value == StationModes.SHOP || value == StationModes.HANGAR)
			{
				// Collects the visible tabs in the same order addCategories puts them in the
				// table, so the fitting screen can show the same tab row.
				System.Collections.Generic.List<StationModes> categories = new System.Collections.Generic.List<StationModes>(5);
				if (SpaceStationCategoryButton.Visible)
				{
					categories.Add(StationModes.STATION);
				}
				if (ShopCategoryButton.Visible)
				{
					categories.Add(StationModes.SHOP);
				}
				if (StockMarketCategoryButton.Visible)
				{
					categories.Add(StationModes.STOCK_MARKET);
				}
				if (HangarCategoryButton.Visible)
				{
					categories.Add(StationModes.HANGAR);
				}
				if (WarehouseCategoryButton.Visible)
				{
					categories.Add(StationModes.WAREHOUSE);
				}

				RemoveFromScene();
				FittingModeControler.Instance.Station = Station;
				FittingModeControler.Instance.StationTabsList = categories;
				FittingModeControler.Instance.RequestedMode = (value == StationModes.SHOP) ? FittingModeControler.FittingModes.STORE : FittingModeControler.FittingModes.HANGAR;

				return;
			}

			// Passes false so that, under Preload, re-showing the existing instance does not hit
			// the exception in AddToScene meant for outside callers.
			if (!WindowManager.IsOnTop<TradingWindow>())
			{
				AddToScene(false);
			}

			Mode = value;
			// Refreshes the global menu and reports the window as opened after every non-fitting
			// mode request, even when the mode did not change.
			UIGlobalMenu.Instance.UpdateMenu();
			UIGlobal.OnWindowOpened(Instance);
		}
	}

	private StationModes Mode
	{
		get { return mode; }
		set
		{
			// Nothing is applied while no instance exists or while a previous assignment is still
			// running.
			if ((Instance == null) || bModeUpdate)
			{
				return;
			}

			bModeUpdate = true;
			mode = value;

			// Tab visibility must be settled first, because the slot count below depends on which
			// tabs are shown.
			this.configureCategories();

			// num is the slot of the checked tab among the visible tabs; the left frame grows and
			// the right frame shrinks by that many tab widths so they meet at that tab. For
			// example, warehouse with shop, hangar and stock market visible gives num 4, so the
			// left frame widens by 4 × (tab width + table padding). Stock market counts the shop
			// only, since hangar comes after it in the table.
			int num = 0;
			switch (mode)
			{
				case StationModes.STATION:
				{
					SpaceStationCategoryButton.Checked = true;
					break;
				}
				case StationModes.STOCK_MARKET:
				{
					StockMarketCategoryButton.Checked = true;
					num = 1;
					if (ShopCategoryButton.Visible)
					{
						num++;
					}
					break;
				}
				case StationModes.WAREHOUSE:
				{
					WarehouseCategoryButton.Checked = true;
					num = 1;
					if (ShopCategoryButton.Visible)
					{
						num++;
					}
					if (HangarCategoryButton.Visible)
					{
						num++;
					}
					if (StockMarketCategoryButton.Visible)
					{
						num++;
					}
					break;
				}
				default:
				{
					break;
				}
			}

			// Skipping animations makes the checked state switch at once instead of playing a
			// transition.
			SpaceStationCategoryButton.skipAnimation();
			ShopCategoryButton.skipAnimation();
			HangarCategoryButton.skipAnimation();
			StockMarketCategoryButton.skipAnimation();
			WarehouseCategoryButton.skipAnimation();
			float categoryButtonWidth = SpaceStationCategoryButton.BoxCollision.size.x;
			UITools.SetScaleX(LeftFrame.cachedTransform, defaultLeftFrameWidth + num * (categoryButtonWidth + CategoriesTable.padding.x));
			UITools.SetScaleX(RightFrame.cachedTransform, defaultRightFrameWidth - num * (categoryButtonWidth + CategoriesTable.padding.x));
			LeftFrame.UpdateOnce = true;
			RightFrame.UpdateOnce = true;

			bool isStationMode = (mode == StationModes.STATION);
			bool isStockMarketMode = (mode == StationModes.STOCK_MARKET);
			bool isWarehouseMode = (mode == StationModes.WAREHOUSE);
			HeaderLabel.text = (Station != null) ? Station.Title : string.Empty;

			// The station view shows the background image; the list views show the frame and
			// separators instead, with the second separator only for the warehouse's extra column.
			BackgroundImage.alpha = isStationMode ? 1 : 0;
			BackgroundFrame.alpha = isStationMode ? 0 : 1;
			FrameOverlay.alpha = isStationMode ? 0 : 1;
			DescriptionOverlay.alpha = isStationMode && !IsOpenedFromTutorial ? 1 : 0;
			FirstFrameSeparator.alpha = isStationMode ? 0 : 1;
			SecondFrameSeparator.alpha = isWarehouseMode ? 1 : 0;

			DescriptionHeaderLabel.Visible = isStationMode && !IsOpenedFromTutorial;
			DescriptionLabel.Visible = isStationMode && !IsOpenedFromTutorial;

			StockMarketMerchandise.Visible = isStockMarketMode;
			StockMarketPrice.Visible = isStockMarketMode;
			StockMarketStoredAtStation.Visible = isStockMarketMode;
			StockMarketStoredInInventory.Visible = isStockMarketMode;

			WarehouseMerchandise.Visible = isWarehouseMode;
			WarehouseInStock.Visible = isWarehouseMode;
			WarehouseInInventory.Visible = isWarehouseMode;

			WeightProgressBar.Visible = isWarehouseMode || isStockMarketMode;
			WeightIcon.alpha = isStationMode ? 0 : 1;
			WeightLabel.Visible = !isStationMode;
			WeightValueLabel.Visible = !isStationMode;

			// A tutorial opening hides the NPC buttons once and keeps updateStationData from
			// showing them.
			bool bNewNPC = true;
			if (IsOpenedFromTutorial)
			{
				bNewNPC = false;
				IsOpenedFromTutorial = false;
				updateNPCButtonsVisibility(false);
			}
			else
			{
				updateNPCButtonsVisibility(isStationMode);
			}

			// Only the station view loads station data; the list views hide the free-space
			// indicators and set the frame widths and scroll arrows for their column layout.
			if (isStationMode)
			{
				updateStationData(bNewNPC);
			}
			else
			{
				if (FreeSpaceModeController.Instance != null)
				{
					FreeSpaceModeController.Instance.HideIndicators();
				}
				
				UITools.SetScaleX(BackgroundFrame.cachedTransform, isWarehouseMode ? WarehouseModeFrameWidth : defaultFrameWidth);
				UITools.SetScaleX(FrameOverlay.cachedTransform, isWarehouseMode ? WarehouseModeFrameOverlayWidth : defaultFrameOverlayWidth);
				UITools.RepositionX(FirstFrameSeparator.cachedTransform, isWarehouseMode ? WarehouseModeFirstSepatorXPos : defaultFirstSepatorXPos);
				FirstFrameSeparator.UpdateOnce = true;

				UIVirtualList list = isStockMarketMode ? StockMarketList : WarehouseList;
				float x = isStockMarketMode ? defaultScrollIndicatorsXPos : WarehouseModeScrollIndicatorsXPos;
				UITools.RepositionX(list.GetScrollButton(true).cachedTransform, x);
				UITools.RepositionX(list.GetScrollButton(false).cachedTransform, x);
			}

			StockMarketList.Visible = isStockMarketMode;
			WarehouseList.Visible = isWarehouseMode;
			FiltersList.Visible = isWarehouseMode;
			// For the warehouse, the filters are rebuilt from the current items and the first one
			// is selected; other modes clear the filter buttons and empty the warehouse list,
			// since updateWarehouseList fills it only in warehouse mode.
			if (isWarehouseMode)
			{
				configureFilters();
				Filters.SelectFirstFilter();
			}
			else
			{
				Filters.Fill(FiltersList, null, null, null, null);
				updateWarehouseList();
			}

			// Called in every mode: it refills the list in stock market mode and only clears it
			// otherwise.
			updateStockMarketList();

			StockMarketList.Panel.UpdateDrawcallsMaterials();
			WarehouseList.Panel.UpdateDrawcallsMaterials();
			FiltersList.Panel.UpdateDrawcallsMaterials();

			// The weight bar is shown only in the list modes, so it is refreshed only there.
			if (!isStationMode)
			{
				updateWeights();
			}

			// Only the first owner of each shop is compared here, while configureCategories
			// accepts any owner; a shop that matches through a later owner keeps the button's
			// default text.
			var shopSettings = Data.EditorParsedData.S.Shops.Values.FirstOrDefault(a => (a.Owners != null) && (a.Owners.Length > 0) && (Station.TemplateID == a.Owners[0].TemplateID) && (Station.Type == a.Owners[0].Type));
			if (shopSettings != null)
			{
				ShopCategoryButton.SetText(shopSettings.Name);
			}

			var hangarSettings = Data.EditorParsedData.S.Hangars.Values.FirstOrDefault(a => (a.Location != null) && (Station.TemplateID == a.Location.TemplateID) && (Station.Type == a.Location.Type));
			if (hangarSettings != null)
			{
				HangarCategoryButton.SetText(hangarSettings.Name);
			}

			// Cleared only at the end, so any nested Mode assignment during the update above
			// returns at once.
			bModeUpdate = false;
		}
	}

	private UIQuestDialogue PersonaDialog
	{
		get
		{
			// The dialogue box on the side of the current phrase; setDialogSide updates dialogSide
			// for each phrase.
			return (dialogSide == DialogueSide.Left) ? LeftPersonaDialog : RightPersonaDialog;
		}
	}

	public bool IsDialogShown
	{
		get
		{
			return bDialogShow;
		}
	}

	public bool DialogMode
	{
		get
		{
			return dialogMode;
		}
		set
		{
			// Both directions reset phraseIndex to -1, so the next updateDialog shows phrase 0.
			dialogMode = value;
			phraseIndex = -1;

			if (value)
			{
				PersonaPanel.SetException(LeftPersonaDialog.cachedTransform);
				PersonaPanel.SetException(RightPersonaDialog.cachedTransform);
			}
			else
			{
				LeftPersonaDialog.Visible = false;
				RightPersonaDialog.Visible = false;
				PersonaPanel.RemoveException(LeftPersonaDialog.cachedTransform);
				PersonaPanel.RemoveException(RightPersonaDialog.cachedTransform);
			}
			PersonaPanel.Visible = value;
			// The full-screen collider is active only in dialogue mode, so a click anywhere
			// advances the phrase through onGlobalCollisionClick.
			UITools.SetGameObjectActiveState(globalCollision.gameObject, value);

			DescriptionHeaderLabel.Visible = !value;
			DescriptionLabel.Visible = !value;
			DescriptionOverlay.alpha = value ? 0 : 1;

			updateNPCButtonsVisibility(!value);

			if (SpaceStationCategoryButton != null)
			{
				SpaceStationCategoryButton.Checked = !value;
			}

			LeftFrame.Visible = !value;
			RightFrame.Visible = !value;
			YellowFrame.Visible = value;

			// Without blending, the dialog shader is set whenever dialogue mode is entered or
			// left.
			if (!AllowBackgroundImageAnimation)
			{
				BackgroundImage.shader = DialogModeBackgroundImageShader;
			}
			else if (bVisible)
			{
				// A blend still running is reversed from its current value over the time left. For
				// example, with a 1 s duration and 0.4 s passed, the reverse starts at the current
				// value and lasts 0.6 s. Otherwise the blend goes from 1 to 0 when entering
				// dialogue mode and from 0 to 1 when leaving. Nothing is animated while the window
				// is hidden.
				if (blendingInterpolator.IsAnimating)
				{
					blendingInterpolator.StartValue = blendingInterpolator.GetValue();
					blendingInterpolator.TargetValue = value ? 0 : 1;
					blendingInterpolator.AnimationDuration = BackgroundBlendingAnimationDuration - blendingInterpolator.TimePassed;
				}
				else
				{
					blendingInterpolator.StartValue = value ? 1 : 0;
					blendingInterpolator.TargetValue = value ? 0 : 1;
					blendingInterpolator.AnimationDuration = BackgroundBlendingAnimationDuration;
				}
				blendingInterpolator.StartAnimation();
			}

			// Dereferences FreeSpaceModeController.Instance without a null check, unlike the Mode
			// setter.
			FreeSpaceModeController.Instance.TrackedTasksList.Visible = !value;
			if (value)
			{
				FreeSpaceModeController.Instance.HideTrackedTasksListIndicators();
			}
		}
	}
	#endregion


	#region Methods
	/// <summary>
	/// With Preload, the first call creates the hidden instance through AddUIObject; later calls
	/// from inside this class push that same instance and show it, and an outside call while it
	/// exists throws. Without Preload, a window is pushed and filled only when no instance exists.
	/// </summary>
	public static void AddToScene(bool bOuterCall = true)
	{
		if (Preload)
		{
			if (Instance == null)
			{
				var prefab = Resources.Load("Prefabs/UI/Trading/TradingWindowUI", typeof(GameObject)) as GameObject;
				Instance = UITools.AddUIObject<TradingWindow>(WindowManager.MainUICamera.gameObject, prefab);
			}
			else
			{
				if (bOuterCall)
				{
					throw new System.Exception("SEVERE GAME LOGIC ERROR!!! INVALID UI USE! ABORTING.");
				}

				WindowManager.PushWindow<TradingWindow>("Prefabs/UI/Trading/TradingWindowUI", WindowManager.ShowFlags.Modal, Instance);
				Instance.switchVisibility();
				if (AllowBackgroundImageAnimation)
				{
					// Sets the blend to 1, the value DialogMode aims for outside dialogue mode, so
					// the station background is shown fully on re-entry.
					Instance.BackgroundImage.material.SetFloat("_Blend", 1);
				}

				// Materials are refreshed after switchVisibility has moved the widgets back.
				Instance.StationPanel.UpdateDrawcallsMaterials();
				Instance.OverlayPanel.UpdateDrawcallsMaterials();
			}
		}
		else
		{
			if (Instance == null)
			{
				Instance = WindowManager.PushWindow<TradingWindow>("Prefabs/UI/Trading/TradingWindowUI", WindowManager.ShowFlags.Modal);
				Instance.updateStationData(true);
			}
		}
	}

	public static void RemoveFromScene()
	{
		// Acts only when this window is the top window, so a second call in a row does nothing.
		if (!WindowManager.IsOnTop<TradingWindow>())
		{
			return;
		}

		// Disabled flags are cleared on the visible tabs before the window goes;
		// configureCategories sets them again on the next mode change.
		if (Instance.HangarCategoryButton.Visible)
		{
			Instance.HangarCategoryButton.Disabled = false;
			Instance.HangarCategoryButton.skipAnimation();
		}
		if (Instance.StockMarketCategoryButton.Visible)
		{
			Instance.StockMarketCategoryButton.Disabled = false;
			Instance.StockMarketCategoryButton.skipAnimation();
		}
		if (Instance.WarehouseCategoryButton.Visible)
		{
			Instance.WarehouseCategoryButton.Disabled = false;
			Instance.WarehouseCategoryButton.skipAnimation();
		}

		// Under Preload the window is hidden instead of destroyed, so its textures are released
		// here; without Preload, OnDestroy releases them.
		if (Preload)
		{
			Instance.switchVisibility();
			UITexturesManager.UnloadTexture(Instance.FirstNPCButton.Image);
			UITexturesManager.UnloadTexture(Instance.SecondNPCButton.Image);
			UITexturesManager.UnloadTexture(Instance.ThirdNPCButton.Image);
			UITexturesManager.UnloadTexture(Instance.BackgroundImage);
			UITexturesManager.UnloadTexture(Instance.PersonaImage);
		}

		// The list tabs hide the tracked tasks list, so it is shown again when leaving from any
		// tab but the station view.
		if (Instance.RequestedMode != StationModes.STATION)
		{
			Instance.SetTrackedTasksListsVisibility(true);
		}
		
		WindowManager.PopWindow<TradingWindow>(!Preload);

		// Assigning the fitting controller's mode to itself makes it apply that mode again now
		// that it is back on top.
		if (WindowManager.IsOnTop<FittingModeControler>())
		{
			FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
		}
	}

	public static void ProcessBackButton()
	{
		Instance.onUndockButtonClick(null);
	}

	public void SynchronizeRequestedMode(StationModes mode)
	{
		requestedMode = mode;
	}

	public UIComplexImageButton GetStockMarketListActionButton(int commodityID)
	{
		// Single throws unless exactly one row's commodity has this ID; rows whose ID is not a
		// CommonCommodityParams are skipped.
		UIStockMarketListItemData itemData = StockMarketList.GetItem(StockMarketList.ItemsList.AsEnumerable().Select(a => a.ID).OfType<SalesPoint.CommonCommodityParams>().Single(a => a.CommodityID == commodityID)) as UIStockMarketListItemData;
		return (itemData != null) && (itemData.CachedStockMarketButton != null) ? itemData.CachedStockMarketButton.ActionButton : null;
	}

	public void OnStockMarketPurchaseButtonClick(UIStockMarketListItemData data)
	{
		SalesPoint.CommonCommodityParams commodity = data.ID as SalesPoint.CommonCommodityParams;
		Item purchasingItem = ItemUtility.ItemReferences[commodity.Commodity.ItemID];

		// A full hold stops the purchase before any dialog opens, unless cargo overloading is
		// allowed.
		int freeSpace = PlayerContext.S.Inventory.FreeSpaceForItem(purchasingItem);
		if ((freeSpace == 0) && (!PlayerContext.S.IsCargoOverloadingAllowed))
		{
			PlayerContext.S.WarnCargoOverload();
			return;
		}

		BaseDealWindow.TitleText = Localization.Instance.Get("TradingWindow.Deal.Purchase");
		BaseDealWindow.ActionButtonText = Localization.Instance.Get("TradingWindow.Buy");
		BaseDealWindow.CurrentItem = purchasingItem;
		// The slider starts at what fits: with 50 on sale and room for 20, it starts at 20, or at
		// 50 when overloading is allowed. The maximum is always the whole offer.
		BaseDealWindow.StartAmount = PlayerContext.S.IsCargoOverloadingAllowed ? commodity.Amount : Math.Min(commodity.Amount, freeSpace);
		BaseDealWindow.MinAmount = 1;
		BaseDealWindow.MaxAmount = commodity.Amount;
		BaseDealWindow.ItemQuantity = purchasingItem.Bag.Amount;
		TradeDealWindow.Price = data.price;
		BaseDealWindow.UserData = data;
		BaseDealWindow.OnSealTheDeal = OnStockMarketPurchaseConfirmation;
		BaseDealWindow.InverseLogic = false;
		UITransitionManager.Instance.StartTransition<TradeDealWindow>(true);
	}
	private void OnStockMarketPurchaseConfirmation(int amount, object UserData)
	{
		UIStockMarketListItemData data = UserData as UIStockMarketListItemData;
		SalesPoint.CommonCommodityParams commodity = data.ID as SalesPoint.CommonCommodityParams;
		Item purchasingItem = ItemUtility.ItemReferences[commodity.Commodity.ItemID];

		// Money is checked when the deal is confirmed, not when the dialog opens; a shortfall
		// opens the bank window and changes nothing.
		if (data.price * amount > PlayerContext.S.GameMoney)
		{
			UIGlobal.ShowGoToBankWindow();
			return;
		}

		PlayerContext.S.GameMoney -= data.price * amount;
		PlayerContext.S.Inventory.AddItem(ItemUtility.CreateItemsForPlayer(purchasingItem.TemplateID, amount), PlayerContext.S.IsCargoOverloadingAllowed);

		SocialStats.S.ReportDataGeneralMetric("exchange", purchasingItem.TemplateID, amount, PlayerContext.S.Level, data.price * amount);

		this.SalesPoint.Buy(commodity, amount);

		// The row data is changed in place; a supply row goes inactive once the station has
		// nothing left, and refreshStockMarketList then decides whether it stays.
		data.stationAmount -= amount;
		data.inventoryAmount += amount;
		if (data.isActive && (data.stationAmount == 0))
		{
			data.isActive = false;
		}

		refreshStockMarketList(data);

		updateWeights();
	}

	public void OnStockMarketSellButtonClick(UIStockMarketListItemData data)
	{
		Item itemForSale = ItemUtility.ItemReferences[data.itemID];
		// The sale amount is limited by both the player's stock and the station's count. With 5
		// held and 3 wanted, up to 3 can be sold; exactly 1 asks a yes/no question instead of
		// opening the deal window.
		int maxAmount = Math.Min(data.inventoryAmount, data.stationAmount);
		if (maxAmount == 1)
		{
			WarningMessageBox.TitleText = Localization.Instance.Get("Global.Warning");
			WarningMessageBox.DescriptionText = string.Format(Localization.Instance.Get("Inventory.SellItemWarningText"), itemForSale.StoreName);
			WarningMessageBox.AllowCancelButton = true;
			WarningMessageBox.OkButtonText = Localization.Instance.Get("Global.Yes");
			WarningMessageBox.CancelButtonText = Localization.Instance.Get("Global.No");
			WarningMessageBox.OkButtonClick = () =>
			{
				OnStockMarketSaleConfirmation(1, data);
			};

			UITransitionManager.Instance.StartTransition<WarningMessageBox>(true);
		}
		else if (maxAmount > 1)
		{
			BaseDealWindow.TitleText = Localization.Instance.Get("TradingWindow.Deal.Sale");
			BaseDealWindow.ActionButtonText = Localization.Instance.Get("TradingWindow.Sell");
			BaseDealWindow.CurrentItem = itemForSale;
			BaseDealWindow.MinAmount = 1;
			BaseDealWindow.MaxAmount = Math.Min(data.inventoryAmount, data.stationAmount);
			BaseDealWindow.StartAmount = BaseDealWindow.MaxAmount;
			BaseDealWindow.ItemQuantity = itemForSale.Bag.Amount;
			TradeDealWindow.Price = data.price;
			BaseDealWindow.UserData = data;
			BaseDealWindow.OnSealTheDeal = OnStockMarketSaleConfirmation;
			BaseDealWindow.InverseLogic = true;
			UITransitionManager.Instance.StartTransition<TradeDealWindow>(true);
		}
		else if (data.isInstalled)
		{
			WarningMessageBox.TitleText = Localization.Instance.Get("Global.Warning");
			WarningMessageBox.DescriptionText = string.Format(Localization.Instance.Get("Inventory.SellInstalledItemWarningText"), itemForSale.TypeString);
			WarningMessageBox.AllowCancelButton = true;
			WarningMessageBox.OkButtonText = Localization.Instance.Get("Global.Yes");
			WarningMessageBox.CancelButtonText = Localization.Instance.Get("Global.No");
			WarningMessageBox.OkButtonClick = () =>
			{
				OnStockMarketSaleConfirmation(1, data);
			};

			UITransitionManager.Instance.StartTransition<WarningMessageBox>(true);
		}
	}
	private void OnStockMarketSaleConfirmation(int amount, object UserData)
	{
		UIStockMarketListItemData data = UserData as UIStockMarketListItemData;
		SalesPoint.ICommodityParams commodity = data.ID as SalesPoint.ICommodityParams;
		Item itemForSale = commodity.Item;

		// A negative price stops the sale before any money or items change hands.
		if (data.price < 0)
		{
			return;
		}

		PlayerContext.S.GameMoney += amount * data.price;
		ItemUtility.RemoveItems(itemForSale.TemplateID, amount);

		SocialStats.S.ReportDataGeneralMetric("sell_exchange", itemForSale.TemplateID, amount, PlayerContext.S.Level, data.price * amount);

		// Only an active demand row reduces the station's count; selling against any other row
		// changes only the player's stock.
		if (data.isActive && data.isDemand)
		{
			this.SalesPoint.Sell(commodity, amount);
			data.stationAmount -= amount;
		}
		data.inventoryAmount -= amount;
		if (data.isActive && (data.stationAmount == 0))
		{
			data.isActive = false;
		}

		refreshStockMarketList(data);

		updateWeights();
	}
	
	private void refreshStockMarketList(UIStockMarketListItemData data)
	{
		// A row is removed only once inactive and either the player holds none or it is demand the
		// station no longer takes. For example, a demand row with station count 0 and inventory 2
		// is removed, while a supply row that is still active only has its display refreshed.
		if (!data.isActive && ((data.inventoryAmount == 0) || (data.isDemand && (data.stationAmount == 0))))
		{
			StockMarketList.Remove(data);
		}
		else
		{
			StockMarketList.UpdateItems();
		}
	}


	public void OnWarehouseTakeButtonClick(UIWarehouseListItemData data)
	{
		int id = (int)data.ID;
		Item itemToBeTakenOut = ItemUtility.ItemReferences[id];

		int freeSpace = PlayerContext.S.Inventory.FreeSpaceForItem(itemToBeTakenOut);
		// As with purchases, a full hold blocks withdrawal unless cargo overloading is allowed.
		if ((freeSpace == 0) && (!PlayerContext.S.IsCargoOverloadingAllowed))
		{
			PlayerContext.S.WarnCargoOverload();
			return;
		}

		// A single stored item is taken at once without opening the deal window.
		if (data.warehouseAmount == 1)
		{
			OnWarehouseWithdrawalConfirmation(data.warehouseAmount, data);
		}
		else
		{
			BaseDealWindow.TitleText = Localization.Instance.Get("TradingWindow.Deal.WarehouseOperation");
			BaseDealWindow.ActionButtonText = Localization.Instance.Get("TradingWindow.Take");
			BaseDealWindow.CurrentItem = itemToBeTakenOut;
			BaseDealWindow.ItemQuantity = itemToBeTakenOut.Bag.Amount;
			// The slider starts at what fits in the hold but can be raised to the whole stored
			// amount.
			BaseDealWindow.StartAmount = Math.Min(data.warehouseAmount, freeSpace);
			BaseDealWindow.MinAmount = 1;
			BaseDealWindow.MaxAmount = data.warehouseAmount;
			BaseDealWindow.UserData = data;
			BaseDealWindow.OnSealTheDeal = OnWarehouseWithdrawalConfirmation;
			BaseDealWindow.InverseLogic = false;
			UITransitionManager.Instance.StartTransition<DealWindow>(true);
		}
	}
	private void OnWarehouseWithdrawalConfirmation(int amount, object UserData)
	{
		UIWarehouseListItemData data = UserData as UIWarehouseListItemData;
		int id = (int)data.ID;

		// The returned amount equals the request, so the row counts move by exactly what was
		// confirmed.
		amount = MoveItemFromOneInventoryToAnother(id, PlayerContext.S.StationStorage, PlayerContext.S.Inventory, amount);
		// Clears bags left empty in storage once stacks have been reduced.
		PlayerContext.S.StationStorage.CleanEmptyBags();

		data.warehouseAmount -= amount;
		data.inventoryAmount += amount;
		WarehouseList.UpdateItem(data);

		updateWeights();
	}

	public void OnWarehouseStoreButtonClick(UIWarehouseListItemData data)
	{
		int id = (int)data.ID;
		Item itemToBeStored = ItemUtility.ItemReferences[id];

		// A single carried item is stored at once; otherwise the slider starts at the full carried
		// amount.
		if (data.inventoryAmount == 1)
		{
			OnWarehouseDepositConfirmation(data.inventoryAmount, data);
		}
		else
		{
			BaseDealWindow.TitleText = Localization.Instance.Get("TradingWindow.Deal.WarehouseOperation");
			BaseDealWindow.ActionButtonText = Localization.Instance.Get("TradingWindow.Store");
			BaseDealWindow.CurrentItem = itemToBeStored;
			BaseDealWindow.ItemQuantity = itemToBeStored.Bag.Amount;
			BaseDealWindow.StartAmount = data.inventoryAmount;
			BaseDealWindow.MinAmount = 1;
			BaseDealWindow.MaxAmount = data.inventoryAmount;
			BaseDealWindow.UserData = data;
			BaseDealWindow.OnSealTheDeal = OnWarehouseDepositConfirmation;
			BaseDealWindow.InverseLogic = true;
			UITransitionManager.Instance.StartTransition<DealWindow>(true);
		}
	}
	private void OnWarehouseDepositConfirmation(int amount, object UserData)
	{
		UIWarehouseListItemData data = UserData as UIWarehouseListItemData;
		int id = (int)data.ID;

		amount = MoveItemFromOneInventoryToAnother(id, PlayerContext.S.Inventory, PlayerContext.S.StationStorage, amount);
		PlayerContext.S.FixInventoryBagsAndReferences();

		data.warehouseAmount += amount;
		data.inventoryAmount -= amount;
		WarehouseList.UpdateItem(data);

		updateWeights();
	}
	/// <summary>
	/// Takes items of template id from invFrom, newest bag UID first, until amount is covered.
	/// Stacks of one are repackaged and moved as they are; larger stacks are reduced and fresh
	/// items are made for invTo. For example, moving 5 from stacks of 1 (newest) and 10 moves the
	/// single item as it is, takes 4 from the stack of 10, then creates 4 new items in invTo and
	/// adds the repackaged one. Bags and references are fixed after each step and the game is saved
	/// at the end.
	/// </summary>
	private int MoveItemFromOneInventoryToAnother(int id, ListInventory invFrom, ListInventory invTo, int amount)
	{
		int amountLeft = amount;
		List<IItemBag> looselyPickedUpByPlayerItemsList = new List<IItemBag>();
		foreach (Item item in invFrom.Items.Where(a => (a.TemplateID == id)).OrderByDescending(a => a.Bag.UID).ToArray())
		{
			IItemStack stack = item.Bag as IItemStack;
			int amountTaken = Math.Min(stack.Amount, amountLeft);
			// A stack of one counts as one unit taken, via amountTaken, whatever amountLeft is.
			if (stack.Amount == 1)
			{
				looselyPickedUpByPlayerItemsList.Add(stack.Repackage());
			}
			else
			{
				stack.Remove(amountTaken);
			}
			amountLeft -= amountTaken;
			PlayerContext.S.FixInventoryBagsAndReferences();

			if (amountLeft == 0)
			{
				break;
			}
		}

		Log.Info(Log.Subsystems.Items, "Items removed from " + invFrom + ": " + ItemUtility.ItemReferences[id] + " x" + amount);
		// Repackaged single items are subtracted here because they are added to invTo as they are
		// on the next line.
		invTo.AddItem(ItemUtility.CreateItemsForPlayer(id, amount - looselyPickedUpByPlayerItemsList.Count), PlayerContext.S.IsCargoOverloadingAllowed);
		invTo.AddItems(looselyPickedUpByPlayerItemsList, PlayerContext.S.IsCargoOverloadingAllowed);

		PlayerContext.S.SaveToDisk(false);

		return amount;
	}

	/// <summary>
	/// A missing prefab is only logged; setup continues with whatever loaded.
	/// </summary>
	private void Awake()
	{
		CategoryButtonPrefab = Resources.Load("Prefabs/UI/Fitting/CategoryButton", typeof(GameObject)) as GameObject;
		stockMarketItemPrefab = Resources.Load("Prefabs/UI/Trading/StockMarketlItem", typeof(GameObject)) as GameObject;
		warehouseItemPrefab = Resources.Load("Prefabs/UI/Trading/WarehouseItem", typeof(GameObject)) as GameObject;
		warehouseFilterButtonPrefab = Resources.Load("Prefabs/UI/Trading/WarehouseFilterButton", typeof(GameObject)) as GameObject;
		if ((CategoryButtonPrefab == null) || (stockMarketItemPrefab == null) || (warehouseItemPrefab == null) || (warehouseFilterButtonPrefab == null))
		{
			Log.Print("Failed to load one of space station window prefabs!");
		}

		// Captured before any mode change, so these are the layout the prefab was built with.
		defaultFrameWidth = BackgroundFrame.cachedTransform.localScale.x;
		defaultFrameOverlayWidth = FrameOverlay.cachedTransform.localScale.x;
		defaultLeftFrameWidth = LeftFrame.cachedTransform.localScale.x;
		defaultRightFrameWidth = RightFrame.cachedTransform.localScale.x;
		defaultFirstSepatorXPos = FirstFrameSeparator.cachedTransform.localPosition.x;
		// Gap between the right edge of the weight label's text and the icon, kept fixed when the
		// label text width changes.
		weightIconXOffset = WeightIcon.cachedTransform.localPosition.x - WeightLabel.cachedTransform.localPosition.x - UITools.getLabelWidth(WeightLabel);
		weightValueLabelXOffset = WeightValueLabel.cachedTransform.localPosition.x - WeightIcon.cachedTransform.localPosition.x;
		xFirstNPCButtonPos = FirstNPCButton.cachedTransform.localPosition.x;
		xNPCButtonsOffset = SecondNPCButton.cachedTransform.localPosition.x - FirstNPCButton.cachedTransform.localPosition.x;
		float descriptionLabelHeight = UITools.getLabelHeight(DescriptionLabel);
		// Vertical gap between the header and the top of the description's first line;
		// updateStationData keeps it when placing the header for new text.
		yDescriptionLabelsOffset = DescriptionHeaderLabel.cachedTransform.localPosition.y - DescriptionLabel.cachedTransform.localPosition.y - descriptionLabelHeight;
		float descriptionBottomHidedPart = descriptionLabelHeight + UITools.getLabelHeight(DescriptionHeaderLabel);
		descriptionOverlayHeightCoefficient = descriptionBottomHidedPart / DescriptionOverlay.cachedTransform.localScale.y;
		DescriptionHeaderLabel.text = string.Empty;
		DescriptionLabel.text = string.Empty;

		WeightLabel.text = Localization.Instance.Get("Fitting.Weight");
		
		StockMarketMerchandise.text = Localization.Instance.Get("TradingWindow.Merchandise");
		StockMarketPrice.text = Localization.Instance.Get("TradingWindow.Price");
		StockMarketStoredAtStation.text = Localization.Instance.Get("TradingWindow.StoredAtStation");
		StockMarketStoredInInventory.text = Localization.Instance.Get("TradingWindow.Stored");

		WarehouseMerchandise.text = Localization.Instance.Get("TradingWindow.Merchandise");
		WarehouseInStock.text = Localization.Instance.Get("TradingWindow.StoredInWarehouse");
		WarehouseInInventory.text = Localization.Instance.Get("TradingWindow.Stored");

		StationPanel = GetComponent<UIPanel>();
		OverlayPanel = OverlayCamera.GetComponent<UIPanel>();
		DialogPanel = DialogCamera.GetComponent<UIPanel>();
		PersonaImage = PersonaPanel.GetComponentInChildren<UITexture>();
		defaultPersonaImageXPos = Mathf.Abs(PersonaImage.cachedTransform.localPosition.x);

		UndockButton.SetText(Localization.Instance.Get("TradingWindow.Undock"));
		UndockButton.onClick = onUndockButtonClick;
		globalCollision.onClick = onGlobalCollisionClick;
		globalCollision.IgnoreTutorialMode = true;
		FirstNPCButton.onClick = onNPCButtonClick;
		FirstNPCButton.ActionButton.onClick = onNPCButtonClick;
		SecondNPCButton.onClick = onNPCButtonClick;
		SecondNPCButton.ActionButton.onClick = onNPCButtonClick;
		ThirdNPCButton.onClick = onNPCButtonClick;
		ThirdNPCButton.ActionButton.onClick = onNPCButtonClick;
		// Without Preload the tabs are created now; under Preload, switchVisibility creates them
		// on the first show after initialisation.
		if (!Preload)
		{
			addCategories();
		}

		StockMarketList.Initialize(stockMarketItemPrefab, 8);
		WarehouseList.Initialize(warehouseItemPrefab, 8);
		FiltersList.Initialize(warehouseFilterButtonPrefab, 12);

		Useful.SetLayerRecursively(StockMarketList.gameObject, StockMarketList.gameObject.layer);
		Useful.SetLayerRecursively(WarehouseList.gameObject, WarehouseList.gameObject.layer);
		Useful.SetLayerRecursively(FiltersList.gameObject, FiltersList.gameObject.layer);

		YellowFrame.Visible = false;

		// Falls back to 1 when the "costInformation" setting is null.
		InformationServicesCost = JsonExtensions.ValueDefaultIfNull<int>(Data.EditorParsedData.S.Settings["costInformation"], 1);

		var anchor = GetComponent<UIAnchor>();
		anchor.UpdateAndDeactivate();

		UITools.ScaleShade(Shade);

		// Under Preload the window starts hidden, since bVisible begins true and this call flips
		// it.
		if (Preload)
		{
			switchVisibility();
		}

		bInitialized = true;

		// OnDestroy removes this handler, which starts or stops the screen polling done by
		// CheckStationScreen(GameScreen).
		PlayerContext.S.CurrentScreenChanged += CheckStationScreen;
	}

	private void Start()
	{
		// Setting DialogMode false hides both dialogue boxes and the persona panel and shows the
		// frames and description before first use.
		DialogMode = false;
		LeftPersonaDialog.SetText(string.Empty);
		LeftPersonaDialog.ManualMode = true;
		LeftPersonaDialog.NextPhaseButton.onClick = onNextPhaseButtonClick;
		LeftPersonaDialog.SkipDialogButton.onClick = onSkipDialogButtonClick;
		LeftPersonaDialog.LeftActionButton.SetText(Localization.Instance.Get("Contracts.ConcludeContract"));
		LeftPersonaDialog.RightActionButton.SetText(Localization.Instance.Get("Global.Refuse"));
		LeftPersonaDialog.LeftActionButton.onClick = onLeftDialogButtonClick;
		LeftPersonaDialog.RightActionButton.onClick = onRightDialogButtonClick;
		RightPersonaDialog.SetText(string.Empty);
		RightPersonaDialog.ManualMode = true;
		RightPersonaDialog.NextPhaseButton.onClick = onNextPhaseButtonClick;
		RightPersonaDialog.SkipDialogButton.onClick = onSkipDialogButtonClick;
		RightPersonaDialog.LeftActionButton.SetText(Localization.Instance.Get("Contracts.ConcludeContract"));
		RightPersonaDialog.RightActionButton.SetText(Localization.Instance.Get("Global.Refuse"));
		RightPersonaDialog.LeftActionButton.onClick = onLeftDialogButtonClick;
		RightPersonaDialog.RightActionButton.onClick = onRightDialogButtonClick;
		// Read in Start rather than Awake and used by the Mode setter to put the stock market
		// scroll arrows back after the warehouse layout.
		defaultScrollIndicatorsXPos = StockMarketList.GetScrollButton(true).cachedTransform.localPosition.x;
	}

	private void Update()
	{
		// Pushes the interpolated blend into the background material on each frame while the
		// animation runs and the window is visible.
		if (AllowBackgroundImageAnimation && bVisible && blendingInterpolator.IsAnimating)
		{
			BackgroundImage.material.SetFloat("_Blend", blendingInterpolator.GetValue());
		}
	}

	/// <summary>
	/// The creation order fixes the tab order in the table: station, shop, stock market, hangar,
	/// warehouse. The slot count in the Mode setter and the tab list in RequestedMode rely on that
	/// order.
	/// </summary>
	private void addCategories()
	{
		SpaceStationCategoryButton = addCategoryButton(Localization.Instance.Get("SpaceStation.Station"), "signB_Station",	"signY_Station", CategoryButtonPrefab);
		ShopCategoryButton = addCategoryButton(Localization.Instance.Get("MainMenu.Shop"), "signB_Bank", "signY_Bank", CategoryButtonPrefab);
		StockMarketCategoryButton = addCategoryButton(Localization.Instance.Get("SpaceStation.StockMarket"), "signB_Market", "signY_Market", CategoryButtonPrefab);
		HangarCategoryButton = addCategoryButton(Localization.Instance.Get("Fitting.Categories.Hangar"), "signB_Ship", "signY_Ship", CategoryButtonPrefab);
		WarehouseCategoryButton = addCategoryButton(Localization.Instance.Get("SpaceStation.Warehouse"), "signB_Warehouse", "signY_Warehouse", CategoryButtonPrefab);

		CategoriesTable.ForceReposition();
		CategoriesTable.DisableHeightReposition = true;
	}
	private UICheckedImageButton addCategoryButton(string text, string iconName, string checkedIconName, GameObject prefab)
	{
		UICheckedImageButton button = UITools.AddUIObject<UICheckedImageButton>(CategoriesTable.gameObject, prefab);
		Useful.SetLayerRecursively(button.gameObject, CategoriesTable.gameObject.layer);
		button.SetLayerSprite(1, iconName, iconName, "Category_disabled", checkedIconName, checkedIconName);
		button.SetText(text);
		button.onClick = onCategoryButtonClick;

		return button;
	}

	private void configureCategories()
	{
		// Shop appears when any shop lists this station as an owner, hangar when any hangar is
		// located here, stock market when there is a sales point, and warehouse only at the
		// station whose template ID is GameConst.PhoenixStationID.
		ShopCategoryButton.Visible = Data.EditorParsedData.S.Shops.Values.Any(a => (a.Owners != null) && a.Owners.Any(b => b.Type == Station.Type && b.TemplateID == Station.TemplateID));
		HangarCategoryButton.Visible = Data.EditorParsedData.S.Hangars.Values.Any(a => (a.Location != null) && (Station.TemplateID == a.Location.TemplateID) && (Station.Type == a.Location.Type));
		HangarCategoryButton.Disabled = HangarCategoryButton.Visible && !PlayerContext.S.IsAllowedToAccessHangar;
		if (HangarCategoryButton.Disabled)
		{
			HangarCategoryButton.onDisabledClick = b => UIGlobal.ShowUnavailableYetWindowMessageBox(PlayerContext.S.DenyHangarCondition);
		}
		StockMarketCategoryButton.Visible = (this.SalesPoint != null);
		// The stock market tab is set disabled from the access condition whether or not it is
		// visible.
		StockMarketCategoryButton.Disabled = !PlayerContext.S.AllowAccessToStockMarketsCondition;
		if (StockMarketCategoryButton.Disabled)
		{
			StockMarketCategoryButton.onDisabledClick = b => UIGlobal.ShowUnavailableYetWindowMessageBox(PlayerContext.S.AllowAccessToStockMarketsCondition);
		}
		WarehouseCategoryButton.Visible = (Station != null) && (Station.TemplateID == GameConst.PhoenixStationID);
		if (WarehouseCategoryButton.Visible)
		{
			WarehouseCategoryButton.Disabled = !PlayerContext.S.AllowAccessToStorageCondition;
			if (WarehouseCategoryButton.Disabled)
			{
				WarehouseCategoryButton.onDisabledClick = b => UIGlobal.ShowUnavailableYetWindowMessageBox(PlayerContext.S.AllowAccessToStorageCondition);
			}
		}

		// Hidden tabs are moved out to the table's parent so that Reposition lays out only the
		// visible ones without gaps.
		ShopCategoryButton.cachedTransform.parent = ShopCategoryButton.Visible ? CategoriesTable.cachedTransform : CategoriesTable.cachedTransform.parent;
		StockMarketCategoryButton.cachedTransform.parent = StockMarketCategoryButton.Visible ? CategoriesTable.cachedTransform : CategoriesTable.cachedTransform.parent;
		HangarCategoryButton.cachedTransform.parent = HangarCategoryButton.Visible ? CategoriesTable.cachedTransform : CategoriesTable.cachedTransform.parent;
		WarehouseCategoryButton.cachedTransform.parent = WarehouseCategoryButton.Visible ? CategoriesTable.cachedTransform : CategoriesTable.cachedTransform.parent;

		CategoriesTable.Reposition();
	}

	private void onCategoryButtonClick(UIComplexImageButton button)
	{
		if (button == SpaceStationCategoryButton)
		{
			RequestedMode = TradingWindow.StationModes.STATION;
		}
		else if (button == ShopCategoryButton)
		{
			RequestedMode = TradingWindow.StationModes.SHOP;
		}
		else if (button == HangarCategoryButton)
		{
			RequestedMode = TradingWindow.StationModes.HANGAR;
		}
		else if (button == StockMarketCategoryButton)
		{
			RequestedMode = TradingWindow.StationModes.STOCK_MARKET;
		}
		else if (button == WarehouseCategoryButton)
		{
			RequestedMode = TradingWindow.StationModes.WAREHOUSE;
		}
		else
		{
			return;
		}

		// Clicks on unknown buttons return earlier; otherwise the tracked tasks list is shown only
		// for the station tab.
		SetTrackedTasksListsVisibility(RequestedMode == StationModes.STATION);
	}

	private void updateNPCButtonsVisibility(bool visible)
	{
		UINPCButton[] buttons = { FirstNPCButton, SecondNPCButton, ThirdNPCButton };
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].ActionButton.skipAnimation();
			// A button is shown only when visibility is requested and an NPC exists for its index,
			// so fewer than three NPCs leave the later buttons hidden.
			buttons[i].Visible = visible && (stationNPCs != null) && (i < stationNPCs.Length);
		}

		repositionNPCButtons(buttons);
	}

	private void repositionNPCButtons(UIComplexImageButton[] buttons)
	{
		tempButtonsList.Clear();
		for (int i = 0; i < buttons.Length; i++)
		{
			UIComplexImageButton button = buttons[i];
			if (button.Visible)
			{
				tempButtonsList.Add(button);
			}
		}

		// Centres the visible buttons on the three-slot row: one sits in the middle slot, two sit
		// half a slot in, and three start at the first slot. For example, with the first at 0 and
		// spacing 200, two buttons land at 100 and 300.
		float x = xFirstNPCButtonPos;
		if (tempButtonsList.size == 1)
		{
			x += xNPCButtonsOffset;
		}
		else if(tempButtonsList.size == 2)
		{
			x += xNPCButtonsOffset * 0.5f;
		}

		for(int i = 0; i < tempButtonsList.size; i++)
		{
			UIComplexImageButton button = tempButtonsList.buffer[i];
			UITools.RepositionX(button.cachedTransform, x);
			UITools.ForceAllWidgetsUpdate(button.cachedTransform);

			x += xNPCButtonsOffset;
		}
	}

	private void updateStationData(bool showNPCButtons = true)
	{
		// Refreshes the description, the NPC buttons and their actions, the background and the
		// guide arrow for the current station.
		SpaceStationCategoryButton.Checked = true;
		SpaceStationCategoryButton.skipAnimation();

		DescriptionHeaderLabel.Initialize();
		DescriptionHeaderLabel.text = Station.ObjectName;
		DescriptionLabel.text = Station.Description;
		float descriptionLabelMinimumLineHeight = UITools.getLabelHeight(DescriptionLabel);
		Transform titleTransform = DescriptionHeaderLabel.cachedTransform;
		Vector3 descriptionLabelPos = DescriptionLabel.cachedTransform.localPosition;
		// Puts the header above the description's first line, keeping the gap measured in Awake.
		UITools.RepositionY(titleTransform, (descriptionLabelPos.y + descriptionLabelMinimumLineHeight) + yDescriptionLabelsOffset);
		float descriptionBottomHidedPart = descriptionLabelMinimumLineHeight + UITools.getLabelHeight(DescriptionHeaderLabel);
		// Rescales the overlay to the new combined label height using the ratio from Awake,
		// rounded to a whole scale.
		UITools.SetScaleY(DescriptionOverlay.cachedTransform, Mathf.Round(descriptionBottomHidedPart / descriptionOverlayHeightCoefficient));
	
		// An NPC is kept when it has no activation condition or its condition holds.
		stationNPCs = FreeSpaceLevel.S.StationNPCs.Where(npc => ((npc.ActivationCondition == null) || npc.ActivationCondition)).ToArray();

		UINPCButton[] buttons = { FirstNPCButton, SecondNPCButton, ThirdNPCButton };
		dialogueNPCTasks = new Events.TaskProgress[buttons.Length];
		npcQuestsToTake = new GameEventLaunchInfo[buttons.Length];
		npcDialogs = new Events.Dialogue[buttons.Length];
		isGiveCargoTask = new bool[buttons.Length];

		// Cleared here and set again below only for a cargo button, so it never refers to an
		// earlier call's buttons.
		CargoTaskButtonIndex = null;

		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].Visible = i < stationNPCs.Length;
			if (!buttons[i].Visible)
			{
				buttons[i].SetText(string.Empty);
				continue;
			}

			buttons[i].SetText(stationNPCs[i].Name);
			setNPCButtonIcon(buttons[i], stationNPCs[i].IconForDialog);
			npcDialogs[i] = null;

			bool bSetDialogueTask = false;
			Events.TaskProgress dialogueTask = null;
			Events.Dialogue npcDialogue = null;

			// A wants-to-talk entry whose quest is no longer active is dropped for good.
			var wantsToTalkInfo = wantsToTalkInfos.FirstOrDefault(a => a.NPCID == stationNPCs[i].ID);
			var bHasWantsToTalk = wantsToTalkInfo != null;
			if (bHasWantsToTalk && !EventsManager.S.Opt.ActiveEventIDs.Contains(wantsToTalkInfo.QuestID))
			{
				bHasWantsToTalk = false;
				wantsToTalkInfos.Remove(wantsToTalkInfo);
			}

			if (!bHasWantsToTalk)
			{
				// Looks first for tasks at this station where this NPC hands out cargo not yet
				// given, main quests first.
				dialogueTask = EventsManager.S.GetTasks<IGivesCargo>(a => (a.GiveCargoObjectTrait.LocationObject.Type == Station.Type) && (a.GiveCargoObjectTrait.LocationObject.TemplateID == Station.TemplateID) && (a.GiveCargoObjectTrait.Object.TemplateID == stationNPCs[i].ID)).Where(a => !(a.I as IGivesCargo).IsAlreadyGiven(a)).OrderByDescending(a => a.Event.I.IsMainQuest ? 1 : 0).FirstOrDefault();
				if (dialogueTask != null)
				{
					bSetDialogueTask = true;
					isGiveCargoTask[i] = true;
					npcDialogue = (dialogueTask.I as IGivesCargo).GiveCargoDialogueTrait.GiveCargoDialogue;
				}
				else
				{
					// Otherwise looks for dialogue tasks naming this NPC, skipping cargo-giving
					// tasks except TransportItems, main quests first. The first task whose
					// delivery condition holds is used.
					var tasksList = EventsManager.S.GetTasks<IHasTrait<Events.TaskStaticInfos.DialogTrait>>(a => ((a is IGivesCargo == false) || (a is Events.TaskStaticInfos.TransportItems)) && (a.Trait != null) && (a.Trait.NPCID == stationNPCs[i].ID)).OrderByDescending(a => a.Event.I.IsMainQuest ? 1 : 0);
					foreach (var task in tasksList)
					{
						dialogueTask = task;

						if (dialogueTask != null)
						{
							Events.TaskStaticInfos.GoToObjectTrait navigationTrait = (dialogueTask.I as IHasTrait<Events.TaskStaticInfos.GoToObjectTrait>).Trait;
							Events.TaskStaticInfos.DialogTrait dialogTrait = (dialogueTask.I as IHasTrait<Events.TaskStaticInfos.DialogTrait>).Trait;
							switch (navigationTrait.ItemsDeliveryType)
							{
								case Events.TaskStaticInfos.GoToObjectTrait.ItemDeliveryType.None:
								{
									bSetDialogueTask = true;
									npcDialogue = dialogTrait.Dialogue;
								}
								break;
								case Events.TaskStaticInfos.GoToObjectTrait.ItemDeliveryType.DeliverLooted:
								{
									Events.CountTaskProgress lootProgress = dialogueTask as Events.CountTaskProgress;
									// Looted cargo can be handed in only when the count has
									// reached exactly the needed count.
									bSetDialogueTask = (lootProgress != null) ? (lootProgress.Count == lootProgress.NeededCount) : false;
									npcDialogue = dialogTrait.DeliverCargoDialogue;
								}
								break;
								case Events.TaskStaticInfos.GoToObjectTrait.ItemDeliveryType.DeliverFromInventory:
								{
									Events.TaskStaticInfos.GatherItemsTrait deliverTrait = (dialogueTask.I as IHasTrait<Events.TaskStaticInfos.GatherItemsTrait>).Trait;
									// Inventory delivery needs at least the required amount
									// anywhere on board.
									bSetDialogueTask = (ItemUtility.CountItems(deliverTrait.ItemTemplateID, ItemUtility.CountItemsLocation.AllOnBoard) >= deliverTrait.Amount);
									npcDialogue = dialogTrait.DeliverCargoDialogue;
								}
								break;
								default:
								{
									break;
								}
							}
						}
						if (bSetDialogueTask)
						{
							break;
						}
					}
				}
				// The loop can leave dialogueTask set to a task whose condition failed; only a
				// task that passed is stored, so the button falls through to quests or small talk.
				if (bSetDialogueTask)
				{
					dialogueNPCTasks[i] = dialogueTask;
					npcDialogs[i] = npcDialogue;
				}

				// Offers the first main quest, or else another quest, owned by this NPC: any
				// previous event must be completed, it must not be active or already completed, it
				// must be allowed to repeat and its activation condition must hold.
				npcQuestsToTake[i] = Data.EditorParsedData.S.GameEventLaunchInfos.Values.Where(evnt => ((evnt.Owners != null) && evnt.Owners.Any(b => (b.Type == ObjectTypes.NPC) && (b.TemplateID == stationNPCs[i].ID)) && (!evnt.PreviousEventID.HasValue || EventsManager.S.Opt.CompletedEventIDs.Contains(evnt.PreviousEventID.Value)) && !EventsManager.S.ActiveEvents.Any(a => a.TemplateID == evnt.ID) && !EventsManager.S.Opt.CompletedEventIDs.Contains(evnt.ID) && EventsManager.S.RepeatedEventCanBeLaunched(evnt.ID) && evnt.ActivationCondition)).OrderByDescending(evnt => evnt.IsMainQuest ? 1 : 0).FirstOrDefault();
			}

			if (buttons[i].Visible)
			{
				// Button priority: a pending wants-to-talk, then a task dialogue, then a quest to
				// take, then plain talk. The action phase differs for each branch.
				if (bHasWantsToTalk)
				{
					buttons[i].State = UINPCButton.NPCButtonStates.NEW_QUEST;
					buttons[i].ActionButton.SetText(Localization.Instance.Get("Trade.Speak"));
					buttons[i].ActionButton.Phase = 1;
				}
				else if (dialogueNPCTasks[i] != null)
				{
					if (isGiveCargoTask[i])
					{
						buttons[i].State = UINPCButton.NPCButtonStates.SPEAK;
						buttons[i].ActionButton.SetText(Localization.Instance.Get("Trade.TakeCargo"));
						buttons[i].ActionButton.Phase = 0;
						if (!CargoTaskButtonIndex.HasValue)
						{
							CargoTaskButtonIndex = i;
						}
					}
					else if (dialogueNPCTasks[i].I is Events.TaskStaticInfos.TalkToNPC)
					{
						buttons[i].State = UINPCButton.NPCButtonStates.COMPLETED_QUEST;
						buttons[i].ActionButton.SetText(Localization.Instance.Get("Trade.CompleteQuest"));
						buttons[i].ActionButton.Phase = 1;
					}
					else
					{
						buttons[i].State = UINPCButton.NPCButtonStates.COMPLETED_QUEST;
						buttons[i].ActionButton.SetText(Localization.Instance.Get("Trade.GiveCargo"));
						buttons[i].ActionButton.Phase = 0;
						if (!CargoTaskButtonIndex.HasValue)
						{
							CargoTaskButtonIndex = i;
						}
					}
				}
				else if (npcQuestsToTake[i] != null)
				{
					buttons[i].State = UINPCButton.NPCButtonStates.NEW_QUEST;
					buttons[i].ActionButton.SetText(Localization.Instance.Get("Trade.TakeQuest"));
					buttons[i].ActionButton.Phase = 1;
				}
				else
				{
					buttons[i].State = UINPCButton.NPCButtonStates.SPEAK;
					buttons[i].ActionButton.SetText(Localization.Instance.Get("Trade.Speak"));
					buttons[i].ActionButton.Phase = 2;
				}
			}
		}

		// The background is loaded from the quality-dependent stations folder for every refresh.
		UITexturesManager.LoadTexture(BackgroundImage, "Textures/" + UIQuality.GetPath(true) + "/Stations/", Station.Background, null, true);

		// Hiding comes after the NPC data is built, so the per-NPC arrays stay filled even when no
		// buttons are shown.
		if (!showNPCButtons)
		{
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].Visible = false;
			}
		}

		repositionNPCButtons(buttons);

		HasTalkToArrow = false;
		// When quest states are shown and no non-idle arrow is up, a guide arrow goes to each
		// button whose NPC has a wants-to-talk entry or a task from a main chronicle. Hidden slots
		// beyond the NPC count have no task and are skipped.
		if (PlayerContext.S.ShowQuestStatesCondition)
		{
			if (!ArrowController.Visible || ArrowController.IsIdleArrow)
			{
				for (int i = 0; i < buttons.Length; i++)
				{
					if ((i >= stationNPCs.Length) || !wantsToTalkInfos.Any(a => a.NPCID == stationNPCs[i].ID))
					{
						if (dialogueNPCTasks[i] == null)
						{
							continue;
						}
						if (!dialogueNPCTasks[i].Event.I.ChronicleID.HasValue)
						{
							continue;
						}
						if (!Data.EditorParsedData.S.Chronicles[dialogueNPCTasks[i].Event.I.ChronicleID.Value].IsMain)
						{
							continue;
						}
					}

					HasTalkToArrow = true;
					ArrowController.ShowArrow(buttons[i].ActionButton.gameObject, TutorialArrowDirections.Bottom);
					Useful.WaitClickOnButton(null, isClicked => ArrowController.HideArrow());
				}
			}
		}
	}

	private void updateStockMarketList()
	{
		// Lock and Unlock enclose the rebuild; outside stock market mode the list stays empty
		// after the clear.
		StockMarketList.Lock();

		StockMarketList.ClearAll();
		StockMarketList.ResetScrolling();

		if (Mode == StationModes.STOCK_MARKET)
		{
			var itemDataList = new List<UIStockMarketListItemData>();
			foreach (var commodity in this.SalesPoint.Supply)
			{
				var newItemData = new UIStockMarketListItemData();
				newItemData.itemID = commodity.Item.TemplateID;
				newItemData.inventoryAmount = ItemUtility.CountItems(newItemData.itemID, ItemUtility.CountItemsLocation.Inventory);
				newItemData.ID = commodity;
				newItemData.isActive = true;
				newItemData.isDemand = false;
				newItemData.price = commodity.Price;
				newItemData.stationAmount = commodity.Amount;
				itemDataList.Add(newItemData);
			}
			foreach (var commodity in this.SalesPoint.Demand)
			{
				var newItemData = new UIStockMarketListItemData();
				newItemData.itemID = commodity.Item.TemplateID;
				newItemData.inventoryAmount = ItemUtility.CountItems(newItemData.itemID, ItemUtility.CountItemsLocation.Inventory);
				newItemData.ID = commodity;
				newItemData.isActive = true;
				newItemData.isDemand = true;
				newItemData.price = commodity.Price;
				newItemData.stationAmount = commodity.Amount;
				itemDataList.Add(newItemData);
			}
			// Common commodities are shown sorted by name, then equipment in supply-then-demand
			// order; rows of any other commodity type are not added.
			foreach (var itemData in itemDataList.Where(a => a.ID is SalesPoint.CommonCommodityParams).OrderBy(a => (a.ID as SalesPoint.CommonCommodityParams).Commodity.Name))
			{
				StockMarketList.Add(itemData);
			}
			foreach (var itemData in itemDataList.Where(a => a.ID is SalesPoint.EquipCommodityParams))
			{
				StockMarketList.Add(itemData);
			}
		}

		StockMarketList.Unlock();
	}
	public void updateWarehouseList()
	{
		WarehouseList.Lock();

		WarehouseList.ClearAll();
		WarehouseList.ResetScrolling();

		if (Mode == StationModes.WAREHOUSE)
		{
			var type = Filters.SelectedFilterType;
			// Items from inventory and storage in the selected filter's group are grouped by
			// template, so one template gives one row with carried and stored counts.
			var warehouseItems = (from i in PlayerContext.S.Inventory.Items.Concat(PlayerContext.S.StationStorage.Items) where (FittingTypes.GetItemGroup(type).Group == i.Group) group i by i.TemplateID into itemsGroup select new { TemplateID = itemsGroup.Key, InvAmount = ItemUtility.CountItems(itemsGroup.Key, ItemUtility.CountItemsLocation.Inventory), StorageAmount = ItemUtility.CountItems(itemsGroup.Key, ItemUtility.CountItemsLocation.Storage) });
			foreach (var item in warehouseItems)
			{
				UIWarehouseListItemData data = new UIWarehouseListItemData();
				data.ID = item.TemplateID;
				data.item = ItemUtility.ItemReferences[item.TemplateID];
				data.inventoryAmount = item.InvAmount;
				data.warehouseAmount = item.StorageAmount;
				WarehouseList.Add(data);
			}
		}

		WarehouseList.Unlock();
	}

	private void configureFilters()
	{
		var allItems = PlayerContext.S.Inventory.Items.Concat(PlayerContext.S.StationStorage.Items).ToArray();
		// Only groups that currently contain a non-quest item get a filter, ordered by each
		// group's Order value.
		var itemTypes = ((FittingTypes.Inventory[])Enum.GetValues(typeof(FittingTypes.Inventory))).Select(a => new { fType = a, group = FittingTypes.GetItemGroup(a) })
																																.Where(a => allItems.Any(b => (b.Group == a.group.Group) && (b.Type != ItemType.QuestItem)))
																																.OrderBy(a => a.group.Order);
		var filterType = itemTypes.Select(a => a.fType).Cast<object>().ToArray();
		var filterName = itemTypes.Select(a => a.group.Name).ToArray();
		var filterIconName = itemTypes.Select(a => a.group.Icon).ToArray();
		Filters.Fill(FiltersList, filterType, filterName, filterIconName, onFilterSelect);
	}
	
	public void updateWeights()
	{
		WeightLabel.Initialize();
		WeightValueLabel.Initialize();

		WeightProgressBar.MinValue = 0;
		// The bar shows bag slots in use out of the maximum, and the label reads "used/max", for
		// example "12/40".
		WeightProgressBar.MaxValue = PlayerContext.S.Inventory.MaxBagsCount;
		WeightProgressBar.Value = PlayerContext.S.Inventory.CurrentBagsCount;

		WeightValueLabel.text = WeightProgressBar.Value + "/" + WeightProgressBar.MaxValue;

		UITools.RepositionWeightGroup(WeightLabel, WeightValueLabel, WeightIcon, WeightProgressBar.cachedTransform, WeightProgressBar.Background, weightIconXOffset, weightValueLabelXOffset);
	}

	private void setNPCButtonIcon(UINPCButton button, string textureName)
	{
		UITexturesManager.LoadTexture(button.Image, "Textures/" + UIQuality.GetPath(true) + "/Dialog/", textureName, null, true);
		UITexturesManager.SetPlatformScale(button.Image);
	}

	private void OnDestroy()
	{
		UITexturesManager.UnloadTexture(FirstNPCButton.Image);
		UITexturesManager.UnloadTexture(SecondNPCButton.Image);
		UITexturesManager.UnloadTexture(ThirdNPCButton.Image);
		UITexturesManager.UnloadTexture(BackgroundImage);
		UITexturesManager.UnloadTexture(PersonaImage);

		// Clears the shared instance so that AddToScene makes a new one next time.
		Instance = null;
		PlayerContext.S.CurrentScreenChanged -= CheckStationScreen;
	}

	private void switchVisibility()
	{
		// Moves every child of the window and of both cameras by Out along x, adding it when shown
		// and subtracting it when hidden, so two calls bring everything back to where it was.
		bVisible = !bVisible;
		const float Out = 340000;

		Transform transform = base.transform;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			UITools.RepositionX(child, child.localPosition.x + (bVisible ? Out : -Out));
		}
		Transform overlayTransform = OverlayCamera.transform;
		for (int i = 0; i < overlayTransform.childCount; i++)
		{
			Transform child = overlayTransform.GetChild(i);
			UITools.RepositionX(child, child.localPosition.x + (bVisible ? Out : -Out));
		}
		Transform dialogTransform = DialogCamera.transform;
		for (int i = 0; i < dialogTransform.childCount; i++)
		{
			Transform child = dialogTransform.GetChild(i);
			UITools.RepositionX(child, child.localPosition.x + (bVisible ? Out : -Out));
		}

		if (bInitialized)
		{
			UITools.ForceAllWidgetsUpdate(transform);
			UITools.ForceAllWidgetsUpdate(overlayTransform);
			UITools.ForceAllWidgetsUpdate(dialogTransform);
		}

		// Panels and scroll indicators stop updating while hidden and the overlay and dialog
		// cameras are switched off.
		StationPanel.DisableUpdates = !bVisible;
		OverlayPanel.DisableUpdates = !bVisible;
		DialogPanel.DisableUpdates = !bVisible;
		StockMarketList.Panel.DisableUpdates = !bVisible;
		WarehouseList.Panel.DisableUpdates = !bVisible;
		FiltersList.Panel.DisableUpdates = !bVisible;
		StockMarketList.ScrollIndicators.GetComponent<UIPanel>().DisableUpdates = !bVisible;
		WarehouseList.ScrollIndicators.GetComponent<UIPanel>().DisableUpdates = !bVisible;
		FiltersList.ScrollIndicators.GetComponent<UIPanel>().DisableUpdates = !bVisible;

		UITools.SetCameraState(OverlayCamera, bVisible);
		UITools.SetCameraState(DialogCamera, bVisible);

		// Without Preload each toggle after initialisation reloads station data; under Preload the
		// categories are created on the first toggle after Awake.
		if (!Preload)
		{
			if (bInitialized)
			{
				updateStationData(true);
			}
		}

		if (bInitialized)
		{
			if (Preload)
			{
				if (CategoriesTable.cachedTransform.childCount == 0)
				{
					addCategories();
				}
			}

			if (bVisible)
			{
				// While visible, every half second the station data is refreshed if this window is
				// on top with the station tab checked, no dialogue is shown and no transition is
				// running. Hiding disposes the task.
				checkNewQuestOperation = new Async().Repeat(() => new Async().Wait(0.5f).Do(() =>
					{
						if (WindowManager.IsOnTop<TradingWindow>() && SpaceStationCategoryButton.Checked && !bDialogShow && !UITransitionManager.IsAnimationInProgress)
						{
							updateStationData(true);
						}
					}), int.MaxValue).Run();
			}
			else
			{
				checkNewQuestOperation.Dispose();
				checkNewQuestOperation = null;
			}
		}
	}
	public void SetTrackedTasksListsVisibility(bool bVisible)
	{
		FreeSpaceModeController.Instance.TrackedTasksList.SkipAnimations();
		FreeSpaceModeController.Instance.TrackedTasksList.Visible = bVisible;
	}

	private void onFilterSelect(UICheckedImageButton button)
	{
		if (button.Checked)
		{
			updateWarehouseList();
		}
	}

	private void onUndockButtonClick(UIComplexImageButton button)
	{
		UITransitionManager.Instance.FreespaceTransition = true;
		UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
		UITransitionManager.Instance.AnimationEndAction = Undock;
		UITransitionManager.Instance.StartTransition<TradingWindow>(false);
	}

	private void onGlobalCollisionClick()
	{
		// In choice mode the player has to use the accept or refuse buttons; clicks elsewhere are
		// ignored.
		if (!PersonaDialog.ChoiceMode)
		{
			updateDialog();
		}
	}

	private void onNPCButtonClick(UIComplexImageButton button)
	{
		// Each NPC button and its action button map to the same index; a click from any other
		// button falls back to index 0.
		int npcIndex = 0;
		if (button == FirstNPCButton || button == FirstNPCButton.ActionButton)
		{
			npcIndex = 0;
		}
		else if (button == SecondNPCButton || button == SecondNPCButton.ActionButton)
		{
			npcIndex = 1;
		}
		else if (button == ThirdNPCButton || button == ThirdNPCButton.ActionButton)
		{
			npcIndex = 2;
		}

		// Index guard against a click on a button whose NPC no longer exists.
		if (npcIndex >= stationNPCs.Length)
		{
			Log.Error(Log.Subsystems.Interface, "TradingWindow.onNPCButtonClick button index is out of range! Index: " + npcIndex + ", array length: " + stationNPCs.Length);
			return;
		}

		currentNPCIndex = npcIndex;

		NPCStaticInfo npc = stationNPCs[npcIndex];
		Log.Info(Log.Subsystems.Interface, "Station clicked on NPC: " + npc);

		if(npc.SocialReport)
		{
			SocialStats.S.ReportMeetNPC(npc.ID, npc.Name);
		}

		// A pending wants-to-talk entry takes priority, is removed before its dialogue starts, and
		// has its callback called with 0 when the dialogue ends.
		var wantsToTalkInfo = wantsToTalkInfos.FirstOrDefault(a => a.NPCID == npc.ID);
		if ((wantsToTalkInfo != null) && !EventsManager.S.Opt.ActiveEventIDs.Contains(wantsToTalkInfo.QuestID))
		{
			wantsToTalkInfo = null;
		}
		if (wantsToTalkInfo != null)
		{
			wantsToTalkInfos.Remove(wantsToTalkInfo);
			StartCustomDialog(wantsToTalkInfo.Dialogue, false, () => wantsToTalkInfo.DialogFinishedCallback(0));
		}
		else
		{
			Events.TaskProgress dialogTask = dialogueNPCTasks[npcIndex];
			GameEventLaunchInfo launchInfo = npcQuestsToTake[npcIndex];
			// A task with a dialogue starts it and is processed when the dialogue ends; a task
			// without one is processed at once.
			if (dialogTask != null)
			{
				currentDialogueTask = dialogTask;
				currentDialogue = npcDialogs[npcIndex];

				if (currentDialogue != null)
				{
					Log.Debug(Log.Subsystems.Interface, "Starting dialogue for task for event: " + dialogTask.Event.TemplateID);
					startDialog();
				}
				else
				{
					ProcessCurrentDialogueTask();
				}
			}
			else if (launchInfo != null)
			{
				GameEventStaticInfo evnt = Data.EditorParsedData.S.GameEvents[launchInfo.ID];
				// A quest with a dialogue gets a copy of its phrases plus a final choice phrase
				// showing the quest hint, first task progress and reward, and it launches only if
				// accepted. A quest without a dialogue launches at once.
				if ((evnt.Dialogue != null) && (evnt.Dialogue.Phrases.Count > 0))
				{
					if (evnt.Tasks.Length == 0)
					{
						Log.Error(Log.Subsystems.Interface, "TradingWindow.onNPCButtonClick, trying to take quest " + evnt + " without tasks!");
						return;
					}

					int money = RewardUtility.GetMoney(evnt.Reward);
					int experience = RewardUtility.GetExperience(evnt.Reward);
					string progressString = evnt.Tasks[0].CreateProgress().ProgressString;

					launchEventOnDialogEnd = launchInfo.ID;
					currentDialogue = new Events.Dialogue { Phrases = new List<Events.DialoguePhrase>(evnt.Dialogue.Phrases) };
					currentDialogue.Phrases.Add(new Events.DialoguePhrase { NPCID = currentDialogue.Phrases.First().NPCID, Side = currentDialogue.Phrases.First().Side, Header = evnt.Name, Text = string.Format(Localization.Instance.Get("Station.TakeQuest"), evnt.QuestHint, progressString), Money = money, Experience = experience });
					Log.Debug(Log.Subsystems.Interface, "Starting dialogue for taking contract: " + evnt.ID);
					startDialog();
				}
				else
				{
					EventsManager.S.LaunchEvent(launchInfo.ID);
					updateStationData(true);
				}
			}
			else if((npc.DefaultReplics != null) && (npc.DefaultReplics.Phrases.Count > 0))
			{
				// With nothing else to do, one default phrase is picked at random.
				currentDialogue = new Events.Dialogue { Phrases = new List<Events.DialoguePhrase>{ Useful.Random(npc.DefaultReplics.Phrases) } };
				Log.Debug(Log.Subsystems.Interface, "Starting default dialogue for NPC: " + npc);
				startDialog();
			}
		}
	}

	public void StartCustomDialog(Events.Dialogue dialogue, bool isTutorial, System.Action endCallback = null)
	{
		// Cancels a pending persona unload from the previous dialogue so the new dialogue's image
		// is not unloaded.
		if (bDialogShow && (unloadDialogImageAsync != null))
		{
			unloadDialogImageAsync.Dispose();
			unloadDialogImageAsync = null;
		}

		if (isTutorial)
		{
			UIComplexImageButton.RegisterTutorialButton(LeftPersonaDialog.NextPhaseButton);
			UIComplexImageButton.RegisterTutorialButton(RightPersonaDialog.NextPhaseButton);
			UIComplexImageButton.RegisterTutorialButton(LeftPersonaDialog.SkipDialogButton);
			UIComplexImageButton.RegisterTutorialButton(RightPersonaDialog.SkipDialogButton);
			UIComplexImageButton.RegisterTutorialButton(LeftPersonaDialog.LeftActionButton);
			UIComplexImageButton.RegisterTutorialButton(LeftPersonaDialog.RightActionButton);
			UIComplexImageButton.RegisterTutorialButton(RightPersonaDialog.LeftActionButton);
			UIComplexImageButton.RegisterTutorialButton(RightPersonaDialog.RightActionButton);
		}

		// Each call overwrites the tutorial flag, dialogue and end callback, so only the latest
		// custom dialogue's callback runs.
		finishTutorialTaskOnDialogEnd = isTutorial;
		currentDialogue = dialogue;
		dialogEndCallback = endCallback;
		Log.Info(Log.Subsystems.Interface, "Starting custom dialogue");
		startDialog();
	}
	private void startDialog()
	{
		Log.Info(Log.Subsystems.Interface, "Started dialog on station");

		ArrowController.HideArrow();

		// Entering dialogue mode resets phraseIndex, so the updateDialog call below shows phrase
		// 0.
		DialogMode = true;
		bDialogShow = true;
		UIGlobal.BlockInput = true;
		// Input is blocked for seven frames after the dialogue opens.
		new Async().WaitFrames(7).Do(() => UIGlobal.BlockInput = false).Run();
		updateDialog();
	}

	private void updateDialog()
	{
		if (!DialogMode)
		{
			return;
		}

		// Only logs; the Phrases access below still needs a dialogue.
		if (currentDialogue == null)
		{
			Log.Error(Log.Subsystems.Interface, "TradingWindow updateDialog() currentDialogue == null!");
		}

		// Past the last phrase the dialogue ends in this order: the task is processed, dialogue
		// mode is left, the tutorial step is reported, a pending event is launched and saved, and
		// the end callback runs. The persona image is unloaded one frame later, and the station
		// data is refreshed.
		++phraseIndex;
		Log.Info(Log.Subsystems.Interface, "Updating dialog on station: " + phraseIndex);
		if (phraseIndex >= currentDialogue.Phrases.Count)
		{
			if (currentDialogueTask != null)
			{
				ProcessCurrentDialogueTask();
			}
			Log.Info(Log.Subsystems.Interface, "currentDialogue on station = null");
			currentDialogue = null;
			DialogMode = false;

			if (finishTutorialTaskOnDialogEnd)
			{
				EventsManager.S.TutorialInterfaceActionDone();
				finishTutorialTaskOnDialogEnd = false;
			}

			if (launchEventOnDialogEnd.HasValue)
			{
				EventsManager.S.LaunchEvent(launchEventOnDialogEnd.Value);
				launchEventOnDialogEnd = null;
				PlayerContext.S.SaveToDisk(false);
			}

			if (dialogEndCallback != null)
			{
				dialogEndCallback();
				dialogEndCallback = null;
			}

			if (unloadDialogImageAsync != null)
			{
				unloadDialogImageAsync.Dispose();
				unloadDialogImageAsync = null;
			}

			// bDialogShow is cleared only in this delayed step, keeping the periodic refresh off
			// until the image is gone.
			unloadDialogImageAsync = new Async().WaitFrames(1).Do(() =>
				{
					UITexturesManager.UnloadTexture(PersonaImage);
					bDialogShow = false;
					unloadDialogImageAsync = null;
				}).Run();
			updateStationData(true);
			return;
		}

		Events.DialoguePhrase phrase = currentDialogue.Phrases[phraseIndex];

		setDialogPersonaImage(phrase.Character);
		setDialogSide(phrase.Side, phrase.Character.PersonaImageStationOffset);

		// The last phrase, or a dialogue with one phrase, is marked as a single replica.
		PersonaDialog.IsSingleReplica = (currentDialogue.Phrases.Count == 1) || (phraseIndex == currentDialogue.Phrases.Count - 1);

		// The choice layout appears only on the last phrase and only while an event waits to
		// launch.
		PersonaDialog.ChoiceMode = (this.launchEventOnDialogEnd != null) && (phraseIndex == currentDialogue.Phrases.Count - 1);
		if (!PersonaDialog.ChoiceMode)
		{
			PersonaDialog.SetText(phrase.Text);
		}
		else
		{
			PersonaDialog.SetChoiceModeData(phrase.Header, phrase.Text, phrase.Money, phrase.Experience);
		}
	}
	private void ProcessCurrentDialogueTask()
	{
		// Uses currentNPCIndex, so it must run for the NPC whose button started the dialogue:
		// cargo tasks hand over items, other tasks complete.
		if (isGiveCargoTask[currentNPCIndex])
		{
			(currentDialogueTask.I as IGivesCargo).GiveItems(currentDialogueTask);
		}
		else
		{
			currentDialogueTask.Complete();
		}
		currentDialogueTask = null;
	}

	private void onNextPhaseButtonClick(UIComplexImageButton button)
	{
		updateDialog();
	}

	private void onSkipDialogButtonClick(UIComplexImageButton button)
	{
		if (!DialogMode || (currentDialogue == null))
		{
			if (currentDialogue == null)
			{
				Log.Error(Log.Subsystems.Interface, "TradingWindow updateDialog() currentDialogue == null!");
			}
			return;
		}

		// Jumps so the next increment lands on the choice phrase when an event is pending, or past
		// the end otherwise. With 5 phrases and a pending event, phraseIndex becomes 3 and the
		// choice at 4 is shown; without one it becomes 4 and the dialogue ends.
		phraseIndex = launchEventOnDialogEnd.HasValue ? (currentDialogue.Phrases.Count - 2) : (currentDialogue.Phrases.Count - 1);
		updateDialog();
	}

	private void onLeftDialogButtonClick(UIComplexImageButton button)
	{
		updateDialog();
	}

	private void onRightDialogButtonClick(UIComplexImageButton button)
	{
		// Refusing clears the pending event, so the dialogue ends without launching it.
		this.launchEventOnDialogEnd = null;
		updateDialog();
	}

	private void setDialogPersonaImage(NPCStaticInfo npc)
	{
		if (unloadDialogImageAsync != null)
		{
			unloadDialogImageAsync.Dispose();
			unloadDialogImageAsync = null;
		}

		// Falls back to the "Quest_unknown" texture; when no texture is returned, the image keeps
		// its previous size.
		Texture texture = UITexturesManager.LoadTexture(PersonaImage, "Textures/" + UIQuality.GetPath(true) + "/QuestNPC/", npc.FullLengthImage, "Quest_unknown", true);

		if (texture != null)
		{
			NGUITools.MakePixelPerfect(PersonaImage.cachedTransform);
			// Keeps the aspect ratio at the set height. For example, a 512×1024 texture at height
			// 1024 becomes 512 wide.
			UITools.SetScaleXY(PersonaImage.cachedTransform, texture.width * (PersonaImageHeight / texture.height), PersonaImageHeight);
		}
	}
	private void setDialogSide(DialogueSide side, float xOffset)
	{
		// The image is mirrored to the phrase's side. For example, with a default x of 300 and an
		// offset of 50, it sits at -250 on the left and at 250 on the right, turned 180 degrees
		// about y.
		float xPos = (defaultPersonaImageXPos - xOffset) * ((side == DialogueSide.Left) ? -1 : 1);
		UITools.RepositionX(PersonaImage.cachedTransform, xPos);
		UITools.SetRotationY(PersonaImage.cachedTransform, (side == DialogueSide.Left) ? 0 : 180);
		PersonaImage.UpdateOnce = true;

		UIQuestDialogue dialog1 = (side == DialogueSide.Left) ? LeftPersonaDialog : RightPersonaDialog;
		UIQuestDialogue dialog2 = (side == DialogueSide.Left) ? RightPersonaDialog : LeftPersonaDialog;
		dialog1.Visible = true;
		dialog2.Visible = false;
		dialogSide = side;
	}

	public UIComplexImageButton GetNPCActionButton(int npcId)
	{
		// Throws when no NPC on the buttons has this ID.
		UINPCButton[] buttons = { FirstNPCButton, SecondNPCButton, ThirdNPCButton };
		for (int i = 0; i < buttons.Length; i++)
		{
			if ((stationNPCs[i] != null) && (stationNPCs[i].ID == npcId))
			{
				return buttons[i].ActionButton;
			}
		}
		throw new System.Exception("WTF");
	}

	/// <summary>
	/// Blocks input, rebuilds the ship, passes the screen through Transition to FreeSpace around
	/// the fly-out, then tells each pending wants-to-talk entry that the player left and clears
	/// them.
	/// </summary>
	public void Undock()
	{
		ArrowGuide.S.HideIdleArrow();
		ArrowController.HideArrow();
		UIGlobal.BlockInput = true;
		PlayerContext.S.RecreateVisualShip(PlayerContext.S.FreeSpacePlayer, false);
		PlayerContext.S.CurrentScreen = GameScreen.Transition;
		if (CinematicsController.Instance == null)
		{
			CinematicsController.Activate(false);
		}
		PlayerContext.S.FreeSpacePlayer.FlyFromStation();
		PlayerContext.S.CurrentScreen = GameScreen.FreeSpace;

		foreach (var wantsToTalkInfo in wantsToTalkInfos)
		{
			if (wantsToTalkInfo.LeftStationCallback != null)
			{
				wantsToTalkInfo.LeftStationCallback();
			}
		}
		wantsToTalkInfos.Clear();
	}

	private Async getCheckStationScreenAsync()
	{
		// Waits until some other window is on top, then until no windows, transitions or disabled
		// transitions remain and the screen is Station again. It then either applies the requested
		// mode directly without animation or starts the opening transition.
		return new Async().Wait(new System.Func<bool>(() => ((WindowManager.TopWindowType != null) && (WindowManager.TopWindowType != typeof(TradingWindow))))).Wait(() => !WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress && !DisableTransition && (PlayerContext.S.CurrentScreen == GameScreen.Station)).Do(() =>
		{
			if (CancelRestorationAnimation)
			{
				CancelRestorationAnimation = false;
				this.RequestedMode = this.RequestedMode;
				this.SetTrackedTasksListsVisibility(this.RequestedMode == StationModes.STATION);
			}
			else
			{
				UITransitionManager.Instance.StartTransition<TradingWindow>(true, this.RequestedMode);
			}
		});
	}
	public void CheckStationScreen()
	{
		// While the station screen is being watched, runs the return check at once instead of
		// first waiting for another window to be on top.
		if (checkStationScreenOperation != null)
		{
			new Async().Wait(() => !WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress && !DisableTransition && (PlayerContext.S.CurrentScreen == GameScreen.Station)).Do(() =>
				{
					if (CancelRestorationAnimation)
					{
						CancelRestorationAnimation = false;
						this.RequestedMode = this.RequestedMode;
						this.SetTrackedTasksListsVisibility(this.RequestedMode == StationModes.STATION);
					}
					else
					{
						UITransitionManager.Instance.StartTransition<TradingWindow>(true, this.RequestedMode);
					}
				}).RunImmediate();
		}
	}
	public void CheckStationScreen(GameScreen screen)
	{
		if (screen == GameScreen.Station)
		{
			// Entering the station screen starts repeating the return check; any other screen
			// disposes it.
			checkStationScreenOperation = new Async().Repeat(() => getCheckStationScreenAsync(), () => true).Run();
		}
		else if (checkStationScreenOperation != null)
		{
			checkStationScreenOperation.Dispose();
			checkStationScreenOperation = null;
		}
	}

	public UIComplexImageButton GetWarehouseItemButton(int itemId)
	{
		// Selects the filter matching the item's group before looking up its row; First throws
		// when no filter or row matches.
		Filters.SelectFilter(Filters.AllFilterTypes.Cast<FittingTypes.Inventory>().First(a => Useful.CastEnum<FittingTypes.Inventory>(ItemUtility.ItemReferences[itemId].Group) == a));
		var itemData = WarehouseList.ItemsList.AsEnumerable().First(a => (int)a.ID == itemId) as UIVirtualListItemData;
		WarehouseList.ScrollToItem(itemData);
		return (itemData.cachedButton as UIWarehouseButton).StoreButton;
	}

	public void RegisterWantsToTalk(int questId, Events.Dialogue dialogue, System.Action<int> dialogFinishedCallback, System.Action leftStationCallback)
	{
		WantsToTalkInfo wantsToTalkInfo = new WantsToTalkInfo
		{
			QuestID = questId,
			Dialogue = dialogue,
			DialogFinishedCallback = dialogFinishedCallback,
			LeftStationCallback = leftStationCallback
		};
		// The NPC is taken from the first phrase whose NPCID is not 3466; First throws if every
		// phrase has that ID.
		wantsToTalkInfo.NPCID = dialogue.Phrases.First(p => p.NPCID != 3466).NPCID;
		wantsToTalkInfos.Add(wantsToTalkInfo);
	}

	/// <summary>
	/// One pending quest dialogue for an NPC, with callbacks for when it finishes and for when the
	/// player undocks first.
	/// </summary>
	private class WantsToTalkInfo
	{
		public int QuestID = 0;
		public int NPCID = 0;
		public Events.Dialogue Dialogue = null;
		public System.Action<int> DialogFinishedCallback = null;
		public System.Action LeftStationCallback = null;
	}

	/// <summary>
	/// SHOP and HANGAR are handed to the fitting screen by RequestedMode, so the Mode setter
	/// receives only the other three values from that path.
	/// </summary>
	public enum StationModes
	{
		STATION = 0,
		SHOP = 1,
		HANGAR = 2,
		STOCK_MARKET = 3,
		WAREHOUSE = 4
	}
	#endregion
}
