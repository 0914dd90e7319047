/// <summary>
/// Complex event type with no behaviour of its own; both constructors forward to ComplexEvent.
/// </summary>
public class ThanksGivingEvent : ComplexEvent
{
    public ThanksGivingEvent()
    { }

    public ThanksGivingEvent(int tid)
        : base(tid)
    { }
}
