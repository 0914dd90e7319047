/*
 * Looks up a task's name and detailed description by the task's position in
 * GameEvent.TaskProgress, using the parallel arrays in the event's SimpleComplexEventStaticInfo.
 */
using Events;

class SimpleComplexEvent : ComplexEvent
{
    public SimpleComplexEvent()
    { }

    public SimpleComplexEvent(int tid)
        : base(tid)
    { }

    public string GetDetailedTaskDescription(TaskProgress progress)
    {
        // I.SpecificInfo must be a SimpleComplexEventStaticInfo for the cast to succeed.
        var si = (SimpleComplexEventStaticInfo)I.SpecificInfo;
        var index = GameEvent.TaskProgress.IndexOf(progress);
        return si.TaskDescriptions[index];
    }

    public string GetTaskName(TaskProgress progress)
    {
        var si = (SimpleComplexEventStaticInfo)I.SpecificInfo;
        var index = GameEvent.TaskProgress.IndexOf(progress);
        return si.TaskNames[index];
    }
}
