/*
 * Wraps a ComplexEvent as a game event. Its tasks come from the complex event's static info, and
 * finishing all tasks calls ComplexEvent.OnCompleted without the base handling.
 */
using System;

public class ComplexEventGameEvent : GameEvent
{
    public ComplexEventGameEvent()
    {
        staticInfo = new GameEventStaticInfo(){Type = GameEventType.ComplexEvent};
    }

    public ComplexEventGameEvent(ComplexEvent cevnt)
    {
        staticInfo = new GameEventStaticInfo(){Type = GameEventType.ComplexEvent};
        ComplexEvent = cevnt;
        TemplateID = cevnt.TemplateID;
        ConstructTaskProgress();
    }

    public ComplexEvent ComplexEvent { get; set; }
    
    protected override Events.TaskStaticInfo[] TaskInfos
    {
        get { return ComplexEvent.I.Tasks; }
    }

    public override void OnAllTasksCompleted()
    {
        ComplexEvent.OnCompleted();
    }
}
