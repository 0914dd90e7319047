/// <summary>
/// Result of a usability check that converts to true only when Type is CanUse.
/// </summary>
public struct CanUseStatus
{
    public enum SType
    {
        CanUse,
        WrongPhase,
        NotEnoughEnergy,
        OutOfAmmunition,
        NoTarget,
        GenericCantUse
    }

    public static implicit operator bool(CanUseStatus s)
    {
        return s.Type == SType.CanUse;
    }

    public SType Type;
}
