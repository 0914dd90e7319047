/*
 * Lists the player's usable battle orb stacks in a utility window so that one can be chosen. In
 * Preload mode the window is created once and kept. The first AddToScene instantiates it without
 * pushing it, and Start hides it. Later AddToScene and RemoveFromScene push or pop that same
 * instance, while switchVisibility shows or hides it, and the list is rebuilt on each opening.
 * Without Preload, AddToScene pushes a new window and ignores calls while one exists.
 */
using System.Linq;
using UnityEngine;

public partial class ModulesController : MonoBehaviour
{
	#region INSPECTOR
	
	public UIComplexImageButton CloseButton;
	public UILabel TitleLabel;
	public UIVirtualList ModulesList;
	public UIInteractiveCollision GlobalCollision;

	[HideInInspector]
	public UICamera OverlayCamera;
	#endregion

	public static ModulesController Instance	 { get; private set; }

	public static UITexture WindowShade
	{
		// Always null, because this window has no shade.
		get { return null; }
	}

	private UIPanel Panel;
	private UIPanel ScrollIndicatorsPanel;
	private bool bVisible = true;
	private bool bInitialized;

	public static bool Preload { get; set; }

	public static void AddToScene()
	{
		if (Preload)
		{
			if (Instance == null)
			{
				GameObject go = Resources.Load("Prefabs/UI/Battle/ModulesUI", typeof(GameObject)) as GameObject;
				Instance = UITools.AddUIObject<ModulesController>(WindowManager.MainUICamera.gameObject, go);
			}
			else
			{
				// The kept instance is passed to PushWindow. It was hidden by Start or by the last
				// RemoveFromScene, so switchVisibility brings it back into view.
				WindowManager.PushWindow<ModulesController>("Prefabs/UI/Battle/ModulesUI", WindowManager.ShowFlags.UtilityWindow, Instance);
				Instance.switchVisibility();
				Instance.updateModulesList();
			}
		}
		else
		{
			if (Instance != null) { return; }

			Instance = WindowManager.PushWindow<ModulesController>("Prefabs/UI/Battle/ModulesUI", WindowManager.ShowFlags.UtilityWindow);
			Instance.OverlayCamera = Instance.GetComponentInChildren<UICamera>();
		}
	}

	public static void RemoveFromScene()
	{
		if (!WindowManager.IsOnTop<ModulesController>()) { return; }

		if (Preload)
		{
			Instance.switchVisibility();
		} 

		// PopWindow receives false in Preload mode and true otherwise. The battle view's module
		// selection button is unchecked in both cases.
		WindowManager.PopWindow<ModulesController>(!Preload);
		
		BattleModeController.Instance.View.ModuleSelectButton.Checked = false;
	}

	public static void ProcessBackButton()
	{
		Instance.closeWindow();
	}

	void Start()
	{
		GameObject iconPrefab = Resources.Load("Prefabs/UI/Fitting/EquipmentPanelItem", typeof(GameObject)) as GameObject;
		if (iconPrefab == null)
		{ 
			Log.Print("List item prefab was not found!"); 
		}

		CloseButton.onClick = onCloseButtonClick;
		GlobalCollision.onClick = onGlobalCollisionClick;
		TitleLabel.text = Localization.Instance.Get("ModuleSelection.Title");

		Panel = GetComponentInChildren<UIPanel>();
		ScrollIndicatorsPanel = ModulesList.ScrollIndicators.GetComponent<UIPanel>();
		ModulesList.Initialize(iconPrefab, 6, null);
		// The list buttons take the panel's layer.
		for (int i = 0; i < ModulesList.ButtonsList.size; ++i)
		{
			var btn = ModulesList.ButtonsList.buffer[i];
			Useful.SetLayerRecursively(btn.gameObject, Panel.gameObject.layer);
		}

		updateModulesList();

		var anchor = GetComponent<UIAnchor>();
		anchor.UpdateAndDeactivate();

		if (Preload)
		{
			switchVisibility();
		}

		bInitialized = true;
	}

	private void switchVisibility()
	{
		// Each call flips the state, so calls must alternate. When hidden, children are shifted
		// 15000 units left on x; when shown, they move back. Panel updates pause while the window
		// is hidden.
		bVisible = !bVisible;

		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			child.RepositionX(child.localPosition.x + (bVisible ? 15000f : -15000f));
		}

		// Widgets are not forced to update during Start's own hiding call, since bInitialized is
		// set only afterwards.
		if (bInitialized)
		{
			UITools.ForceAllWidgetsUpdate(transform);
		}

		ModulesList.Panel.DisableUpdates = !bVisible;
		ScrollIndicatorsPanel.DisableUpdates = !bVisible;
		Panel.DisableUpdates = !bVisible;
	}

	void OnDestroy()
	{
		Instance = null;
	}

	/// <summary>
	/// One row per battle orb stack in the inventory that the player can use, best first; a row's
	/// action button selects that stack as the buff charge.
	/// </summary>
	private void updateModulesList()
	{
		// Lock and Unlock bracket the clear and the adds, so the rows are rebuilt as one batch.
		ModulesList.Lock();
		ModulesList.ClearAll();
		ModulesList.ResetScrolling();

		foreach (IItemStack stack in PlayerContext.S.Inventory.GetStacksOfType<Items.BattleOrb>()
			.Where(a => a.Amount > 0 && (bool)ItemUtility.CanUseItemStatus(a.BaseItem, FittingModeControler.FittingModes.NONE))
			.OrderByDescending(a => a.BaseItem.Awesomeness))
		{
			UIModuleListItemData data = new UIModuleListItemData();
			data.ID = stack;
			data.item = stack.BaseItem;
			data.ItemStack = stack;
			ModulesList.Add(data);
		}

		ModulesList.Unlock();
	}

	void onCloseButtonClick(UIComplexImageButton button)
	{
		closeWindow();
	}

	void onGlobalCollisionClick()
	{
		closeWindow();
	}

	private void closeWindow()
	{
		// The flag is set before the closing transition starts.
		UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
		UITransitionManager.Instance.StartTransition<ModulesController>(false);
	}
}
