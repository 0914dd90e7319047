/// <summary>
/// Carries one change to the tracked task list: an action to perform, a bool-returning condition
/// delegate, the event and list item data, an indicator flag and position indices.
/// </summary>
public struct TrackedTasksListRequest
{
    public Actions Action;
    public RequestCondition Condition;
    public EventsManager.TrackedEventData EventData;
    public UITrackedTaskListItemData ListData;
    public bool DisableIndicator;
    public int Index;
    public int PreviousTaskIndex;

    public enum Actions
    {
        ADD,
        INSERT,
        REMOVE,
        UPDATE,
        COMPLETE
    }

    public delegate bool RequestCondition();
}
