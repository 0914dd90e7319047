/// <summary>
/// The in-game debug console's open state; PlayerContext toggles it with the back-quote key.
/// </summary>
public static class DebugConsole
{
    public static bool IsOpen { get; set; }
}
