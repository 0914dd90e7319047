/*
 * Holds a ship's state: saved members (slot inventory, template id, two counters), base stats read
 * from the template, and current stats that RecalcMainParameters rebuilds from those bases. The HP
 * setter clamps HP at zero, calls Die on reaching zero and switches the visual engine-damage
 * effect around a quarter of MaxHP. Computed properties turn point values into battle chances and
 * pick the active orb, drill and afterburner from the context and its inventory. A ship is built
 * either with a context, which picks a player or NPC slot inventory, or by JSON deserialization,
 * after which OnDeserialized attaches the player context and reloads template data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Runtime.Serialization;
using Items;

using System.Linq;

public partial class Ship
{
    #region Properties
    
    #region Constant

	/// <summary>
	/// A fraction of MaxHP, not a percent: 0.25 is a quarter. The HP setter, IsLowHP and
	/// LowHPFactor all compare against it.
	/// </summary>
	private const float MinHPInPercents = 0.25f;
	
    #endregion
    
    #region Non-Serializable

    /// <summary>
    /// Whether this is a PlayerContext or an NPCContext selects the slot inventory class, the
    /// source of Level and several branches of RecalcMainParameters.
    /// </summary>
    public CommonContext Context { get; set; }
	
    #endregion
		
    #region Serializable

    /// <summary>
    /// Its concrete type is PlayerShipSlotInventory for player contexts and NPCShipSlotInventory
    /// otherwise, and several members below cast to one of them.
    /// </summary>
    [JsonProperty]
    public ShipSlotInventory ItemsInSlots { get; private set;}
	
    [JsonProperty]
    public int TemplateID { get; private set; }

    [JsonProperty]
    public int LossesLeftTillBattleEquipmentBreaks { get; set; }
	
    [JsonProperty]
    public int MiningMissesLeftTillDrillBreaks { get; set; }
	
    #endregion
	
	#region Non-Serializable

        /// <summary>
        /// Read from the template's model; RecalcMainParameters falls back to it when no aux
        /// equipment names another model.
        /// </summary>
        public string BaseGraphicsModel { get; private set; }
        public string GraphicsModel { get; set; }

		public int Level
		{
			// Player ships report the player's level; any other context uses the level read from
			// the template.
			get{ return (Context is PlayerContext) ? (Context as PlayerContext).Level : level; }
		}
		
		public List<Price> Price { get; private set; }
		public List<Price> RepairCost { get; private set; }

		public int NumAuxEquipSlots { get; private set; }

		public int NumArtifactSlots { get; private set; }

		public bool HasTurretSlot { get; private set; }
	
	    public ShipClass Class {get; private set;}
	    public Races? Race {get; private set;}
		public ItemQuality? Quality { get; private set; }
	
	#region Pools
		
			/// <summary>
			/// The Base values are written by LoadFromEditorData, some also by
			/// ModifyByFleetShipInfo, and are copied into the current stats at the start of every
			/// RecalcMainParameters.
			/// </summary>
			public float BaseHP { get; private set; }
			public float NPCCurrentHP { get; private set; }   // HP that NPC will have at the start of the battle.

			public float BaseAgility { get; private set; }
			public float BaseAttackPower { get; private set; }
			public float BasePowerGrid { get; private set; }
			public float BaseTurnRadius { get; private set; }
			public float BaseSpeed { get; set; }
			public float BaseGunCrit { get; set; }
			public int BaseDefenceBeltCapacity { get; set; }
			public int BaseCargoCapacity { get; set; }
			public float BaseAfterBattleRegenSpeed { get; set; }

		public float Speed { get; set; }
   	    /// <summary>
   	    /// Set by ModifyByFleetShipInfo when it changes speed, so that RecalcMainParameters uses
   	    /// BaseSpeed instead of the engine's speed.
   	    /// </summary>
   	    public bool IsEngineIgnoredInSpeed { get; set; }
		public float MaxHP { get; set; }

  		private bool isDamagedEffect;
		public float HP
		{
			get => hp;

			set
			{
                // A negative result is clamped to 0, so overkill damage also reaches Die.
                if (hp != value) hp = value;
				if (hp < 0) hp = 0;

			    // Die sets HP to a tiny positive value, which re-enters this setter once; that
			    // value is not zero, so Die is not called again.
			    if (hp == 0) Die();
				// The effect switches on when HP drops below 25% of MaxHP and off when it rises
				// above it; at exactly 25% it keeps its state. isDamagedEffect changes even when
				// there is no VisualShip.
				if (!isDamagedEffect && hp / MaxHP < MinHPInPercents) { if (Context.VisualShip != null) Context.VisualShip.DamageEngineEffect(true); isDamagedEffect = true; }
				if ( isDamagedEffect && hp / MaxHP > MinHPInPercents) { if (Context.VisualShip != null) Context.VisualShip.DamageEngineEffect(false);  isDamagedEffect = false; }
			}
		}
		public bool IsLowHP { get { return HP / MaxHP < MinHPInPercents; } }
		/// <summary>
		/// HP at 10% of MaxHP gives 1 - 0.4 = 0.6, and HP 0 gives 1; at or above 25% the result is
		/// 0 or negative.
		/// </summary>
		public float LowHPFactor { get { return 1f - HP/MaxHP/MinHPInPercents; } }

		public float PowerGrid { get; set; }
		/// <summary>
		/// Summed over the slot items on every read, so it follows equipment changes without a
		/// recalculation.
		/// </summary>
		public float PowerGridConsumed => ItemsInSlots.Items.Sum(a => a.PowerGridConsumption);

		public float Agility { get; set; }
		
		public float AttackPower { get; set; }
	   
        public float ShieldPower { get; set; }
    
        public float ShieldGunAbsorbChance { get; set; }

        public float ShieldRocketAbsorbChance { get; set; }
		
		public float GunCrit { get; set; }
		
		public float GunHitChance { get; set; }
		
		public float EcmProbability { get; set; }
		
		public float TurnRadius { get; private set; }

		public float RollTime { get; private set; }

		public float RollAngle { get; private set; }

	#endregion
	
	#region Battle
		
		/// <summary>
		/// Chance that an attack on this ship lands: Agility 200 with AgilityPointsPerPercent 10 is
		/// 20%, which gives 0.8. Attack multiplies it by the attacker's base hit chance.
		/// </summary>
		public float HitChance { get { return 1f - Agility / BattleSettings.S.AgilityPointsPerPercent * 0.01f; } }
		/// <summary>
		/// GunCrit 50 with CritPointsPerPercent 5 is 10%, which gives 0.1.
		/// </summary>
		public float GunCriticalHitChance { get { return GunCrit / BattleSettings.S.CritPointsPerPercent * 0.01f; } }
		/// <summary>
		/// AttackPower is a percent, so 120 gives 1.2.
		/// </summary>
		public float AttackPowerMultiplier { get { return AttackPower * 0.01f; } }
		
		public bool IsNameOverriden { get; private set; }

		public string Name { get; private set; }

		public string Description { get; private set; }
		
		public float FuelCapacity { get; private set; }

		public float FuelRegenTime { get; set; }
		
		public List<NPCAbilityWithChance> NPCAbilities { get; private set; }
		
		public float MagicDamageMultiplier { get; set; }
		
		public int HyperJumpDistance { get; set; }
		
		public bool AutoGatherMining { get; set; }
		
		public bool AutoGatherFreeSpace { get; set; }
		
		public int DotDurationBonus { get; set; }
		
		public int DebuffDurationBonus { get; set; }
		
		public float DotProbabilityBonus { get; set; }
		
		public float DebuffProbabilityBonus { get; set; }
		
		public EffectTypes? DebuffReplaceEffect { get; set; }

		public float AbilityDamageBonus { get; set; }
	
        public float AbilityDamageMultiplier { get; set; }
	
        public float DamageMultiplier { get; set; }
	
	    public bool GunManouerIgnoreBuff { get; set; }
	    
	    public float EveryShotDamageBonus { get; set; }
	    
	    public float EnergyReturnAfterAbilityUsePercent { get; set; }
	
		public float MiningPower { get; set; }

		public float MiningAreaMultiplier { get; set; }
		
		public float MiningSpeedMultiplier { get; set; }

		public float AlphaEnergyAbilityMultiplier { get; set; }

		public float AfterburnSpeedBonus { get; set; }

		public float RocketManouverBonus { get; set; }

		public float VolleyedAttackPowerMultiplier { get; set; }

		public float AimedShootedCritChanceIncrease { get; set; }

	#endregion

	#region Flags

        public bool IsShieldEnabled { get; set; }

		/// <summary>
		/// Needs both a present shield item and the flag, which RecalcMainParameters resets to true
		/// before effects run.
		/// </summary>
		public bool IsShieldActive { get { return ItemsInSlots.Shield.IsPresent() && IsShieldEnabled; } }

        public bool IsShipStunned { get; set; }
	
	#endregion

    public string Icon { get; private set; }

	#endregion

	#region Shortcuts
		
		public bool HasLauncher { get { return (ItemsInSlots as PlayerShipSlotInventory).Launcher != null; } }
	
    /// <summary>
    /// The setting is a percent of MaxHP: with 30, a ship with MaxHP 200 counts as wounded below 60
    /// HP.
    /// </summary>
    public bool IsWounded { get { return HP < MaxHP * Data.EditorParsedData.S.Settings["dontAttackWhileLessDurability"].Value<float>() * 0.01f; } }

    public float AfterBattleRegenSpeed { get; set; }

		/// <summary>
		/// An NPC ship only has an orb through a PvpEnemyAI whose orb bag is not empty. A player
		/// ship needs a chosen orb ID, the orb toggle on and a matching stack in the inventory;
		/// otherwise the result is null.
		/// </summary>
		internal BattleOrb ActiveOrb
		{
			get
			{
				var playerContext = Context as PlayerContext;

				if (playerContext == null)
				{
					var aiFull = Context.BattleShip.AI as PvpEnemyAI;
					return aiFull != null && aiFull.BattleOrb != null && aiFull.BattleOrb.Bag.Amount > 0 ? aiFull.BattleOrb : null;
				}

				if (playerContext.ChosenBattleOrbID == null || !playerContext.IsBattleOrbEnabled) return null;

				return Context
				  .Inventory
				  .GetStacksOfType<BattleOrb>()
				  .FirstOrDefault(a => a.BaseItem.TemplateID == (playerContext as PlayerContext).ChosenBattleOrbID)?.Item;
			}
		}

		/// <summary>
		/// Non-player ships take the first Drill among all item references, so at least one must
		/// exist or First throws.
		/// </summary>
		internal Drill Drill { get { return Context is PlayerContext ? (ItemsInSlots as PlayerShipSlotInventory).Drill : ItemUtility.ItemReferences.Values.OfType<Drill>().First(); } }

		internal MicroWarpDrive MicroWarpDrive { get { return (ItemsInSlots as PlayerShipSlotInventory).Afterburner; } }
#endregion
		
	#region Result
	
		/// <summary>
		/// Rebuilt from BaseCargoCapacity plus effects; for player ships it becomes the inventory's
		/// MaxBagsCount.
		/// </summary>
		public int CargoCapacity {get; set;}
		
	#endregion

    #endregion
    
    #region Methods
			
    /// <summary>
    /// Chance is a fraction: LoadFromEditorData converts template percents, and
    /// GiveWeaponAbilitiesToNPC uses 1/3 for each ability.
    /// </summary>
    public class NPCAbilityWithChance { public AbilityTypes Ability; public int SubLevel; public float Chance; }
	
    /// <summary>
    /// Used by JSON deserialization; Context stays unset until OnDeserialized runs.
    /// </summary>
    [JsonConstructor]
    public Ship()
    {

	}
	
    /// <summary>
    /// The context type fixes the slot inventory class; ModifyByFleetShipInfo and
    /// ModifyByPvpShipInfo cast it to the NPC class.
    /// </summary>
    public Ship(CommonContext context)
    {
        Context = context;

        if (context is PlayerContext)
            ItemsInSlots = new PlayerShipSlotInventory(this);
        else
            ItemsInSlots = new NPCShipSlotInventory(this);
	}
    
    /// <summary>
    /// Deserialized ships are attached to the player context. The slot inventory gets its
    /// back-reference before LoadFromEditorData, whose final RecalcMainParameters reads the slots.
    /// Passing true keeps the saved TemplateID and slot contents, and because the context is a
    /// player one, ResetPools then sets HP to MaxHP.
    /// </summary>
    [OnDeserialized]
    public void OnDeserialized(StreamingContext context)
    {
        Context = PlayerContext.S;

	ItemsInSlots.Ship = this;

        LoadFromEditorData(Data.EditorParsedData.S.Ships[TemplateID.ToString()], true);

        ResetPools();
	}
    
    /// <summary>
    /// Leaves Context null. RecalcMainParameters checks for a null Context, and LoadFromEditorData
    /// then loads default slots from the template.
    /// </summary>
    public static Ship CreateWithoutContext()
    {
        var result = new Ship();
        result.ItemsInSlots = new NPCShipSlotInventory(result);
        return result;
    }
	
    #endregion    
}
