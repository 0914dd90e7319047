/// <summary>
/// Complex event kind created for ExecuteChronicle templates, adding no behaviour.
/// </summary>
internal class CompleteChronicleComplexEvent : ComplexEvent
{
    public CompleteChronicleComplexEvent()
    {
    }

    public CompleteChronicleComplexEvent(int tid)
        : base(tid)
    {
    }
}
