/*
 * Runs a ship's stat pipeline, timed regeneration and combat arithmetic. LoadFromEditorData reads
 * a template into base values. RecalcMainParameters rebuilds current stats from those bases plus
 * armor, fuel tank and every ShipParameterEffect it gathers, and the Modify methods change bases
 * or equipment before recalculating. In battle, Attack is called on the target ship to roll dodge,
 * critical hit and shield outcome into an AttackResult, and Damage then applies that result to HP,
 * gives energy to the attacker and records PvP stats. UpdateTo regenerates fuel and out-of-battle
 * HP from the time elapsed since lastUpdated, and FastSave writes the saved members under their
 * JSON names.
 */
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Data;
using Items;
using System.Linq;

[JsonObject(MemberSerialization.OptIn)]
public partial class Ship : ICanBeLoadedFromEditorData, IHasShipSlotInfo, IFastSaveLoad
{
    #region Properties
    
    #region Non-Serializable

    // current status
    private bool isCargoOverloaded;

    /// <summary>
    /// The template level, which Level returns for non-player contexts.
    /// </summary>
    private int level;

    #endregion

    #region Serializable

    /// <summary>
    /// Null until the first UpdateTo or ResetLastUpdated; it is saved, so elapsed time is measured
    /// from the stored moment after loading.
    /// </summary>
    [JsonProperty]
    private DateTime? lastUpdated;

    /// <summary>
    /// Backing field of the HP property.
    /// </summary>
    [JsonProperty]
    private float hp;

    #endregion

    #endregion

    #region Methods

    public void ResetPools()
    {
        // An NPC starts at the template's current-HP value when that value is non-zero; every
        // other ship starts at full HP.
        if (Context is NPCContext && NPCCurrentHP != 0)
            HP = NPCCurrentHP;
        else
            HP = MaxHP;
    }

    public void RecalcMainParameters(bool isInitial = false, bool recalcHPByPercent = true)
    {
        // Kept so HP can be rescaled at the end; it stays 0 on the initial pass, which also skips
        // the rescale.
        float previousMaxHP = 0;
        if (!isInitial)
            previousMaxHP = MaxHP;

        // Every derived stat is reset to its base or neutral value first, so the effects applied
        // below never pile up over repeated recalculations.
        AutoGatherMining = false;
        AutoGatherFreeSpace = false;
        AfterBattleRegenSpeed = BaseAfterBattleRegenSpeed;
        CargoCapacity = BaseCargoCapacity;
        GunCrit = BaseGunCrit;
        PowerGrid = BasePowerGrid;
        AttackPower = BaseAttackPower;
        ShieldPower = 0;
        ShieldGunAbsorbChance = ShieldRocketAbsorbChance = 0;
        GunHitChance = 1;
        MaxHP = BaseHP;
        FuelCapacity = 0;
        FuelRegenTime = 0;
        EcmProbability = 0;
        EveryShotDamageBonus = 0;
        DamageMultiplier = 1;
        AbilityDamageBonus = 0;
        AbilityDamageMultiplier = 1;
        GunManouerIgnoreBuff = false;
        AfterburnSpeedBonus = 0;
        MiningPower = 1;
        MiningAreaMultiplier = 1;
        MiningSpeedMultiplier = 1;
        EnergyReturnAfterAbilityUsePercent = 0;
        MagicDamageMultiplier = 1;
        IsShieldEnabled = true;
        IsShipStunned = false;
        HyperJumpDistance = 0;
        Agility = BaseAgility;
        // The engine's speed is used unless a fleet-info speed change set IsEngineIgnoredInSpeed.
        Speed = Useful.IsPresent(ItemsInSlots.Engine) && !IsEngineIgnoredInSpeed ? ItemsInSlots.Engine.Speed : BaseSpeed;
        TurnRadius = BaseTurnRadius;
        DotDurationBonus = 0;
        DebuffDurationBonus = 0;
        DotProbabilityBonus = 0;
        DebuffProbabilityBonus = 0;
        DebuffReplaceEffect = null;
        VolleyedAttackPowerMultiplier = 1;
        AimedShootedCritChanceIncrease = 0;
        RocketManouverBonus = 0;

        if (Useful.IsPresent(ItemsInSlots.Armor))
            MaxHP += ItemsInSlots.Armor.HP;

        if (Useful.IsPresent(ItemsInSlots.FuelTank))
        {
            FuelCapacity = ItemsInSlots.FuelTank.FuelCapacity;
            FuelRegenTime = ItemsInSlots.FuelTank.FuelRegen;
        }

        // Effects are gathered from equipped items, player artifacts, battle buffs, ability, orb,
        // boss and permanent battle effects, and mining consumables.
        var effects = new List<ShipParameterEffect>();

        foreach (var item in ItemsInSlots.Items.Where(a => Useful.IsPresent(a)))
            effects.AddRange(item.Effects);

        if (Context is PlayerContext)
        {
            var artifactBuffs = ((PlayerContext)Context).ArtifactBuffs;
            if (artifactBuffs != null)
                effects.AddRange(artifactBuffs.Effects);
        }

        if (Context != null && Context.BattleShip != null)
        {
            effects.AddRange(Context.BattleShip.Buffs.Effects.OfType<ShipParameterEffect>());
            effects.AddRange(Context.BattleShip.AbilityUsingEffects.OfType<ShipParameterEffect>());
            effects.AddRange(Context.BattleShip.OrbEffects);
            effects.AddRange(Context.BattleShip.BossAIEffects);
            effects.AddRange(Context.BattleShip.PermanentBattleEffects);
        }

        var playerContext = Context as PlayerContext;
        if (playerContext != null && playerContext.MiningShip != null)
            effects.AddRange(playerContext.MiningShip.ConsumablesEffects);

        // Sorted by Type, so the order of application depends on the effect type, not on its
        // source; OrderBy is stable, so effects of equal Type keep the order in which they were
        // gathered.
        foreach (var effect in effects.OrderBy(a => a.Type))
            effect.Apply(this);

        if (Context is PlayerContext)
        {
            // The first aux item that names a replacement model wins; otherwise the template model
            // is restored.
            var modelChanger = ((PlayerShipSlotInventory)ItemsInSlots).AuxEquipmentInSlots.FirstOrDefault(a => a != null && !string.IsNullOrEmpty(a.ChangesShipModelTo));
            GraphicsModel = modelChanger != null ? modelChanger.ChangesShipModelTo : BaseGraphicsModel;
        }
        else if (Context is NPCContext)
        {
            var modelChanger = ((NPCShipSlotInventory)ItemsInSlots).AuxEquipmentInSlots.FirstOrDefault(a => a != null && !string.IsNullOrEmpty(a.ChangesShipModelTo));
            GraphicsModel = modelChanger != null ? modelChanger.ChangesShipModelTo : BaseGraphicsModel;
        }

        // Keeps the HP percentage: HP 100 of 200 becomes 150 when MaxHP becomes 300. This must run
        // after the effects so that MaxHP is final.
        if (!isInitial && recalcHPByPercent)
            HP *= MaxHP / previousMaxHP;

        // The shield field visual follows IsShieldEnabled only while the battle screen is shown.
        if (Context != null && Context.VisualShip != null && PlayerContext.S.CurrentScreen == GameScreen.Battle)
            Context.VisualShip.IsShieldFieldEnabled = IsShieldEnabled;

        // Blocked slots are refreshed before the power-grid check, and CapEquipmentToPowerGrid may
        // then unequip items.
        if (Context is PlayerContext)
        {
            ((PlayerShipSlotInventory)ItemsInSlots).InitBlockedSlots();
            CapEquipmentToPowerGrid();

            if (!isInitial)
            {
                // The belt capacity follows only the base value, and any contents above it are
                // trimmed.
                PlayerContext.S.DefenceBelt.Capacity = BaseDefenceBeltCapacity;
                PlayerContext.S.DefenceBelt.CapToCapacity();
            }

            if (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace)
                PlayerContext.S.FreeSpacePlayer.ShipParametersChanged();
            else if (PlayerContext.S.CurrentScreen == GameScreen.Mining)
                MiningInstance.S.ShipParametersChanged();
        }

        // Player inventories are bounded by cargo capacity; NPC inventories are unbounded.
        if (Context != null)
        {
            if (Context is PlayerContext)
                Context.Inventory.MaxBagsCount = CargoCapacity;
            else
                Context.Inventory.MaxBagsCount = int.MaxValue;
        }
    }

    public void LogInfo()
    {
        Log.Print(string.Format(Name + " > HP: {0}, AP: {1}, Crit: {2}, Agility: {3}", MaxHP, AttackPower, GunCrit, Agility));
    }

    public void ModifyByFleetShipInfo(FleetShipInfo info)
    {
        // Records whether speed was changed, so RecalcMainParameters uses BaseSpeed instead of the
        // engine.
        bool speedOverriden = false;

        if (!string.IsNullOrEmpty(info.Name))
        {
            Name = info.Name;
            IsNameOverriden = true;
        }

        // NpcShip values are absolutes that replace a base when positive. NpcShipRelative values
        // are percent changes: HP 50 on BaseHP 200 gives 300, and -25 gives 150.
        if (info.Type == FleetShipInfoTypes.NpcShip)
        {
            if (info.HP > 0) BaseHP = info.HP;
            if (info.AttackPower > 0) BaseAttackPower = info.AttackPower;
            if (info.Speed > 0)
            {
                BaseSpeed = info.Speed;
                speedOverriden = true;
            }
            if (info.Agility > 0) BaseAgility = info.Agility;
            if (info.Crit > 0) BaseGunCrit = info.Crit;
        }
        else if (info.Type == FleetShipInfoTypes.NpcShipRelative)
        {
            if (info.HP != 0) BaseHP *= 1f + info.HP * 0.01f;
            if (info.AttackPower != 0) BaseAttackPower *= 1f + info.AttackPower * 0.01f;
            if (info.Speed != 0)
            {
                BaseSpeed *= 1f + info.Speed * 0.01f;
                speedOverriden = true;
            }
            if (info.Agility != 0) BaseAgility *= 1f + info.Agility * 0.01f;
            if (info.Crit != 0) BaseGunCrit *= 1f + info.Crit * 0.01f;
        }

        // Reset to false when no speed change is given, so an earlier change does not persist.
        IsEngineIgnoredInSpeed = speedOverriden;

        ((NPCShipSlotInventory)ItemsInSlots).AddEquipFromFleetShip(info);

        if (info.IsShieldDisabled)
            ((NPCShipSlotInventory)ItemsInSlots).RemoveShield();

        // Trims the first rocket stack down to RocketVolleyCount: with 30 rockets and a count of
        // 10, 20 are removed; a smaller stack is left as it is.
        if (info.RocketVolleyCount != 0)
        {
            var rockets = Context.Inventory.GetStacksOfType<Rocket>().FirstOrDefault();
            if (rockets != null && rockets.Amount > info.RocketVolleyCount)
                rockets.Remove(rockets.Amount - info.RocketVolleyCount);
        }

        // This is not the initial pass, so HP is rescaled in proportion to the new MaxHP.
        RecalcMainParameters();
    }

    public void ModifyByPvpShipInfo(PvpShipInfo pvpShipInfo, bool shouldBeStrong = false, int level = 0)
    {
        // Both slots and cargo are cleared, so the PvP loadout fully replaces the previous one.
        var inventory = (NPCShipSlotInventory)ItemsInSlots;
        inventory.Clear();
        Context.Inventory.ClearItems();

        // Equipment enters with amount 1. Belt items pair BeltIDs with BeltAmounts by index, so
        // BeltAmounts needs at least as many entries.
        inventory.AddItemsFromList(pvpShipInfo.EquipmentIDs.Select(eid => new ItemIDAndAmount(eid, 1))
            .Concat(pvpShipInfo.BeltIDs.Select((bid, i) => new ItemIDAndAmount(bid, pvpShipInfo.BeltAmounts[i])))
            .ToList());

        if (shouldBeStrong)
        {
            // The strong variant first adds two fixed item stacks of 1000 each.
            inventory.AddItemsFromList(new List<ItemIDAndAmount> { new ItemIDAndAmount(2584, 1000), new ItemIDAndAmount(2578, 1000) });

            // Free belt space is the base belt capacity minus all equipment units now in cargo:
            // capacity 6 with 4 units leaves 2, filled with one item picked by level tier (22 and
            // up, 14 and up, 6 and up). Below level 6, or with no free space, nothing is added.
            int equipmentAmount = Context.Inventory.Items.Where(b => b.Group == ItemGroup.Equipment).Sum(b => b.Amount);
            int freeBeltSpace = BaseDefenceBeltCapacity - equipmentAmount;

            if (freeBeltSpace > 0)
            {
                if (level >= 22)
                    inventory.AddItemsFromList(new List<ItemIDAndAmount> { new ItemIDAndAmount(521, freeBeltSpace) });
                else if (level >= 14)
                    inventory.AddItemsFromList(new List<ItemIDAndAmount> { new ItemIDAndAmount(5559, freeBeltSpace) });
                else if (level >= 6)
                    inventory.AddItemsFromList(new List<ItemIDAndAmount> { new ItemIDAndAmount(518, freeBeltSpace) });
            }
        }

        RecalcMainParameters();
    }

    public void GiveWeaponAbilitiesToNPC(bool addEvenIfOtherAbilitiesArePresent = false)
    {
        // Does nothing when the template already gave abilities, unless forced, or when there is
        // no turret; forcing appends to the list rather than replacing it.
        if (NPCAbilities.Count != 0 && !addEvenIfOtherAbilitiesArePresent) return;
        if (ItemsInSlots.Turret == null) return;

        // Each listed gun class adds its three abilities at a 1/3 chance each; any other class
        // adds none.
        switch (ItemsInSlots.Turret.Class)
        {
            case GunClass.Laser:
                NPCAbilities.Add(new NPCAbilityWithChance { Ability = AbilityTypes.VolleyRed, Chance = 1f / 3 });
                NPCAbilities.Add(new NPCAbilityWithChance { Ability = AbilityTypes.SalvoRed, Chance = 1f / 3 });
                NPCAbilities.Add(new NPCAbilityWithChance { Ability = AbilityTypes.AimedShootRed, Chance = 1f / 3 });
                break;
            case GunClass.Graser:
                NPCAbilities.Add(new NPCAbilityWithChance { Ability = AbilityTypes.VolleyBlue, Chance = 1f / 3 });
                NPCAbilities.Add(new NPCAbilityWithChance { Ability = AbilityTypes.SalvoBlue, Chance = 1f / 3 });
                NPCAbilities.Add(new NPCAbilityWithChance { Ability = AbilityTypes.AimedShootBlue, Chance = 1f / 3 });
                break;
            case GunClass.Projector:
                NPCAbilities.Add(new NPCAbilityWithChance { Ability = AbilityTypes.VolleyGreen, Chance = 1f / 3 });
                NPCAbilities.Add(new NPCAbilityWithChance { Ability = AbilityTypes.SalvoGreen, Chance = 1f / 3 });
                NPCAbilities.Add(new NPCAbilityWithChance { Ability = AbilityTypes.AimedShootGreen, Chance = 1f / 3 });
                break;
        }
    }

    public void Update()
    {
        UpdateTo(DateTime.UtcNow);
    }

    public void UpdateTo(DateTime time)
    {
        // The first call only records the time, so no regeneration is credited for time before
        // tracking started.
        if (!lastUpdated.HasValue)
        {
            lastUpdated = time;
            return;
        }

        // Clamped at zero, so a time earlier than lastUpdated gives no negative regeneration.
        double secondsPassed = Math.Max(0d, (time - lastUpdated.Value).TotalSeconds);

        if (PlayerContext.S.FuelLevel < FuelCapacity && !PlayerContext.S.FuelRegenDisabled)
        {
            int previousFuel = (int)PlayerContext.S.FuelLevel;
            // One fuel unit is gained per FuelRegenTime seconds, capped at FuelCapacity:
            // FuelRegenTime 60 and 90 seconds add 1.5.
            PlayerContext.S.FuelLevel = Mathf.Min(FuelCapacity, (float)(PlayerContext.S.FuelLevel + secondsPassed / FuelRegenTime));

            // The galaxy view is refreshed only when the whole-unit fuel count changes.
            if ((int)PlayerContext.S.FuelLevel != previousFuel && WindowManager.IsOnTop<GalaxyWindow>())
                GalaxyView.S.CurrentPlanet.OnSelectionCompleted();
        }

        if (PlayerContext.S.CurrentScreen != GameScreen.Battle)
        {
            // After a lost battle, regeneration slows by the configured percent: 50 gives a factor
            // of 1/1.5, about 0.67.
            float regenFactor = PlayerContext.S.LostPreviousBattle ? 1f / (1f + BattleSettings.S.RegenTimeAfterDeathAddPercent * 0.01f) : 1f;
            // HP rises by seconds times AfterBattleRegenSpeed times the factor, capped at MaxHP;
            // during battle nothing regenerates.
            HP = Mathf.Min(MaxHP, (float)(HP + secondsPassed * AfterBattleRegenSpeed * regenFactor));
        }

        // The clock always advances, even when nothing regenerated, so skipped periods are never
        // credited later.
        lastUpdated = time;
    }

    public void Die()
    {
        // The engine damage effect is switched off before death is handled.
        if (isDamagedEffect)
        {
            Context.VisualShip.DamageEngineEffect(false);
            isDamagedEffect = false;
        }

        // Death is passed to the battle or mining ship according to the current screen.
        if (PlayerContext.S.CurrentScreen == GameScreen.Battle)
            Context.BattleShip.Die();
        else if (PlayerContext.S.CurrentScreen == GameScreen.Mining)
            PlayerContext.S.MiningShip.Die();

        // Leaves a tiny positive HP rather than zero; the HP setter then does not call Die again.
        HP = 1e-06f;
    }

    public AttackResult Attack(DamageType type, float baseHitChance, float critChance, float damage, AbilityStaticInfo ability = null, float alphaEnergyMultiplier = 0, bool cannotMiss = false, bool bypassesShield = false, float? critDamageModifier = null, float? percentFromCurrentHP = null)
    {
        var result = new AttackResult();
        result.DamageKind = AttackResult.DamageKinds.Normal;

        // While the battle is finalizing, every attack resolves as a zero-damage dodge.
        if (BattleInstance.S.isBattleFinalizing)
        {
            result.DamageKind = AttackResult.DamageKinds.Dodge;
            damage = 0;
        }
        else if (percentFromCurrentHP.HasValue)
        {
            // The attack lands when a uniform roll is at most baseHitChance times HitChance, so
            // 0.9 and 0.8 land 72% of the time; cannotMiss skips the roll.
            if (!cannotMiss && UnityEngine.Random.value > baseHitChance * HitChance)
            {
                result.DamageKind = AttackResult.DamageKinds.Dodge;
                damage = 0;
            }
            else
            {
                result.DamageKind = AttackResult.DamageKinds.Critical;
                // Percent-of-current-HP attacks are marked critical and skip both the crit roll
                // and all shield handling: 0.2 on 150 HP deals 30.
                damage = HP * percentFromCurrentHP.Value;
            }
        }
        else
        {
            if (!cannotMiss && UnityEngine.Random.value > baseHitChance * HitChance)
            {
                result.DamageKind = AttackResult.DamageKinds.Dodge;
                damage = 0;
            }
            else if (UnityEngine.Random.value < critChance)
            {
                // The crit roll is separate from the hit roll; the multiplier comes from
                // critDamageModifier or else the global CriticalDamageMultiplier.
                result.DamageKind = AttackResult.DamageKinds.Critical;
                damage *= critDamageModifier.HasValue ? critDamageModifier.Value : BattleSettings.S.CriticalDamageMultiplier;
            }

            if (!bypassesShield)
            {
                // Each shield absorb roll applies only to its own damage type and zeroes the
                // damage.
                if (IsShieldActive && type == DamageType.Gun && UnityEngine.Random.value < ShieldGunAbsorbChance)
                {
                    result.DamageKind = AttackResult.DamageKinds.ShieldAbsorb;
                    damage = 0;
                }

                if (IsShieldActive && type == DamageType.Rocket && UnityEngine.Random.value < ShieldRocketAbsorbChance)
                {
                    result.DamageKind = AttackResult.DamageKinds.ShieldAbsorb;
                    damage = 0;
                }

                // Remaining damage is reduced by ShieldPower percent when the shield's defence
                // type covers this damage type: ShieldPower 30 keeps 70%, and 100 or more blocks
                // all of it. Dot and JediForce damage is never reduced.
                if (damage > 0 && IsShieldActive && type != DamageType.Dot && type != DamageType.JediForce)
                {
                    var defenceType = ItemsInSlots.Shield.DefenceType;
                    if (defenceType == Shield.DefenceTypes.All
                        || defenceType == Shield.DefenceTypes.Rockets && type == DamageType.Rocket
                        || defenceType == Shield.DefenceTypes.Guns && type == DamageType.Gun)
                    {
                        damage *= Math.Max(0f, 1f - ShieldPower * 0.01f);
                    }
                }
            }
        }

        // Applied on every path, including percent-of-HP attacks.
        if (type == DamageType.JediForce)
            damage *= MagicDamageMultiplier;

        result.Damage = damage;
        result.AlphaEnergyAdd = 0;
        result.DamageType = type;

        // Alpha energy is earned only by gun hits that land as Normal or Critical, never by dodged
        // or absorbed ones.
        if (alphaEnergyMultiplier > 0
            && (result.DamageKind == AttackResult.DamageKinds.Normal || result.DamageKind == AttackResult.DamageKinds.Critical)
            && result.DamageType == DamageType.Gun)
        {
            result.AlphaEnergyAdd = BattleSettings.S.BattleAlphaEnergyIncreaseOnHit.Value * alphaEnergyMultiplier * AlphaEnergyAbilityMultiplier;
        }

        if (BattleInstance.S != null && BattleInstance.S.IsPvpBattle && ability != null)
        {
            // Damage dealt to an enemy ship counts toward the player's stats, and the other way
            // round.
            var stats = Context.BattleShip.IsEnemy ? PlayerContext.S.Pvp.BattleStatsPlayer : PlayerContext.S.Pvp.BattleStatsEnemy;
            if (!stats.DamageDoneByAbilities.ContainsKey(ability.ID))
                stats.DamageDoneByAbilities[ability.ID] = 0;
            stats.DamageDoneByAbilities[ability.ID] += result.Damage;
        }

        return result;
    }

    public void Damage(AttackResult attackResult, CommonContext source)
    {
        // Ignored unless there is an active battle ship context and a battle instance.
        if (attackResult == null || Context == null || Context.BattleShip == null || BattleInstance.S == null) return;

        // Clamped so the recorded damage equals the HP actually lost: HP 40 and damage 100 record
        // 40 and bring HP to 0, so the setter calls Die.
        attackResult.Damage = Mathf.Min(HP, attackResult.Damage);
        HP -= attackResult.Damage;

        if (source != null)
            source.AccumulatedOnTurnEnergy += attackResult.AlphaEnergyAdd;

        if (PlayerContext.S.CurrentScreen == GameScreen.Battle)
            Context.BattleShip.ShowInScrollCombatText(attackResult);
        else if (PlayerContext.S.CurrentScreen == GameScreen.Mining)
            PlayerContext.S.VisualShip.ShowInScrollCombatText(attackResult, PlayerContext.S.MiningShip);

        // Landed critical gun hits produce energy for the attacker. A player attacker spawns
        // spheres on this ship when the setting allows it and the player has energy. Any other
        // attacker gets the spheres' energy at once, for example 3 spheres of 5 give 15, capped at
        // MaxEnergy.
        if (attackResult.DamageKind == AttackResult.DamageKinds.Critical && attackResult.DamageType == DamageType.Gun)
        {
            if (source is PlayerContext)
            {
                if ((bool)BattleSettings.S.EnergySpheresAppearCondition && BattleInstance.S.PlayerHasEnergy)
                    Context.BattleShip.SpawnEnergySpheres();
            }
            else
            {
                int spheresCount = Mathf.RoundToInt(BattleSettings.S.EnergySpheresSpawnCount.Value);
                float energy = 0;
                for (int i = 0; i < spheresCount; i++)
                    energy += BattleSettings.S.BattleAlphaEnergyInSphere.Value;

                if (BattleInstance.S != null && BattleInstance.S.IsPvpBattle)
                    PlayerContext.S.Pvp.PvpLog.AddEntry(new EnergySphereCatchedPvpLogEntry { ShipIndex = Context.BattleShip.Index, EnergyAmount = energy });

                source.Energy = Math.Min(source.MaxEnergy, source.Energy + energy);
            }
        }

        if (Context.BattleShip != null)
            Log.Info(Log.Subsystems.Battle, "Ship " + Context.BattleShip + " damaged by " + attackResult + ", hp: " + HP, false, false);

        // Totals go to the attacking side's stats, and critical and rocket damage are also counted
        // separately.
        if (BattleInstance.S.IsPvpBattle)
        {
            var stats = Context.BattleShip.IsEnemy ? PlayerContext.S.Pvp.BattleStatsPlayer : PlayerContext.S.Pvp.BattleStatsEnemy;
            stats.DamageDone += attackResult.Damage;

            if (attackResult.DamageKind == AttackResult.DamageKinds.Critical)
                stats.DamageDoneByCriticalHits += attackResult.Damage;

            if (attackResult.DamageType == DamageType.Rocket)
                stats.DamageDoneByRockets += attackResult.Damage;

            int shipIndex = Context.BattleShip.Index;
            PlayerContext.S.Pvp.PvpLog.AddEntry(new DamageReceivedPvpLogEntry { AttackResult = attackResult, ShipIndex = shipIndex });
        }
    }

    internal void RestoreStructure(int restoreAmount)
    {
        // Only missing HP is restored: MaxHP 100, HP 90 and amount 25 restore 10. The floating
        // text shows 25, while the healing stat adds 10.
        float restored = Math.Min(MaxHP - HP, restoreAmount);
        HP += restored;

        var visualShip = Context.VisualShip;
        if (visualShip != null)
        {
            visualShip.ShowInScrollCombatText(new AttackResult { DamageKind = AttackResult.DamageKinds.Heal, Damage = restoreAmount }, visualShip.NavigationObject);
            visualShip.RefillHPEffect();
        }

        if (BattleInstance.S != null && BattleInstance.S.IsPvpBattle)
        {
            // Healing counts toward this ship's own side, the opposite mapping from Damage.
            var stats = Context.BattleShip.IsEnemy ? PlayerContext.S.Pvp.BattleStatsEnemy : PlayerContext.S.Pvp.BattleStatsPlayer;
            stats.HealingDone += restored;
        }
    }

    internal void RestoreEnergy(int restoreAmount)
    {
        // Energy is capped at the context's MaxEnergy, while the floating text shows the requested
        // amount.
        Context.Energy = Math.Min(Context.Energy + restoreAmount, Context.MaxEnergy);

        var visualShip = Context.VisualShip;
        if (visualShip != null)
        {
            visualShip.ShowInScrollCombatText(new AttackResult { DamageKind = AttackResult.DamageKinds.RestoreEnergy, Damage = restoreAmount }, visualShip.NavigationObject);
            visualShip.RefillEnergyEffect();
        }
    }

    public void LoadFromEditorData(JToken t)
    {
        LoadFromEditorData(t, false);
    }

    private void LoadFromEditorData(JToken t, bool loadToModified)
    {
        // shortname takes priority over title. Fields read with Value and no default, such as
        // class, level, manoeuver, attackPower, rotateRadius and model, must be present.
        Name = t["shortname"] != null ? t["shortname"].Value<string>() : t["title"].Value<string>();
        Description = JsonExtensions.ValueDefaultIfNull<string>(t["description"]);
        Class = Useful.EnumParse<ShipClass>(t["class"].Value<string>());
        Race = Useful.TryEnumParse<Races>(JsonExtensions.ValueDefaultIfNull<string>(t["race"]));
        level = t["level"].Value<int>();
        Quality = Useful.TryEnumParse<ItemQuality>(t["quality"].Value<string>());

        Price = new List<Price>();
        // Price and repair cost are objects mapping a currency name to an integer amount; a
        // missing object leaves an empty list.
        var priceObject = (JObject)t["price"];
        if (priceObject != null)
        {
            foreach (var property in priceObject.Properties())
                Price.Add(new Price(Useful.EnumParse<Currency>(property.Name), property.Value.Value<int>()));
        }

        RepairCost = new List<Price>();
        var repairObject = (JObject)t["repear"];
        if (repairObject != null)
        {
            foreach (var property in repairObject.Properties())
                RepairCost.Add(new Price(Useful.EnumParse<Currency>(property.Name), property.Value.Value<int>()));
        }

        NumArtifactSlots = JsonExtensions.ValueDefaultIfNull<int>(t["numArtefacts"]);
        NumAuxEquipSlots = JsonExtensions.ValueDefaultIfNull<int>(t["numAddEquipment"]);

        // Durability is either an array of base HP and NPC starting HP, or a single number where a
        // missing or zero value falls back to 100.
        var durability = t["stats"]["durability"];
        var durabilityArray = durability as JArray;
        if (durabilityArray != null)
        {
            BaseHP = durabilityArray[0].Value<float>();
            NPCCurrentHP = durabilityArray[1].Value<float>();
        }
        else
        {
            BaseHP = JsonExtensions.ValueDefaultIfNullOrZero<float>(durability, 100f);
        }

        BaseCargoCapacity = JsonExtensions.ValueDefaultIfNull<int>(t["stats"]["capacity"]);
        BaseSpeed = JsonExtensions.ValueDefaultIfNull<float>(t["stats"]["speed"]);
        // The power grid starts unlimited, so CapEquipmentToPowerGrid only removes items if an
        // applied effect lowers PowerGrid.
        BasePowerGrid = int.MaxValue;
        BaseAgility = t["stats"]["manoeuver"].Value<float>();
        BaseAttackPower = t["stats"]["attackPower"].Value<float>();
        BaseTurnRadius = t["stats"]["rotateRadius"].Value<float>();
        RollTime = JsonExtensions.ValueDefaultIfNull<float>(t["stats"]["rollTime"]);
        RollAngle = JsonExtensions.ValueDefaultIfNull<float>(t["stats"]["rollAngle"]);
        // A missing or zero hpRegen means 20 HP per second of regeneration in UpdateTo, before
        // effects.
        BaseAfterBattleRegenSpeed = JsonExtensions.ValueDefaultIfNullOrZero<float>(t["stats"]["hpRegen"], 20f);
        BaseDefenceBeltCapacity = JsonExtensions.ValueDefaultIfNull<int>(t["stats"]["console"]);
        HasTurretSlot = JsonExtensions.ValueDefaultIfNull<bool>(t["hasTurret"]);

        // A zero roll time becomes 1.
        if (RollTime == 0)
            RollTime = 1;

        BaseGraphicsModel = GraphicsModel = t["model"].Value<string>();
        Icon = JsonExtensions.ValueDefaultIfNull<string>(t["icons"]);

        NPCAbilities = new List<NPCAbilityWithChance>();
        try
        {
            if (t["ability"] != null)
            {
                // Each ability entry is an array of ability id and chance percent, so a chance of
                // 25 becomes 0.25.
                NPCAbilities.AddRange(((JObject)t["ability"]).PropertyValues().Cast<JArray>().Select(a =>
                {
                    var abilityInfo = Data.EditorParsedData.S.Abilities[a[0].Value<int>()];
                    return new NPCAbilityWithChance { Ability = abilityInfo.Type, SubLevel = abilityInfo.SubLevel, Chance = a[1].Value<float>() * 0.01f };
                }));
            }
        }
        catch (Exception)
        {
            // A malformed ability list is logged instead of stopping the load.
            Log.Error("Wrong abilities: " + Name + " " + Level, false, false);
        }

        // When loadToModified is true, as in deserialization, the saved TemplateID and slot
        // contents are kept. Otherwise the template id is taken, and NPC or context-less ships get
        // the template's default equipment.
        if (!loadToModified)
        {
            TemplateID = t["id"].Value<int>();

            if (Context == null || Context is NPCContext)
                ((NPCShipSlotInventory)ItemsInSlots).LoadFromJson(t);
        }

        // This is the initial pass, so HP is not rescaled; OnDeserialized sets HP afterwards
        // through ResetPools.
        RecalcMainParameters(true);
    }

    public void CapEquipmentToPowerGrid()
    {
        // Removes the least awesome equipped items first, across slots 0 to 19, until consumption
        // fits the grid. With a grid of 100, consumption of 120 and a lowest item of 15, 105
        // remains, so the next item goes too. The cast limits this to player slot inventories.
        if (PowerGridConsumed <= PowerGrid) return;

        var slots = Enumerable.Range(0, 20)
            .Select(i => new { slotId = i, item = ((PlayerShipSlotInventory)ItemsInSlots)[i] })
            .Where(a => a.item != null)
            .OrderBy(a => a.item.Awesomeness);

        foreach (var slot in slots)
        {
            PlayerContext.S.RemoveItemFromShip(slot.slotId);
            if (PowerGridConsumed <= PowerGrid) return;
        }
    }

    public void ResetLastUpdated()
    {
        // Restarts the regeneration clock, so the next UpdateTo counts only time from now.
        lastUpdated = DateTime.UtcNow;
    }

    public void FastSave(JsonWriter writer, JsonSerializer serializer)
    {
        // The property names match the saved members, including the private lastUpdated and hp
        // fields, so FastLoad can read them back with Populate; the slot inventory must be a
        // PlayerShipSlotInventory.
        writer.WriteStartObject();
        writer.WritePropertyName("LossesLeftTillBattleEquipmentBreaks");
        writer.WriteValue(LossesLeftTillBattleEquipmentBreaks);
        writer.WritePropertyName("MiningMissesLeftTillDrillBreaks");
        writer.WriteValue(MiningMissesLeftTillDrillBreaks);
        writer.WritePropertyName("lastUpdated");
        serializer.Serialize(writer, lastUpdated);
        writer.WritePropertyName("hp");
        writer.WriteValue(hp);
        writer.WritePropertyName("ItemsInSlots");
        ((PlayerShipSlotInventory)ItemsInSlots).FastSave(writer, serializer);
        writer.WritePropertyName("TemplateID");
        writer.WriteValue(TemplateID);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Reads what FastSave wrote, like a normal deserialization of the JsonProperty members.
    /// </summary>
    public void FastLoad(JsonReader reader, JsonSerializer serializer)
    {
        serializer.Populate(reader, this);
    }

    /// <summary>
    /// Default equipment of a ship template: "items" maps numbers to [item template id, amount]
    /// pairs; a ship without it has none.
    /// </summary>
    public static List<ItemIDAndAmount> GetEquipFromShip(JToken t)
    {
        var items = t["items"] as JObject;
        if (items == null)
            return new List<ItemIDAndAmount>();
        return items.PropertyValues().Select(a => new ItemIDAndAmount(a[0].Value<int>(), a[1].Value<int>())).ToList();
    }

    #endregion
}
