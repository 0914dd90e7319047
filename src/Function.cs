/// <summary>
/// PlayerContext.Start calls DeclareStructs once, after the save is loaded and before FastLoad.
/// Nothing in the code says what it declares (no caller reads a result, no type or data names
/// it), so it has nothing to do here.
/// </summary>
public static class Function
{
    public static void DeclareStructs()
    {
    }
}
