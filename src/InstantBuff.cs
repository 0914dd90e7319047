/*
 * Buff that applies its tick effects once: immediately when ApplicationDelay is zero, or otherwise
 * through a timer battle action scheduled with that delay.
 */
using System.Linq;

public class InstantBuff : Buff
{
    public InstantBuff(CommonContext target, CommonContext sourceContext, object source, BuffStaticInfo i)
        : base(target, sourceContext, source, i)
    {
    }

    public void Execute()
    {
        if (I.ApplicationDelay == 0f)
            Tick();
        else
            BattleInstance.S.AddBattleAction(new BattleActions.TimerAction("Instant buff", Tick, 1, I.ApplicationDelay, 0f));
    }

    private void Tick()
    {
        foreach (var tickEffect in I.Effects.OfType<TickEffect>())
            tickEffect.Tick(Target, SourceContext, Source);
    }
}
