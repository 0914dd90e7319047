using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Shown before attacking a fleet or mining an asteroid that an event guards with items: it lists
/// the items the player needs, lets missing ones be paid for in crystals, takes the items that the
/// attack consumes and then runs AttackCallback once the window has closed.
/// </summary>
public class DevourerEventWindow : MonoBehaviour
{
	public UIComplexImageButton CloseButton;
	public UIComplexImageButton ActionButton;
	public UILabel HeaderLabel;
	public UILabel DescriptionLabel;
	public UITable ItemsTable;
	public UITexture Shade;

	private GameObject itemButtonPrefab;

	public static DevourerEventWindow Instance { get; private set; }

	public static UITexture WindowShade
	{
		get { return Instance != null ? Instance.Shade : null; }
	}

	public static Action AttackCallback { get; set; }
	/// <summary>
	/// True for an asteroid to mine, false for a fleet to attack; only the button text differs.
	/// </summary>
	public static bool IsAsteroid { get; set; }
	public static ItemsNeededToInteract Info { get; set; }

	public static void AddToScene()
	{
		if (Instance != null)
		{
			return;
		}

		Instance = WindowManager.PushWindow<DevourerEventWindow>(UIPaths.EventsPrefabs + "DevourerEventWindow", WindowManager.ShowFlags.Modal);
	}

	public static void RemoveFromScene()
	{
		if (!WindowManager.IsOnTop<DevourerEventWindow>())
		{
			return;
		}

		WindowManager.PopWindow<DevourerEventWindow>();
	}

	public static void ProcessBackButton()
	{
		Instance.closeWindow();
	}

	/// <summary>
	/// Crystals that buy the units the player lacks: each missing unit costs its CrystalsPerOne.
	/// </summary>
	public static int MissingItemsPrice(ItemsNeededToInteract info)
	{
		return info.Items.Sum(a => Math.Max(0, a.Amount - ItemUtility.CountItems(a.ItemID, ItemUtility.CountItemsLocation.AllOnBoard)) * a.CrystalsPerOne);
	}

	private void Awake()
	{
		itemButtonPrefab = (GameObject)Resources.Load(UIPaths.ContractsPrefabs + "ContractEquipmentRewardButton", typeof(GameObject));

		CloseButton.onClick = onCloseButtonClick;
		ActionButton.onClick = onActionButtonClick;

		HeaderLabel.text = Info.Header;
		DescriptionLabel.text = Info.Description;

		foreach (ItemsNeededToInteract.ItemInfo itemInfo in Info.Items)
		{
			Item item = ItemUtility.ItemReferences[itemInfo.ItemID];
			int owned = ItemUtility.CountItems(itemInfo.ItemID, ItemUtility.CountItemsLocation.AllOnBoard);

			UIEquipmentButton button = UITools.AddUIObject<UIEquipmentButton>(ItemsTable.gameObject, itemButtonPrefab);
			Useful.SetLayerRecursively(button.gameObject, ItemsTable.gameObject.layer);
			button.EquipmentItem = item;
			button.Quality = item.Quality;
			button.SpriteName = string.IsNullOrEmpty(item.Icon) || item.Icon == "-= Placeholder =-" ? "noIcon" : item.Icon;
			button.Type = item.IsEquipmentIcon ? UIEquipmentButton.EquipmentType.EQUIPMENT : UIEquipmentButton.EquipmentType.CONSUMABLE;
			// Owned against needed, e.g. "1/3".
			button.SetText(Math.Min(owned, itemInfo.Amount) + "/" + itemInfo.Amount);
		}
		ItemsTable.Reposition();

		updateActionButton();

		UIAnchor anchor = GetComponentInChildren<UIAnchor>();
		anchor.UpdateAndDeactivate();
		UITools.ScaleShade(Shade);
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	private void updateActionButton()
	{
		int price = MissingItemsPrice(Info);
		string action = Localization.Instance.Get(IsAsteroid ? "DevourerEventWindow.Mine" : "DevourerEventWindow.Attack");
		ActionButton.SetText(price > 0 ? action + " (" + price + " " + Localization.Instance.Get("Global.Crystals") + ")" : action);
	}

	private void onCloseButtonClick(UIComplexImageButton button)
	{
		closeWindow();
	}

	private void onActionButtonClick(UIComplexImageButton button)
	{
		int price = MissingItemsPrice(Info);
		if (price > 0)
		{
			System.Collections.Generic.List<Price> priceList = new System.Collections.Generic.List<Price> { new Price(Currency.Reals, price) };
			if (!PlayerContext.S.CanPayPrice(priceList))
			{
				UITransitionManager.Instance.AnimationEndAction = UIGlobal.ShowGoToBankWindow;
				closeWindow();
				return;
			}
			PlayerContext.S.PayPrice(priceList);
		}

		// The items that the attack consumes are taken; units bought with crystals above stand in
		// for the missing ones.
		foreach (ItemsNeededToInteract.ItemInfo itemInfo in Info.Items)
		{
			if (!itemInfo.IsConsumedOnAttack)
			{
				continue;
			}
			int owned = ItemUtility.CountItems(itemInfo.ItemID, ItemUtility.CountItemsLocation.AllOnBoard);
			int toRemove = Math.Min(owned, itemInfo.Amount);
			if (toRemove > 0)
			{
				ItemUtility.RemoveItems(itemInfo.ItemID, toRemove);
			}
		}
		PlayerContext.S.SaveToDisk(false);

		Action attack = AttackCallback;
		AttackCallback = null;
		UITransitionManager.Instance.AnimationEndAction = () =>
		{
			if (attack != null)
			{
				attack();
			}
		};
		UITransitionManager.Instance.StartTransition<DevourerEventWindow>(false);
	}

	private void closeWindow()
	{
		UITransitionManager.Instance.StartTransition<DevourerEventWindow>(false);
	}
}
