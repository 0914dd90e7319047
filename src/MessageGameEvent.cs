/// <summary>
/// Event that finishes as soon as it launches, running finish actions and then reporting
/// completion.
/// </summary>
public class MessageGameEvent : GameEvent
{
    public MessageGameEvent()
    {
    }

    public MessageGameEvent(int id) : base(id)
    {
    }

    public override void Launch()
    {
        base.Launch();
        Finish();
    }

    public override void Finish()
    {
        base.Finish();
        EventsManager.S.CompleteEvent(this);
    }
}
