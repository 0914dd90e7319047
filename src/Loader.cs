/// <summary>
/// The start of loading. PlayerContext.Start sets isLoadingStart and waits until it is false
/// again: setting it parses the editor data, makes the save manager and reads the save from
/// disk, then clears the flag.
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
                loadingStart = false;
            }
        }
    }
}
