// Stands in for the Google Play expansion-file (OBB) downloader that AndroidStart and the Google Play
// billing code call. There is no Google Play on this platform: no expansion storage, no expansion
// file, nothing to fetch, and no licence key.
public static class GooglePlayDownloader
{
    /// <summary>
    /// The folder for expansion files; null when there is no storage for them.
    /// </summary>
    public static string GetExpansionFilePath()
    {
        return null;
    }

    /// <summary>
    /// The path of the main expansion file in expansionPath; null when it is not there.
    /// </summary>
    public static string GetMainOBBPath(string expansionPath)
    {
        return null;
    }

    /// <summary>
    /// The path of the patch expansion file in expansionPath; null when it is not there.
    /// </summary>
    public static string GetPatchOBBPath(string expansionPath)
    {
        return null;
    }

    public static void FetchOBB()
    {
    }

    /// <summary>
    /// The app's Google Play licence public key; there is none.
    /// </summary>
    public static string GetGPKey()
    {
        return string.Empty;
    }
}
