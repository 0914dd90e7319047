/*
 * Abilities are built from static ability data. Create maps each ability type to one of several
 * subclasses, and each ability holds the static record for its type and sublevel plus the context
 * of the ship using it. The expected sequence is CanUse, which checks phase, energy and target,
 * then Use, then OnEnded. Use snapshots the target, adds using and orb effects, recalculates ship
 * parameters, charges energy, plays the effect and records the move; OnEnded clears those effects
 * and recalculates again. Subclasses call TryApplyAbilityDebuffOnTarget to roll a weighted debuff
 * onto a ship. AbilityComparer orders static records by level, then sublevel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class Ability
{
    

    public AbilityStaticInfo I { get; private set; }
    public CommonContext Context { get; private set; }

    public Ability(CommonContext ctx, AbilityTypes type, int subLevel)
    {
        Context = ctx;
        // First throws when no record has this type and sublevel. When several records match, the
        // first in Abilities.Values enumeration order is taken.
        I = Data.EditorParsedData.S.Abilities.Values.First(a => a.Type == type && a.SubLevel == subLevel);
    }

    public static Ability Create(CommonContext ctx, int abilId)
    {
        var aInfo = Data.EditorParsedData.S.Abilities[abilId];
        return Create(ctx, aInfo.Type, aInfo.SubLevel);
    }

    public static Ability Create(CommonContext ctx, AbilityTypes type, int sublevel)
    {
        // Colored and tutorial variants share one class, so only type and sublevel distinguish
        // them. Any type not listed throws ArgumentException.
        switch (type) {
            case AbilityTypes.VolleyRed:
            case AbilityTypes.VolleyGreen:
            case AbilityTypes.VolleyBlue:
            case AbilityTypes.VolleyTutorial:
            case AbilityTypes.SalvoRed:
            case AbilityTypes.SalvoGreen:
            case AbilityTypes.SalvoBlue:
            case AbilityTypes.SalvoTutorial:
            case AbilityTypes.AimedShootRed:
            case AbilityTypes.AimedShootGreen:
            case AbilityTypes.AimedShootBlue:
            case AbilityTypes.AimedShootTutorial:
                return new AttackAbility(ctx, type, sublevel);
            case AbilityTypes.FirePulse:
            case AbilityTypes.Retaliation:
            case AbilityTypes.TelekineticThrow:
            case AbilityTypes.ShockWave:
                return new JediAbility(ctx, type, sublevel);
            case AbilityTypes.HeatBlast:
            case AbilityTypes.Ravage:
                return new DoubleFireballAbility(ctx, type, sublevel);
            case AbilityTypes.Discharge:
            case AbilityTypes.ChainLightning:
            case AbilityTypes.LightningStorm:
                return new ChainLightningAbility(ctx, type, sublevel);
            case AbilityTypes.Rupture:
            case AbilityTypes.DoubleVolley:
            case AbilityTypes.Barrage:
                return new ComboAbility(ctx, type, sublevel);
            default:
                throw new ArgumentException("WTF");
        }
    }

    //Test whether the context can use the ability 
    public virtual CanUseStatus CanUse()
    {
        CanUseStatus status = new CanUseStatus();

        // The checks run in a fixed order and the first failure is returned: phase, then energy,
        // then target. On the mining screen, only one move per phase is allowed.
        if (PlayerContext.S.CurrentScreen == GameScreen.Battle && !BattleInstance.S.CanContextAct(Context) ||
            PlayerContext.S.CurrentScreen == GameScreen.Mining && MiningInstance.S.MadePhaseMove) {
            status.Type = CanUseStatus.SType.WrongPhase;
            return status;
        }

        // Energy is checked only for the player and for PvP-controlled enemies; other AI ships can
        // always afford abilities. A zero cost never blocks.
        if (Context is PlayerContext  || Context.BattleShip.AI is PvpEnemyAI) {
            if (I.EnergyCostOnUse > 0 && Context.Energy < I.EnergyCostOnUse) {
                status.Type = CanUseStatus.SType.NotEnoughEnergy;
                return status;
            }
        }

        // In battle the target must be alive, and the player's target must also be an enemy.
        if (PlayerContext.S.CurrentScreen == GameScreen.Battle && Useful.IsNullOrDead(Context.BattleShip.Target) ||
            Context is PlayerContext && !Context.BattleShip.Target.IsEnemy) {
            return new CanUseStatus() {Type = CanUseStatus.SType.NoTarget};
        }

        status.Type = CanUseStatus.SType.CanUse;
        return status;
    }

    /// <summary>
    /// Snapshot of the ship's target taken in Use, for subclasses to act on.
    /// </summary>
    protected BattleShip target;

    public virtual void Use()
    {
        Log.Info(Log.Subsystems.Battle, Context + " used ability " + I, false, false);
        target = Context.BattleShip.Target;
        
        // Use appends these effects on every call and only OnEnded clears them, so each Use must
        // be paired with an OnEnded.
        Context.BattleShip.AbilityUsingEffects.AddRange(I.EffectsWhileUsing);
        if (Context.Ship.ActiveOrb != null)
        {
            Context.BattleShip.OrbEffects.AddRange(Context.Ship.ActiveOrb.Effects);
        }

        Context.Ship.RecalcMainParameters(false, true);
        


        //energy cost depends on the Ship, so apply it after recalculating Ship params
        if (Context is PlayerContext || Context.BattleShip.AI is PvpEnemyAI) {
            // For example, a cost of 20 with EnergyReturnAfterAbilityUsePercent 25 takes 20 × 0.75
            // = 15 energy; a value of 100 makes the ability free.
            if (I.EnergyCostOnUse > 0) Context.Energy -= I.EnergyCostOnUse * (1f - Context.Ship.EnergyReturnAfterAbilityUsePercent * 0.01f);
        }

        //weapon-specific ability effect
        PlayEffect();

        // On the mining screen, setting MadePhaseMove makes further CanUse calls in this phase
        // return WrongPhase.
        if (PlayerContext.S.CurrentScreen == GameScreen.Battle) {
            Context.BattleShip.MadePhaseMove = true;
            Context.BattleShip.OnAbilityUsed(I);
        } else if (PlayerContext.S.CurrentScreen == GameScreen.Mining) {
            MiningInstance.S.MadePhaseMove = true;
        }

        // On the battle screen the stats object is cast to BattleStats; the cast throws if it
        // holds anything else.
        if (Context is PlayerContext && PlayerContext.S.CurrentScreen == GameScreen.Battle) {
            ((BattleStats)PlayerContext.S.LastBattleOrMiningStats).OnAbilityUsed(I.ID);
            EventsManager.S.AbilityUsedInBattle(BattleInstance.S.BattlingFleet.TemplateID, I.ID);
        }

        if (BattleInstance.S != null && BattleInstance.S.IsPvpBattle) {
            PlayerContext.S.Pvp.PvpLog.AddEntry(new AbilityUsedPvpLogEntry() {
                ShipIndex = Context.BattleShip.Index, AbilityID = I.ID
            });
        }
    }

    /// <summary>
    /// Reverses what Use added and recalculates the ship. The null guard lets this run after the
    /// ship is gone. For example, NextTurnAlphaEnergyGainMultiplier 30 sets the multiplier to 1.3.
    /// </summary>
    public virtual void OnEnded(bool isMissed)
    {
        if (Context != null && Context.BattleShip != null) {
            Context.BattleShip.AbilityUsingEffects.Clear();
            Context.BattleShip.OrbEffects.Clear();
            Context.Ship.RecalcMainParameters(false, true);
            Context.Ship.AlphaEnergyAbilityMultiplier = 1f + I.NextTurnAlphaEnergyGainMultiplier * 0.01f;
        }
    }

    protected virtual void PlayEffect()
    {
        Context.VisualShip.PlayEffectForAbility(this, null, Vector2.zero, null);
    }

    /// <summary>
    /// Picks at most one debuff. It keeps the buff blocks whose condition holds, takes one fitting
    /// buff from each, rolls once against the summed chance, and then picks a winner weighted by
    /// chance.
    /// </summary>
    protected void TryApplyAbilityDebuffOnTarget(BattleShip debuffTarget)
    {
        if (Useful.IsNullOrDead(debuffTarget))
            return;

        var activeBuffsWithChances =
            I.BuffsOnTarget.Where(a => a.Condition.Evaluate(Context)).ToArray();

        if (activeBuffsWithChances.Length == 0) return;

        var possibleBuffsWithChances = activeBuffsWithChances.Select(block =>
        {
            // Takes the first buff whose gun-class list is null or contains the turret's class;
            // First throws if none fits.
            var staticInfo = block.Buffs.Where(a => a.ApplicableGunsClasses == null
                || a.ApplicableGunsClasses.Contains(Context.Ship.ItemsInSlots.Turret.Class)).First();
            int durationBonus = 0;
            float chanceBonus = 0;
            // Only Dot and Debuff groups get the ship's chance and duration bonuses; other groups
            // get none.
            if (staticInfo.Group == BuffGroups.Dot) {
                chanceBonus = Context.Ship.DotProbabilityBonus;
                durationBonus = Context.Ship.DotDurationBonus;
            } else if (staticInfo.Group == BuffGroups.Debuff) {
                chanceBonus = Context.Ship.DebuffProbabilityBonus;
                durationBonus = Context.Ship.DebuffDurationBonus;
            }
            return new { Buff = block, BuffInfo = staticInfo, Chance = block.Chance + chanceBonus, DurationBonus = durationBonus };
        });

        // For example, blocks at 0.2 and 0.1 with a 0.05 bonus each sum to 0.4, so a debuff lands
        // 40% of the time; a sum of 1 or more always lands. Select is lazy, so the projection runs
        // again inside WeightedRandom, giving the same values because it draws no randomness.
        float totalChance = possibleBuffsWithChances.Sum(a => a.Chance);
        if (UnityEngine.Random.value > totalChance) return;

        var winningEntry = possibleBuffsWithChances.WeightedRandom(a => a.Chance);

        // The cast requires every buff reachable here to be a DurationBuff; the duration bonus is
        // added as extra turns.
        Buff debuff = Buff.Parse(debuffTarget.Context, Context, this, winningEntry.BuffInfo);
        ((DurationBuff)debuff).AddTurns(winningEntry.DurationBonus);

        if (BattleInstance.S != null && BattleInstance.S.IsPvpBattle) {
            PlayerContext.S.Pvp.PvpLog.AddEntry(new BuffGainedPvpLogEntry() {
                ShipIndex = debuffTarget.Index, BuffID = debuff.I.ID, NumTurns = ((DurationBuff)debuff).TurnsLeft
            });
        }
        // The PvP log entry above already records TurnsLeft with the bonus included, before the
        // buff is applied.
        debuffTarget.Buffs.ApplyBuff(debuff);
    }
}

public class AbilityComparer : IComparer<AbilityStaticInfo>
{
    public int Compare(AbilityStaticInfo x, AbilityStaticInfo y)
    {
        // Sorts ascending by Level; SubLevel breaks ties.
        int f = x.Level.CompareTo(y.Level);
        return f == 0 ? x.SubLevel.CompareTo(y.SubLevel) : f;
    }
}
