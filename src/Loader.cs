/// <summary>
/// The start of loading. PlayerContext.Start sets isLoadingStart and waits until it is false
/// again: setting it parses the editor data, makes the save manager and reads the save from
/// disk, and the flag clears on the next frame.
/// </summary>
public static class Loader
{
    private static bool loadingStart;

    public static bool isLoadingStart
    {
        get { return loadingStart; }
        set
        {
            loadingStart = value;
            if (value)
            {
                new Data.EditorParsedData();
                new SaveManager();
                SaveManager.S.LoadFromDisk();
                // The loading ends on the next frame: the scene's other starts (the server thread's auth, which tells the
                // server whether a save is on disk) run before the player's context goes on.
                new Async().WaitFrames(1).Do(() => loadingStart = false).Run();
            }
        }
    }
}
