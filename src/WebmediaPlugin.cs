/*
 * Passes start-up ids and tracked events to native iOS functions. Each call copies its strings
 * into unmanaged ANSI memory, calls the native function, then frees every copy; on other platforms
 * the calls do nothing.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class WebmediaPlugin : MonoBehaviour
{
    // Native imports
    [DllImport("__Internal")]
    public static extern void _WMStart(System.IntPtr id, System.IntPtr urlid, System.IntPtr appleid);

    [DllImport("__Internal")]
    public static extern void _WMEvent(System.IntPtr name, System.IntPtr data, System.IntPtr currency, System.IntPtr customData);

    // Testing for supported platforms
    public static bool IsIOS()
    {
        return (Application.platform == RuntimePlatform.IPhonePlayer);
    }

    // Public functions
    public static void Start(string id, string urlid, string appleid)
    {
        if (!IsIOS()) return;
        // The buffers live only until the native call returns and are freed in reverse order right
        // after it.
        System.IntPtr ids = Marshal.StringToHGlobalAnsi(id);
        System.IntPtr urlids = Marshal.StringToHGlobalAnsi(urlid);
        System.IntPtr appleids = Marshal.StringToHGlobalAnsi(appleid);
        _WMStart(ids, urlids, appleids);
        Marshal.FreeHGlobal(appleids);
        Marshal.FreeHGlobal(urlids);
        Marshal.FreeHGlobal(ids);
    }

    public static void TrackEvent(string name, string data, string currency, string customData)
    {
        if (!IsIOS()) return;
        // Same copy, call and free pattern for the four event strings.
        System.IntPtr namei = Marshal.StringToHGlobalAnsi(name);
        System.IntPtr datai = Marshal.StringToHGlobalAnsi(data);
        System.IntPtr curi = Marshal.StringToHGlobalAnsi(currency);
        System.IntPtr customi = Marshal.StringToHGlobalAnsi(customData);
        _WMEvent(namei, datai, curi, customi);
        Marshal.FreeHGlobal(customi);
        Marshal.FreeHGlobal(curi);
        Marshal.FreeHGlobal(datai);
        Marshal.FreeHGlobal(namei);
    }
}
