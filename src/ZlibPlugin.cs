/*
 * Unpacks an archive into a folder by whatever means the platform offers and reports how many
 * files the folder then holds. iOS goes through a native function, Android through a Java helper
 * whose result is returned directly, and desktop builds run an external unzip command and wait for
 * it. Every other path ends by ensuring the destination exists and counting its files.
 */
using UnityEngine;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

public class ZlibPlugin : MonoBehaviour
{
    [DllImport ("__Internal")]
    public static extern int _UnzipFile(System.IntPtr src, System.IntPtr dst);

    public static bool IsIOS()
    {
        return (Application.platform == RuntimePlatform.IPhonePlayer);
    }

    public static bool IsAndroid()
    {
        return (Application.platform == RuntimePlatform.Android);
    }

    /// <summary>
    /// Wraps a value in double quotes and escapes inner quotes, e.g. a"b becomes "a\"b"; null
    /// becomes an empty quoted string.
    /// </summary>
    private static string QuoteArg(string value)
    {
        return "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";
    }

    // Unzip and return the number of save files
    public static int UnzipFile(string src, string dst)
    {
        switch (Application.platform)
        {
        case RuntimePlatform.IPhonePlayer:
            {
                System.IntPtr src_i = Marshal.StringToHGlobalAnsi(src);
                System.IntPtr dst_i = Marshal.StringToHGlobalAnsi(dst);
                int result = _UnzipFile(src_i, dst_i);
                Marshal.FreeHGlobal(dst_i);
                Marshal.FreeHGlobal(src_i);
                // Zero from the native call returns 0 at once; any other result falls through to
                // count the extracted files.
                if (result == 0) {
                    return 0;
                }
            }
            break;
        case RuntimePlatform.Android:
            AndroidJavaObject personObject = new AndroidJavaObject("com.talritec.starbornwanderersandroid.AndroidUtils");
            return personObject.CallStatic<int>("unzipFile", src, dst);
        case RuntimePlatform.OSXPlayer:
        case RuntimePlatform.OSXEditor:
            Process proc0 = new Process();
            proc0.EnableRaisingEvents = false; 
            proc0.StartInfo.FileName = "unzip";
            proc0.StartInfo.Arguments = QuoteArg(src) + " -d " + QuoteArg(dst);
            proc0.Start();
            UnityEngine.Debug.Log("Unzip file: " + src + " to " + dst);
            proc0.WaitForExit();
            break;
        case RuntimePlatform.WindowsPlayer:
        case RuntimePlatform.WindowsEditor:
            try
            {
                Process proc = new Process();
                proc.EnableRaisingEvents = false; 
                proc.StartInfo.FileName = "unzip.exe";
                proc.StartInfo.Arguments = QuoteArg(src) + " -d " + QuoteArg(dst);
                proc.Start();
                UnityEngine.Debug.Log("Unzip file: " + src + " to " + dst);
                proc.WaitForExit();
                // An extra second of waiting after unzip exits, before the folder is counted.
                Thread.Sleep(1000);
            }
            catch (System.Exception st)
            {
                UnityEngine.Debug.Log("unzip.exe not found");
            }
            break;
        }
        // CreateDirectory returns the existing folder or makes an empty one, so a failed
        // extraction yields 0; only top-level files are counted.
        DirectoryInfo di2 = Directory.CreateDirectory(dst);
        return di2.GetFiles().Length;
    }
}
