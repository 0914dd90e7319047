/*
 * Base for buffs applied to a target context, holding the target, the context and object that
 * caused the buff, and its static info; Parse picks the subclass from the info's group.
 */
using System;
using JetBrains.Annotations;

[UsedImplicitly]
public abstract class Buff
{
    public Buff(CommonContext target, CommonContext sourceContext, object source, BuffStaticInfo i)
    {
        Target = target;
        SourceContext = sourceContext;
        Source = source;
        I = i;
    }

    public CommonContext Target { get; private set; }
    public CommonContext SourceContext { get; private set; }
    public object Source { get; private set; }
    public BuffStaticInfo I { get; private set; }

    public static Buff Parse(CommonContext target, CommonContext sourceContext, object source, BuffStaticInfo info)
    {
        // Dot, Buff and Debuff groups last over turns, Damage applies at once, and any other group
        // throws ArgumentException.
        switch (info.Group)
        {
            case BuffGroups.Dot:
            case BuffGroups.Buff:
            case BuffGroups.Debuff:
                return new DurationBuff(target, sourceContext, source, info);
            case BuffGroups.Damage:
                return new InstantBuff(target, sourceContext, source, info);
            default:
                throw new ArgumentException("WTF");
        }
    }

    public override string ToString()
    {
        return I.ToString() + " [" + I.ID + "]";
    }
}
