/*
 * Shows the player's belt as eight slots, four consumables then four ammunition, plus one module
 * slot. Their icons, quality and counts are refreshed every frame while the free-space screen is
 * active and unobstructed. Awake creates the slots once from a prefab and hooks the three
 * collision areas. Update maps slot i to DefenceBelt reference i when i is below 4, and to
 * AttackBelt reference i - 4 otherwise. Clicking an area opens the fitting screen in belt mode
 * with a filter that selects the matching belt type.
 */
using System.Linq;
using UnityEngine;
using Extensions = Newtonsoft.Json.Linq.Extensions;

public class UIFreeSpaceBeltPanel : UIBasePanel
{
	public UISprite LeftBeltOverlay;
	public UISprite RightBeltOverlay;

	public BeltConsumable Module;

	public UITable ConsumablesTable;
	public UITable AmmunitionTable;

	public UIInteractiveCollision ConsumablesCollision;
	public UIInteractiveCollision AmmunitionCollision;
	public UIInteractiveCollision ModulesCollision;

	[HideInInspector]
	[SerializeField]
	public UIPanel Panel;

	/// <summary>
	/// Slots are kept in creation order: indices 0 to 3 are consumables and 4 to 7 are ammunition.
	/// </summary>
	private BetterList<BeltConsumable> itemsList = new BetterList<BeltConsumable>(8);

	protected override void Awake()
	{
		bAnimate = true;

		Panel = GetComponent<UIPanel>();
		ConsumablesCollision.onClick = onConsumablesCollisionClick;
		AmmunitionCollision.onClick = onAmmunitionCollisionClick;
		ModulesCollision.onClick = onModulesCollisionClick;

		// A missing prefab is only logged, and the slot creation below still runs.
		var prefab = (GameObject)Resources.Load("Prefabs/UI/FreeSpace/BeltConsumable", typeof(GameObject));
		
		if (prefab == null)
		{
			Debug.Log("One of free space belt panel prefabs was not found!");
		}

		for (int i = 0; i < 4; ++i)
		{
			var button = UITools.AddUIObject<BeltConsumable>(ConsumablesTable.gameObject, prefab);
			itemsList.Add(button);
		}
		for (int i = 0; i < 4; ++i)
		{
			var button = UITools.AddUIObject<BeltConsumable>(AmmunitionTable.gameObject, prefab);
			itemsList.Add(button);
		}

		ConsumablesTable.Reposition();
		AmmunitionTable.Reposition();
	}

	public override void Update()
	{
		base.Update();

		// This is the same guard as in the click handlers: no refresh while hidden, behind a
		// window, during a transition or off the free-space screen.
		if (!Visible || WindowManager.HasWindows || UITransitionManager.IsAnimationInProgress ||
			PlayerContext.S.CurrentScreen != GameScreen.FreeSpace)
		{
			return;
		}

		var bLauncher = PlayerContext.S.Ship.HasLauncher;

		for (int i = 0; i < itemsList.size; ++i)
		{
			var item = itemsList.buffer[i];
			var reference = PlayerContext.S != null ? (
				i < 4 ? PlayerContext.S.DefenceBelt.References[i] :
				PlayerContext.S.AttackBelt.References[i - 4]
			) : null;

			// Without a launcher only the first four slots can be active, so slot 5 with a
			// reference still shows as an empty Missile_Default slot.
			var bActive = reference != null && i < (bLauncher ? 8 : 4);

			if (!bActive)
			{
				item.Quality = ItemQuality.Common;
				item.Empty = true;
				item.IconName = i < 4 ? "Item_Default" : "Missile_Default";
				item.Quantity.text = string.Empty;
				item.Icon.alpha = 1.0f;
			}
			else if (reference.Amount > 0)
			{
				// A stocked slot shows the item's quality and icon at full alpha with its amount.
				item.Quality = ItemUtility.ItemReferences[reference.ItemTemplateID].Quality;
				item.Empty = false;
				item.IconName = ItemUtility.ItemReferences[reference.ItemTemplateID].Icon;
				item.Quantity.text = reference.Amount > 0 ? reference.Amount.ToString() : string.Empty;
				item.Icon.alpha = 1.0f;
			}
			else
			{
				// A reference whose amount is 0 or less keeps its item icon, but at half alpha
				// with a count of 0.
				var itemReference = ItemUtility.ItemReferences[reference.ItemTemplateID];

				item.Quality = itemReference.Quality;
				item.Empty = false;
				item.IconName = itemReference.Icon;
				item.Quantity.text = "0";
				item.Icon.alpha = 0.5f;
			}
		}

		// The module slot shows the inventory stack whose template matches the chosen battle orb;
		// with no choice or no matching stack it falls back to an empty Module_Default slot.
		var orb = PlayerContext.S.ChosenBattleOrbID.HasValue ? (
			PlayerContext.S.Inventory.GetStacksOfType<Items.BattleOrb>()
			.FirstOrDefault(a => a.BaseItem.TemplateID == PlayerContext.S.ChosenBattleOrbID.Value)
		) : null;

		var bModule = (orb != null);

		Module.Quality = (bModule ? orb.BaseItem.Quality : ItemQuality.Common);
		Module.Empty = !bModule;
		Module.IconName = (bModule ? orb.BaseItem.Icon : "Module_Default");
		// The count stays blank when the orb stack's amount is 0 or less.
		Module.Quantity.text = (bModule && orb.Amount > 0 ? orb.Amount.ToString() : string.Empty);
	}

	void onConsumablesCollisionClick()
	{
		if (Visible && !WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress &&
			PlayerContext.S.CurrentScreen == GameScreen.FreeSpace)
		{
			// The filter casts its input to belt types and picks Equipment; the ammunition and
			// module handlers differ only in the belt type they pick.
			FittingModeControler.Instance.RequestedSelectedFilter = (f => f.Cast<FittingTypes.Belt>().FirstOrDefault(a => a == FittingTypes.Belt.Equipment));
			UITransitionManager.Instance.StartTransition<FittingModeControler>(
				true, FittingModeControler.FittingModes.BELT);
		}
	}

	void onAmmunitionCollisionClick()
	{
		if (Visible && !WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress &&
			PlayerContext.S.CurrentScreen == GameScreen.FreeSpace)
		{
			FittingModeControler.Instance.RequestedSelectedFilter = (f => f.Cast<FittingTypes.Belt>().FirstOrDefault(a => a == FittingTypes.Belt.Ammunition));
			UITransitionManager.Instance.StartTransition<FittingModeControler>(
				true, FittingModeControler.FittingModes.BELT);
		}
	}

	void onModulesCollisionClick()
	{
		if (Visible && !WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress &&
			PlayerContext.S.CurrentScreen == GameScreen.FreeSpace)
		{
			FittingModeControler.Instance.RequestedSelectedFilter = (f => f.Cast<FittingTypes.Belt>().FirstOrDefault(a => a == FittingTypes.Belt.Modules));
			UITransitionManager.Instance.StartTransition<FittingModeControler>(
				true, FittingModeControler.FittingModes.BELT);
		}
	}
}
