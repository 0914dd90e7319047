/*
 * Buff that stays on its target for a number of turns and applies its tick effects on each Tick.
 * BuffsManager ticks it, watches IsMarkedForDeletion, and uses Equals, AlmostEqual and the
 * stacking members when a new buff arrives.
 */
using System.Linq;
using UnityEngine;

public class DurationBuff : Buff
{
    public DurationBuff(CommonContext target, CommonContext sourceContext, object source, BuffStaticInfo i)
        : base(target, sourceContext, source, i)
    {
        TurnsLeft = I.Duration;
        NumStacks = 1;
        IsNew = true;
    }

    public bool IsNew { get; set; }
    public int TurnsLeft { get; private set; } // количество ходов до окончания действия баффа или -1 если действие вечное

    public bool IsMarkedForDeletion { get; set; } // true - если мы хотим удалить баф

    public int NumStacks { get; private set; }

    public void Tick()
    {
        foreach (var tickEffect in I.Effects.OfType<TickEffect>())
            tickEffect.Tick(Target, SourceContext, Source);

        // Counts down after the effects apply, and marks deletion only on reaching exactly 0. A
        // buff with 3 turns ends on the third tick, while a start at 0 or below never reaches 0.
        TurnsLeft--;
        if (TurnsLeft == 0) 
            IsMarkedForDeletion = true;
    }

    /// <summary>
    /// Base timed buffs never stack, so BuffsManager replaces them instead; Stack does nothing
    /// here.
    /// </summary>
    public virtual bool IsStacking { get { return false; } }

    public virtual void Stack(Buff another)
    {
    }

    public void AddTurns(int n)
    {
        TurnsLeft += n;
    }

    public string GetDescription()
    {
        string s = I.Description;

        s = s.Replace("{numSteps}", I.Duration.ToString());
        if (s.Contains ("{superiorDamage}"))
        {
            var eff = ((TickEffect) I.Effects.First(e => e.Type == EffectTypes.SuperiorDamage)).GetCalculatedSuperiorDamage(Source);
            s = s.Replace ("{superiorDamage}", eff.ToString ());
        }

        // Other placeholders use the effect type name with its first letter lowered and take the
        // value truncated to int, so 12.7 shows as 12.
        foreach (var effect in I.Effects.Where(e => e.Type != EffectTypes.SuperiorDamage))
            s = s.Replace("{" + Useful.ToLowerFirstChar(effect.Type.ToString()) + "}", ((int)effect.Value).ToString());

        return s;
    }

    public override bool Equals(object obj)
    {
        return I.ID == ((Buff) obj).I.ID && ((Buff) obj).Target == Target;
    }

    public static bool AlmostEqual(DurationBuff b1, DurationBuff b2, BuffTypes buffType)
    {
        return b1.I.Type == buffType && b2.I.Type == buffType && b1.Target == b2.Target;
    }

    public override int GetHashCode()
    {
        return I.Type.GetHashCode() ^ Target.GetHashCode();
    }
}
