/*
 * Keeps the timed buffs of one combat context and advances them with the battle's phases. The
 * constructor subscribes OnPhaseChanged to BattleInstance.S.PhaseChanged; Die detaches it and
 * stops each buff's visual effect, so without Die the handler stays attached. ApplyBuff runs
 * instant buffs at once and merges, replaces or adds timed ones. Both ApplyBuff and phase-driven
 * expiry end by recalculating the ship's main parameters.
 */
using System;
using System.Linq.Expressions;
using Newtonsoft.Json;

public class BuffsManager
{
    private readonly CommonContext context;
    private BetterList<DurationBuff> buffs = new BetterList<DurationBuff>();

    public BuffsManager(CommonContext ctx)
    {
        buffs.Clear();
        context = ctx;
        BattleInstance.S.PhaseChanged += OnPhaseChanged;
    }

    public BetterList<DurationBuff> Buffs { get { return buffs; } }

    /// <summary>
    /// Builds a new list on each read holding the effects of all active buffs, in buff order.
    /// </summary>
    public System.Collections.Generic.IEnumerable<Effect> Effects
    {
        get
        {
            System.Collections.Generic.List<Effect> lst = new System.Collections.Generic.List<Effect>();
            for (int j = 0; j < buffs.size; j++)
            {
                var buff = buffs.buffer[j];
                for (int i = 0; i < buff.I.Effects.Count; i++)
                {
                    Effect eff = buff.I.Effects[i];
                    lst.Add(eff);
                }
            }
            return lst;
        }
    }

    private void OnPhaseChanged()
    {
        // Only Player and Enemy phases advance buffs; other phases change nothing here.
        if (BattleInstance.S.CurrentPhase != BattleInstance.Phase.Player && BattleInstance.S.CurrentPhase != BattleInstance.Phase.Enemy)
            return;

        // Ticks run only in phases where BattleInstance lets this context act, while expired buffs
        // are removed in either phase.
        if (BattleInstance.S.CanContextAct(context))
        {
            for (int i = 0; i < buffs.size; i++)
            {
                var buff = buffs.buffer[i];

                if (buff.IsNew)
                    buff.IsNew = false;

                buff.Tick();
            }
        }

        bool recalcStats = false;
        // Walks backwards so removing a marked buff does not shift entries still to be checked;
        // stats are recalculated once after all removals.
        for (int j = buffs.size - 1; j >= 0; j--)
        {
            var buff = buffs[j];

            if (buff.IsMarkedForDeletion)
            {
                RemoveBuff(buff);
                recalcStats = true;
                if (context.BattleShip != null)
                {
                    context.VisualShip.StopEffectForBuff(buff);
                }
            }
        }

        if (recalcStats)
            context.Ship.RecalcMainParameters();
    }

    public void ApplyBuff(Buff buff)
    {
        if (context.BattleShip != null)
            Log.Info(context.BattleShip + " gained buff: " + buff);


        var instantBuff = buff as InstantBuff;
        if (instantBuff != null)
        {
            instantBuff.Execute();
            return;
        }
        
        var a = (DurationBuff) buff;

        DurationBuff existingBuff = null;
        bool add = true;

        // Finds the first buff that matches by ID and target, or shares the BaffAbility or
        // BaffFirepower type on the same target. The new buff takes over only when it has more
        // turns left. Against an old buff with 2 turns, a new one with 3 stacks into it or
        // replaces it; against an old buff with 3, a new one with 2 is not added.
        for (int i = 0; i < buffs.size; i++)
        {
            var existing = buffs.buffer[i];
            if (existing.Equals(a) || DurationBuff.AlmostEqual(existing, a, BuffTypes.BaffAbility) || DurationBuff.AlmostEqual(existing, a, BuffTypes.BaffFirepower))
            {
                add = false;

                if (existing.TurnsLeft < a.TurnsLeft)
                {
                    add = true;
                    existingBuff = existing;
                }
                break;
            }
        }
        
        bool remove = false;
        bool stacking = false;

        if (existingBuff != null)
        {
            if (existingBuff.IsStacking)
            {
                existingBuff.Stack(a);
                a = existingBuff;

                stacking = true;
            }
            else
            {
                RemoveBuff(existingBuff);
                remove = true;
            }
        }

        if (!stacking)
        {
            // At most four timed buffs are kept; at that size this returns without adding or
            // recalculating stats.
            if (buffs.size == 4) return;

            if (add)
                buffs.Add(a);

            if (context.BattleShip != null)
                context.VisualShip.PlayEffectForBuff(buff);
        }

        context.Ship.RecalcMainParameters();
    }

    private int getBuffsCount(BuffGroups groups)
    {
        int count = 0;
        for (int i = 0; i < buffs.size; i++)
        {
            var buff = buffs.buffer[i];
            if (buff.I.Group == groups)
                count++;
        }

        return count;
    }

    public void RemoveBuff(DurationBuff buff)
    {
        if (context.BattleShip != null)
            Log.Info(context.BattleShip + " removed buff: " + buff);

        buffs.Remove(buff);
    }

    public void Die()
    {
        BattleInstance.S.PhaseChanged -= OnPhaseChanged;
        for (int i = 0; i < buffs.size; i++)
        {
            var buff = buffs.buffer[i];
            context.VisualShip.StopEffectForBuff(buff);
        }
    }
}
