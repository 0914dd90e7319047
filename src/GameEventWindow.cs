/*
 * Lays out event rewards as buttons in a UITable and opens an info view when one is clicked.
 * Derived windows assign the two prefabs, then call addRewards, addItemRewards or
 * addActivateArtifactRewards. Each add step takes a hidden button from its cache, or creates one
 * when the cache is empty, fills it and records it in rewardButtonsList or itemRewardsList.
 * clearRewards moves every listed button out of the table, hides it and returns it to its cache,
 * so the next fill reuses those objects.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

using Data;
using Rewards;

public abstract class GameEventWindow : MonoBehaviour
{
	public UITable RewardsTable;
	/// <summary>
	/// Prefab for item, ship and artifact buttons; it must be assigned before addItemReward runs
	/// with an empty cache, because new buttons are created from it.
	/// </summary>
	protected GameObject rewardButtonPrefab;
	/// <summary>
	/// Prefab for currency-style reward buttons; it is needed when addRewardsBlock runs with an
	/// empty cache.
	/// </summary>
	protected GameObject largeRewardButtonPrefab;
	protected bool bInvertTooltipX;
	/// <summary>
	/// Tooltip flip flags passed to UIGlobal.ShowInfoTooltip; Y starts inverted, and subclasses may
	/// change X.
	/// </summary>
	protected bool bInvertTooltipY = true;
	/// <summary>
	/// Hidden buttons handed back by clearRewards and waiting to be reused.
	/// </summary>
	private UICache<UIRewardButton> rewardButtonsCache = new UICache<UIRewardButton>();
	private UICache<UIEquipmentButton> itemRewardsCache = new UICache<UIEquipmentButton>();
	/// <summary>
	/// Buttons currently shown in a table; clearRewards walks them through size and buffer.
	/// </summary>
	protected BetterList<UIRewardButton> rewardButtonsList = new BetterList<UIRewardButton>(1);
	protected BetterList<UIEquipmentButton> itemRewardsList = new BetterList<UIEquipmentButton>(2);

	protected void clearRewards()
	{
		for (int i = 0; i < rewardButtonsList.size; ++i)
		{
			UIRewardButton button = rewardButtonsList.buffer[i];
			// Reparenting to the table's parent takes the button out of the table's children.
			button.cachedTransform.parent = RewardsTable.cachedTransform.parent;
			button.Visible = false;
			rewardButtonsCache.AddObject(button);
		}

		for (int i = 0; i < itemRewardsList.size; ++i)
		{
			UIEquipmentButton button = itemRewardsList.buffer[i];
			button.cachedTransform.parent = RewardsTable.cachedTransform.parent;
			button.Visible = false;
			itemRewardsCache.AddObject(button);
		}

		// The lists are emptied only after every button has gone back to its cache.
		rewardButtonsList.Clear();
		itemRewardsList.Clear();
	}

	protected void addRewards(UITable table, List<Reward> rewardsList, bool bUnify = true)
	{
		// Display order of reward kinds. A kind missing from this list gets IndexOf -1 and so
		// sorts ahead of EXPERIENCE.
		List<UIRewardButton.RewardType> typesOrder = new List<UIRewardButton.RewardType> { UIRewardButton.RewardType.EXPERIENCE, UIRewardButton.RewardType.AURY_REPUTATION, UIRewardButton.RewardType.GEREDO_REPUTATION, UIRewardButton.RewardType.CRYSTALS, UIRewardButton.RewardType.CREDITS, UIRewardButton.RewardType.HONOR, UIRewardButton.RewardType.RATING };

		// Drops UNKNOWN rewards and orders the rest by typesOrder; OrderBy is stable, so rewards
		// of the same kind keep their input order.
		List<Reward> sortedRewardsList = rewardsList
			.Select(r => new { r, type = UIRewardButton.GetRewardType(r) })
			.Where(a => a.type != UIRewardButton.RewardType.UNKNOWN)
			.Select(a => new { a, index = typesOrder.IndexOf(a.type) })
			.OrderBy(a => a.index)
			.Select(a => a.a.r)
			.ToList();

		Reward previousReward = null;
		// Runs one step past the end with currentReward null, so an unpaired last reward still
		// gets its block. With bUnify, A,B,C gives (A,B) at i=1 and (C,null) at i=3, while A,B
		// gives only (A,B) because previousReward is null at i=2. Without bUnify, each reward gets
		// its own block.
		for (int i = 0; i <= sortedRewardsList.Count; ++i)
		{
			Reward currentReward = i == sortedRewardsList.Count ? null : sortedRewardsList[i];
			if (currentReward != null && UIRewardButton.GetRewardType(currentReward) == UIRewardButton.RewardType.UNKNOWN)
			{
				continue;
			}
			if (!bUnify && currentReward != null)
			{
				addRewardsBlock(table, currentReward, null);
			}
			else if (previousReward != null)
			{
				addRewardsBlock(table, previousReward, currentReward);
				previousReward = null;
			}
			else
			{
				previousReward = currentReward;
			}
		}
	}

	protected void addItemRewards(UITable table, List<Reward> rewardsList, bool bShowPlate = true)
	{
		// Searches the top level and one level inside MultipleRewards. Items are added before
		// ships, and that sets the order of itemRewardsList.
		IEnumerable<ItemReward> itemsList = rewardsList
			.OfType<ItemReward>()
			.Concat(rewardsList.OfType<MultipleRewards>()
			.SelectMany(a => a.Rewards)
			.OfType<ItemReward>());

		foreach (ItemReward itemReward in itemsList)
		{
			addItemReward(table, itemReward, bShowPlate);
		}

		IEnumerable<ShipReward> shipsList = rewardsList
			.OfType<ShipReward>()
			.Concat(rewardsList.OfType<MultipleRewards>()
			.SelectMany(a => a.Rewards)
			.OfType<ShipReward>());

		foreach (ShipReward shipReward in shipsList)
		{
			// Ships are shown with no amount text.
			addItemReward(table, (Item)shipReward.GetPackagedShip(), string.Empty, bShowPlate);
		}
	}

	protected void addActivateArtifactRewards(UITable table, List<Reward> rewardsList, bool bShowPlate)
	{
		IEnumerable<ActivateArtifactReward> list = rewardsList
			.OfType<ActivateArtifactReward>()
			.Concat(rewardsList.OfType<MultipleRewards>()
				.SelectMany(a => a.Rewards)
				.OfType<ActivateArtifactReward>());

		foreach (ActivateArtifactReward reward in list)
		{
			// The artifact reward is passed along so that it ends up in the button's UserData.
			addItemReward(table, (Item)reward.Artifact, string.Empty, bShowPlate, reward);
		}
	}

	private void addRewardsBlock(UITable table, Reward firstReward, Reward secondReward)
	{
		UIRewardButton rewardButton = null;

		// New buttons get their name and click handler once; a cached button keeps them and only
		// needs to be put back under the table.
		if (rewardButtonsCache.CachedObjectsCount == 0)
		{
			rewardButton = UITools.AddUIObject<UIRewardButton>(table.gameObject, largeRewardButtonPrefab);
			rewardButton.gameObject.SetLayerRecursively(table.gameObject.layer);
			rewardButton.name = "A. SimpleReward";
			rewardButton.onClick = onRewardButtonClick;
		}
		else
		{
			rewardButton = rewardButtonsCache.GetCachedObject();
			rewardButton.cachedTransform.parent = table.cachedTransform;
		}

		rewardButton.Visible = true;
		rewardButton.SetRewards(firstReward, secondReward);
		rewardButtonsList.Add(rewardButton);
	}

	protected void addItemReward(UITable table, ItemReward reward, bool bShowPlate)
	{
		Item item = ItemUtility.ItemReferences[reward.ItemTemplateID];
		// Equipment icons show no count; other items show the reward amount.
		string amount = item.IsEquipmentIcon ? string.Empty : reward.Amount.ToString();
		addItemReward(table, item, amount, bShowPlate);
	}

	protected void addItemReward(UITable table, Item item, string amount, bool bShowPlate, ActivateArtifactReward activateArtifactReward = null)
	{
		UIEquipmentButton itemButton = null;

		if (itemRewardsCache.CachedObjectsCount == 0)
		{
			itemButton = UITools.AddUIObject<UIEquipmentButton>(table.gameObject, rewardButtonPrefab);
			itemButton.gameObject.SetLayerRecursively(table.gameObject.layer);
			// The suffix is the table's child count padded to two digits, so a count of 3 gives
			// "B. ItemReward03".
			itemButton.name = "B. ItemReward" + table.gameObject.transform.childCount.ToString("00");
			itemButton.onClick = onEquipmentButtonClick;
		}
		else
		{
			itemButton = itemRewardsCache.GetCachedObject();
			itemButton.cachedTransform.parent = table.cachedTransform;
		}
		// UserData is set on every fill, so a reused button does not keep an earlier artifact
		// reward.
		itemButton.UserData = activateArtifactReward;
		itemButton.Visible = true;
		itemButton.EquipmentItem = item;
		itemButton.ShowPlate = bShowPlate;
        itemButton.Type = item.IsEquipmentIcon ? UIEquipmentButton.EquipmentType.EQUIPMENT : UIEquipmentButton.EquipmentType.CONSUMABLE;
		string icon = item.Icon;
		// A missing, empty or placeholder icon falls back to the noIcon sprite.
		if (icon == null || icon == "-= Placeholder =-" || icon == string.Empty)
		{
			icon = "noIcon";
		}
		itemButton.Quality = item.Quality;
		itemButton.SpriteName = icon;
		if (item.Type == ItemType.Ship)
		{
			itemButton.ShipSpriteName = icon;
		}
		itemButton.SetText(amount);

		itemRewardsList.Add(itemButton);
	}

	protected virtual void onEquipmentButtonClick(UIComplexImageButton button)
	{
		UIEquipmentButton itemButton = (UIEquipmentButton)button;
		itemButton.Checked = false;

		Item item = itemButton.EquipmentItem;
		// Ships open the full ship info window; any other item gets a tooltip anchored at the
		// button.
		if (item.Type == ItemType.Ship)
		{
			ShipInfoWindow.TitleText = item.Type == ItemType.QuestItem ? item.Name : item.StoreName;
			ShipInfoWindow.DescriptionText = item.PanelDescription;
			ShipInfoWindow.QuantityOverride = string.Empty;
			ShipInfoWindow.SellableItem = false;
			ShipInfoWindow.WarningMode = false;
			ShipInfoWindow.CurrentItem = item;

			UITransitionManager.Instance.StartTransition<ShipInfoWindow>(true);
		}
		else
		{
			UIGlobal.ShowInfoTooltip(itemButton.cachedTransform, itemButton.BoxCollision, bInvertTooltipX, bInvertTooltipY, itemButton.EquipmentItem);
		}
	}

	protected virtual void onRewardButtonClick(UIComplexImageButton button)
	{
		UIRewardButton rewardButton = (UIRewardButton)button;

		// The info window is filled from what the reward button shows; CurrentItem is null because
		// these rewards are not items.
		ItemInfoWindow.TitleText = rewardButton.RewardTitle;
		ItemInfoWindow.DescriptionText = rewardButton.RewardDescription;
		ItemInfoWindow.QuantityOverride = rewardButton.CentralLabel.text;
		ItemInfoWindow.CustomIconName = rewardButton.CentralIcon.spriteName;
		ItemInfoWindow.SellableItem = false;
		ItemInfoWindow.WarningMode = false;
		ItemInfoWindow.CurrentItem = null;

		UITransitionManager.Instance.StartTransition<ItemInfoWindow>(true);
	}
}
