/*
 * Battle state for one ship: it holds the ship, its abilities and inventory, tracks energy and its
 * per-turn accumulation, and builds a readable name for logs. Only Ship and Inventory are
 * JSON-serialized. When the enemy phase starts, whole units of accumulated energy are added up to
 * MaxEnergy, and any auto turret is armed.
 */
using static FlyingNumbers;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class CommonContext : MonoBehaviour
{
	[JsonProperty]
	public Ship Ship { get; set; }

	public List<Ability> Abilities { get; set; }

	public BattleShip BattleShip { get; set; }

	public VisualShip VisualShip { get; set; }

	public CommonContext BattleTargetContext
	{
		get
		{
			// Requires BattleShip and its Target to be set.
			return BattleShip.Target.Context;
		}
	}

	[JsonProperty]
	public ListInventory Inventory { get; protected set; }

	private float energy;

	private float accumulatedOnTurnEnergy;

	public float AccumulatedOnTurnEnergy
	{
		get
		{
			return accumulatedOnTurnEnergy;
		}
		set
		{
			accumulatedOnTurnEnergy = value;
		}
	}

	public float Energy
	{
		get
		{
			return energy;
		}
		set
		{
			energy = value;
		}
	}

	public float MaxEnergy { get; protected set; }

	public CommonContext()
	{
		Inventory = new ListInventory();
		Inventory.Context = this;
		Abilities = new List<Ability>();
		// Without a BattleSettings instance MaxEnergy stays 0, so the Min in the refill caps
		// Energy at 0.
		if (BattleSettings.S != null)
		{
			MaxEnergy = BattleSettings.S.MaxEnergy;
		}
	}

	protected virtual void Update()
	{
	}

	protected virtual IEnumerator Start()
	{
		return null;
	}

	public void OnBattleMyPhaseStarted()
	{
	}

	public void OnBattleEnemyPhaseStarted()
	{
		// Non-player contexts always refill; the player refills only when the battle reports
		// player energy.
		if (!(this is PlayerContext) || BattleInstance.S.PlayerHasEnergy)
		{
			// Only whole units are added and the fraction is dropped: 2.7 accumulated adds 2, then
			// the accumulator resets to 0.
			int num = Mathf.FloorToInt(AccumulatedOnTurnEnergy);
			Energy = Mathf.Min(MaxEnergy, Energy + (float)num);
			if (this is PlayerContext && num > 0)
			{
				VisualShip.ShowInScrollCombatText("+" + num + " " + Localization.Instance.Get("Battle.AddEnergy"), FlyingNumbers.FlyNumberType.RefillEnergy, BattleShip);
			}
			AccumulatedOnTurnEnergy = 0f;
		}
		if (Ship.ItemsInSlots.AutoTurret != null)
		{
			Ship.ItemsInSlots.AutoTurret.Arm();
		}
	}

	public override string ToString()
	{
		if (this is PlayerContext)
		{
			return "[Player]";
		}
		string text = string.Empty;
		NewFreeSpaceFleet newFreeSpaceFleet = null;
		// The fleet comes from the navigation object itself, a wingman's leader or a battle ship's
		// fleet; PvP opponents get no fleet prefix.
		if (VisualShip.NavigationObject is NewFreeSpaceFleet)
		{
			newFreeSpaceFleet = (NewFreeSpaceFleet)VisualShip.NavigationObject;
		}
		else if (VisualShip.NavigationObject is FreeSpaceWingman)
		{
			newFreeSpaceFleet = ((FreeSpaceWingman)VisualShip.NavigationObject).Leader;
		}
		else if (VisualShip.NavigationObject is BattleShip)
		{
			newFreeSpaceFleet = ((BattleShip)VisualShip.NavigationObject).Fleet;
		}
		if (newFreeSpaceFleet != null && !newFreeSpaceFleet.IsPvpOpponent)
		{
			text = text + newFreeSpaceFleet.I.Name + " [" + newFreeSpaceFleet.TemplateID + "] {" + newFreeSpaceFleet.UIDAmongObjectsOfSameTemplate + "}, ";
		}
		return text + Ship.Name + " [" + Ship.TemplateID + "]";
	}

	/// <summary>
	/// Drops references so the destroyed component no longer keeps ship and inventory objects
	/// reachable.
	/// </summary>
	private void OnDestroy()
	{
		Ship = null;
		Abilities = null;
		BattleShip = null;
		VisualShip = null;
		Inventory = null;
	}
}
