/*
 * Shows the selected target, or the player, with its icon, name, level, health bar, bag weight and
 * a row of buff buttons. Each UpdateInfo method fills the health bar and then calls updateInfo,
 * which refreshes the name, level, visibility and icon only when the target differs from
 * curFreeSpaceObject. UpdateBuffs keeps one button per active buff, pairing them in
 * buffsToButtons, recycling removed buttons through buffsCache and creating new ones from the buff
 * prefab. Type changes and updateInfo both run onPhaseChange, whose forceAlphaUpdate flag is
 * consumed by a later updateInfo.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Extensions = Newtonsoft.Json.Linq.Extensions;

public class UIPlayerPanel : UIBasePanel
{
	/// <summary>
	/// Pairs a buff with the button that shows it, so an ended buff can find and release its
	/// button.
	/// </summary>
	private class BuffAndButton
	{
		public DurationBuff Buff;
		public UICooldownImageButton Button;
	}

	protected bool bPlayer = true;
	/// <summary>
	/// Set by onPhaseChange and consumed by the next updateInfo call that gets past its same-object
	/// check.
	/// </summary>
	private bool forceAlphaUpdate;

	private TargetPhaseType type;

	public string TargetName { get; private set; }
	public bool IsStationSelected { get; private set; }
	/// <summary>
	/// Setting an equal value does nothing, while a new value runs onPhaseChange.
	/// </summary>
	public TargetPhaseType Type
	{
		get
		{
			return type;
		}
		set
		{
			if (type != value)
			{
				type = value;
				onPhaseChange(type);
			}
		}
	}

	public UITable BuffsTable;

	public UICheckedImageButton MainShipButton;
	public UIComplexImageButton RestoreHealthButton;

	public UISlicedProgressBar Health;
	public UISlicedProgressBar Weight;
	public UISprite WeightOverlay;

	public UITexture Image;
	
	public UILabel Name;
	public UILabel Level;
	public UILabel Separator;

	/// <summary>
	/// Holds the last object passed to updateInfo. Holding the panel itself, as Awake and
	/// ResetSpaceObject do, makes any next target count as a change, null included.
	/// </summary>
	protected object curFreeSpaceObject;

	private GameObject buffPrefab;

	private List<BuffAndButton> buffsToButtons = new List<BuffAndButton>();
	/// <summary>
	/// Buttons currently shown in BuffsTable; buffsToButtons holds the same buttons paired with
	/// their buffs.
	/// </summary>
	private List<UICooldownImageButton> buffsList = new List<UICooldownImageButton>(0);
	private UICache<UICooldownImageButton> buffsCache = new UICache<UICooldownImageButton>();

	public override bool Visible
	{
		get { return base.Visible; }
		// While any window is open the panel is forced hidden, whatever value is assigned.
		set { base.Visible = WindowManager.HasWindows ? false : value; }
	}

	public bool BattleMode
	{
		set
		{
			// Only panels with a WeightOverlay switch: battle mode shows the overlay and hides the
			// weight bar along with its labels and separator.
			if (WeightOverlay != null)
			{
				WeightOverlay.Visible = value;
				Weight.Visible = !value;
				Weight.MinLabel.Visible = !value;
				Weight.MaxLabel.Visible = !value;
				Weight.Separator.Visible = !value;
			}
		}
	}

	public bool isVisibleBuffButton(object data)
	{
		if (data != null && data is GameObject)
		{
			var gom = data as GameObject;
			UICooldownImageButton but = gom.GetComponent<UICooldownImageButton>();

			if (but != null)
			{
				// True only for a GameObject carrying a buff button that is currently shown.
				return buffsList.Contains(but);
			}
		}

		return false;
	}

	public void UpdateBuffs(CommonContext context)
	{
		if (context.BattleShip == null)
		{
			return;
		}

		bool changes = false;

		BetterList<DurationBuff> cBuffs = context.BattleShip.Buffs.Buffs;

		// Removing buffs, which have ended
		var removeList = buffsToButtons.Where(a => !cBuffs.Contains(a.Buff)).ToArray();
		foreach (var r in removeList)
		{
			// The released button is cached, parented back to the panel, hidden and cleared of its
			// buff.
			buffsCache.AddObject(r.Button);
			r.Button.cachedTransform.parent = this.transform;
			r.Button.Visible = false;
			r.Button.UserData = null;

			buffsList.Remove(r.Button);
			buffsToButtons.Remove(r);

			changes = true;
		}

		// Adding buffs, which have started
		var allBuffs = buffsToButtons.Select(a => a.Buff).ToArray();
		
		for (int i = 0; i < cBuffs.size; ++i)
		{
			var buff = cBuffs.buffer[i];
			
			// Buffs without a button get one; the Buff group uses phase 0 and any other group uses
			// phase 1.
			if (!allBuffs.Contains(buff))
			{
				var button = getBuffObject();

				button.Phase = buff.I.Group == BuffGroups.Buff ? 0 : 1;
				button.IconSprite = buff.I.Icon;
				button.UserData = buff;
				button.SetText(string.Empty);
				
				buffsToButtons.Add(new BuffAndButton
				{
					Buff = buff,
					Button = button
				});
				
				buffsList.Add(button);

				changes = true;
			}
		}

		// Each shown button is refreshed with a turn count, found by matching its buff with
		// Equals.
		foreach (var bab in buffsToButtons)
		{
			bab.Button.FillAmount = 0f;

			DurationBuff come = null;

			for (int i = 0; i < cBuffs.size; ++i)
			{
				var buff = cBuffs.buffer[i];
				if (buff.Equals(bab.Buff))
				{
					come = buff;
					break;
				}
			}

			if (come != null)
			{
				// It is a Buff or a Debuff
				if ((int) come.I.Group == 0 || come.I.Group == BuffGroups.Debuff)
				{
					// If buff was just applied - display full countdown of turns, while if not - subtract one turn
					var amount = (come.IsNew ? -1 : 0) + come.TurnsLeft;
					// A new buff with 3 turns left gives an amount of 2 and an older one gives 3;
					// an amount of 0 leaves the text blank.
					var text = (amount == 0 ? string.Empty : amount.ToString());
					bab.Button.SetText(text);
				}
			}
		}

		// If buffs table must be changed
		if (changes)
		{
			// The layout is redone only when a button was added or removed.
			BuffsTable.Reposition();

			// Need to update ALL position and scale widgets
			UITools.ForceAllWidgetsUpdate(BuffsTable.cachedTransform);
		}
	}

	public void ResetSpaceObject()
	{
		// If Free space object is being changed to null it won't be equal to current one - therefore - update triggers
		curFreeSpaceObject = this;
	}

	public void ClearAllBuffs()
	{
		// Releases every button to the cache as UpdateBuffs does, iterating over a copy because
		// the list shrinks during the loop.
		var removeList = buffsToButtons.ToArray();
		foreach (var r in removeList)
		{
			buffsCache.AddObject(r.Button);
			r.Button.cachedTransform.parent = this.transform;
			r.Button.Visible = false;
			buffsList.Remove(r.Button);
			buffsToButtons.Remove(r);
		}
	}

	public virtual void OnDestroy()
	{
		// Cached and shown buff buttons are disposed of, then the target texture is released.
		ClearCache();
		UITexturesManager.UnloadTexture(Image);
	}
	
	private void destroyBuffObject(UICooldownImageButton button)
	{
		Destroy(button);
		button = null;
	}

	private void ClearCache()
	{
		// Shown buttons are moved into the cache first, so the single Clear call below disposes of
		// them too.
		for (int i = 0; i < buffsList.Count; ++i)
		{
			UICooldownImageButton button = buffsList[i];
			buffsCache.AddObject(button);
		}

		buffsList.Clear();
		buffsCache.Clear(destroyBuffObject);
	}

	private UICooldownImageButton getBuffObject()
	{
		UICooldownImageButton button = null;

		// A new button gets the click handler and an exception entry once; a cached button already
		// has both, so it is only parented back under BuffsTable and shown.
		if (buffsCache.CachedObjectsCount == 0)
		{
			var go = NGUITools.AddChild(BuffsTable.gameObject, buffPrefab);
			button = go.GetComponent<UICooldownImageButton>();
			button.onClick = onBuffClick;
			SetException(button.cachedTransform);
		}
		else
		{
			button = buffsCache.GetCachedObject();
			button.cachedTransform.parent = BuffsTable.cachedTransform;
			button.Visible = true;
		}

		return button;
	}

	protected virtual void onPhaseChange(TargetPhaseType Phase)
	{
		// The separator and the health min and max labels are hidden only in the space object
		// phase.
		Separator.Visible = Phase != TargetPhaseType.SPACE_OBJECT;
		Health.MinLabel.Visible = Phase != TargetPhaseType.SPACE_OBJECT;
		Health.MaxLabel.Visible = Phase != TargetPhaseType.SPACE_OBJECT;

		forceAlphaUpdate = true;
	}
	
	protected override void Awake()
	{
		curFreeSpaceObject = this;
		bAnimate = true;

		buffPrefab = (GameObject)Resources.Load("Prefabs/UI/Battle/Buff", typeof(GameObject));
		if (buffPrefab == null)
		{
			Debug.Log("Failed to load buff prefab!");
		}

		SetException(Name.cachedTransform);

		if (RestoreHealthButton != null)
		{
			SetException(RestoreHealthButton.cachedTransform);
		}
		
		MainShipButton.onClick = onMainShipButtonClick;
		
		if (RestoreHealthButton != null)
		{
			RestoreHealthButton.onClick = onRestoreHealthButtonClick;
		}

		if (WeightOverlay != null)
		{
			WeightOverlay.Visible = false;
		}
	}

	public override void Update()
	{
		base.Update();

		if (Visible && Weight != null)
		{
			// The weight bar shows the bags in use against the maximum bag count.
			Weight.MaxValue = PlayerContext.S.Inventory.MaxBagsCount;
			Weight.Value = PlayerContext.S.Inventory.CurrentBagsCount;
		}
	}

	void onMainShipButtonClick(UIComplexImageButton button)
	{
		// Outside battle and mining the fitting screen opens on equipment; on the free-space
		// screen the camera also switches to TargetObjectForward, and both can happen on one
		// click.
		if (BattleInstance.S == null && MiningInstance.S == null)
		{
			UITransitionManager.Instance.StartTransition<FittingModeControler>(
				true, FittingModeControler.FittingModes.EQUIPMENT);
		}
		if (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace)
		{
			ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.TargetObjectForward;
		}
	}

	void onRestoreHealthButtonClick(UIComplexImageButton button)
	{
		FuelWindow.Mode = FuelWindow.Modes.REPAIR;
		UITransitionManager.Instance.StartTransition<FuelWindow>(true);
	}

	void onBuffClick(UIComplexImageButton button)
	{
		var but = (UICooldownImageButton)button;
		var data = button.UserData as DurationBuff;

		// The button is unchecked on every click, and a button holding a buff passes its icon,
		// name and description to the free-space controller.
		but.Checked = false;

		// Buff with tag information
		if (data != null)
		{
			FreeSpaceModeController.Instance.BuffIcon.spriteName = data.I.Icon;
			FreeSpaceModeController.Instance.SetBuffData(data.I.Name, data.GetDescription());
		}
	}
	
	public void UpdateInfoFleet(NewFreeSpaceFleet target)
	{
		UIIngameObjectsController.UpdateShipInfo(target == null ? null : target.LeaderShip, Health);

		// The level is shown only on non-player panels, and 0 leaves the label blank.
		var level = (target != null && !bPlayer ? target.Level : 0);

		updateInfo(target, target == null ? null : target.LeaderShip.Icon, target == null ? null : target.Title, level, false);
	}

	public void UpdateInfoBattleShip(BattleShip target, bool isPlayer = false)
	{
		// Friendly drones use the space object phase, every other battle ship the enemy fleet phase.
		Type = (target != null && target.IsDrone && !target.IsEnemy ? TargetPhaseType.SPACE_OBJECT : TargetPhaseType.FLEET_ENEMY);

		UIIngameObjectsController.UpdateShipInfo(target == null ? null : target.Ship, Health);

		// The player's ship takes the player name with level 0, and drones take their own level
		// and name. Other ships take the battling fleet's level and its title, unless the ship's
		// name is overridden.
		int level = 0;
		string name = null;

		if (target != null)
		{
			// Player battle ship
			if (isPlayer)
			{
				name = PlayerContext.S.PlayerName;
			}
			// Drone
			else if (target.IsDrone)
			{
				level = target.Ship.Level;
				name = target.Ship.Name;
			}
			// Other battle ships
			else
			{
				level = BattleInstance.S.BattlingFleet.Level;
				name = (target.Ship.IsNameOverriden ? target.Ship.Name : BattleInstance.S.BattlingFleet.Title);
			}
		}

		updateInfo(target, target == null ? null : target.Ship.Icon, name, level, false);
	}
	
	public void UpdateInfoShip(Ship target, bool isPlayer = false)
	{
		UIIngameObjectsController.UpdateShipInfo(target, Health);

		// The name comes from the player when isPlayer is set and from the ship otherwise.
		var level = (target != null && !bPlayer ? target.Level : 0);

		updateInfo(target, target == null ? null : target.Icon, target == null ? null : (isPlayer ? PlayerContext.S.PlayerName : target.Name), level, false);
	}

	public void UpdateInfoObject(FreeSpaceObject target)
	{
		// No ship is passed to UpdateShipInfo for free-space objects, and the level stays 0.
		UIIngameObjectsController.UpdateShipInfo(null, Health);

		updateInfo(target, target == null ? null : target.Icon, target == null ? null : target.Title, 0, false);
	}

	public void UpdateInfoAsteroid(MiningAsteroid asteroid)
	{
		if (asteroid != null)
		{
			// A present asteroid shows a full 1 of 1 bar and no asteroid shows a 0 of 0 bar; the
			// icon name is the fixed dummy.
			Health.MinValue = 0f;
			Health.MaxValue = 1f;
			Health.Value = 1f;
		}
		else
		{
			Health.MinValue = 0f;
			Health.MaxValue = 0f;
			Health.Value = 0f;
		}
		
		updateInfo(asteroid, (asteroid == null ? null : "dummy"), (asteroid == null ? null : asteroid.Name), 0, false);
	}

	private void updateInfo(object spaceObject, string iconName, string name, int level, bool bShrink)
	{
		// This runs before the same-object check, so it updates on every call. In free space the
		// button shows when HP over MaxHP is below the fightWithoutPrevention setting read as a
		// percent: 30 gives 0.3, so a ship at 20 of 100 HP qualifies.
		if (RestoreHealthButton != null && !WindowManager.HasWindows)
		{
			RestoreHealthButton.Visible = (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace &&
				PlayerContext.S.Ship.HP / PlayerContext.S.Ship.MaxHP < Extensions.Value<float>(Data.EditorParsedData.S.Settings["fightWithoutPrevention"]) * 0.01f);
		}

		// If it is the same free space object, there is no chage in UI
		if (spaceObject == curFreeSpaceObject)
		{
			return;
		}

		curFreeSpaceObject = spaceObject;

		var bMining = (PlayerContext.S.CurrentScreen == GameScreen.Mining);
		// A selected station is flagged, but the name, the panel and the main ship button are
		// hidden, as they also are on the mining screen.
		var bStation = (curFreeSpaceObject != null && curFreeSpaceObject is FreeSpaceStaticObject && ((FreeSpaceStaticObject)curFreeSpaceObject).ObjectType == FreeSpaceStaticObject.SpaceObjectType.Station);

		IsStationSelected = bStation;

		// If name is null - set label invisible
		if (name == null || curFreeSpaceObject == null || bStation || bMining)
		{
			Name.Visible = false;
			// TargetName keeps the name for stations and is empty in every other hidden case.
			TargetName = (bStation ? name : string.Empty);
		}
		else
		{
			TargetName = name;
			Name.text = name;
			Name.Visible = true;
		}

		if (Level != null)
		{
			Level.text = level > 0 ? level.ToString() : string.Empty;
		}
		
		Visible = (spaceObject != null && !bStation && !bMining);
		
		// A pending phase change forces an alpha update, and the player panel also runs Update to
		// refresh the weight bar at once.
		if (forceAlphaUpdate)
		{
			forceAlphaUpdate = false;

			ForceAlphaUpdate();

			if (bPlayer)
			{
				Update();
			}
		}

		MainShipButton.Visible = spaceObject != null && !bStation && !bMining;
		if (MainShipButton.Visible && iconName != null)
		{
			// The button layer gets a fixed sprite, and the ship icon texture is loaded by name
			// into Image from the quality-dependent Icons/Ships folder.
			MainShipButton.SetAllLayersSprite(1, "dummy");

			UITexturesManager.LoadTexture(Image, "Textures/" + UIQuality.GetPath(false) + "/Icons/Ships/", iconName, "noIcon", true);

			Image.MarkAsChangedLite();
		}

		// Hook for subclasses, run after each changed target; it is empty here.
		onInfoUpdate();

		if (Visible)
		{
			// A visible panel reapplies the current phase, which sets forceAlphaUpdate again for
			// the next change.
			onPhaseChange(Type);
		}
	}

	protected virtual void onInfoUpdate()
	{
		
	}
}
