/// <summary>
/// Memberless base for event-specific static settings, such as the simple and thanks info types.
/// </summary>
public abstract class SpecificComplexEventStaticInfo
{
}
