/*
 * Forwards app start and event tracking to a native tracking library, choosing the route by
 * runtime platform. On iOS, strings are copied into unmanaged ANSI buffers, passed to statically
 * linked native functions and freed once the call returns. On Android, Start initialises the Java
 * tracker with the application context and caches its instance, which TrackEvent needs; events
 * sent before Start are dropped there. On any other platform both calls do nothing.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class MATPlugin : MonoBehaviour
{
	[DllImport("__Internal")]
	public static extern void _MATStart(IntPtr id, IntPtr key);
	
	[DllImport("__Internal")]
	public static extern void _MATTrackEvent(IntPtr name, IntPtr items, float revenue, IntPtr currency);

	private static AndroidJavaObject MATAndroid;
	public static bool IsIOS ()
	{
		return Application.platform == RuntimePlatform.IPhonePlayer;
	}
	public static bool IsAndroid ()
	{
		return Application.platform == RuntimePlatform.Android;
	}
	public static void Start (string id, string key)
	{
		if (IsIOS())
		{
			IntPtr pKey = Marshal.StringToHGlobalAnsi(key);
			IntPtr pId = Marshal.StringToHGlobalAnsi(id);
			
			_MATStart(pId, pKey);

			
			// Each buffer from StringToHGlobalAnsi must be freed with FreeHGlobal after the native
			// call, or it leaks on every call.
			Marshal.FreeHGlobal(pId);
			Marshal.FreeHGlobal(pKey);
		}
		else if (IsAndroid())
		{
			AndroidJavaObject jo = (AndroidJavaObject) new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject appContext = jo.Call<AndroidJavaObject>("getApplicationContext");
			
			AndroidJavaClass MATPluginFramework = new AndroidJavaClass("com.mobileapptracker.MobileAppTracker");
			MATPluginFramework.CallStatic("init", appContext, id, key);
			MATAndroid = MATPluginFramework.CallStatic<AndroidJavaObject>("getInstance");
			MATAndroid.Call("setReferralSources",jo);

		}
	}
	public static void TrackEvent (string name, string items = "", float revenue = 0, string currency = "")
	{
		if (IsIOS())
		{
			IntPtr pName = Marshal.StringToHGlobalAnsi(name);
			IntPtr pReceipt = Marshal.StringToHGlobalAnsi(items);
			IntPtr pCurrency = Marshal.StringToHGlobalAnsi(currency);
			
			_MATTrackEvent(pName, pReceipt, revenue, pCurrency);
			
			
			Marshal.FreeHGlobal(pCurrency);
			Marshal.FreeHGlobal(pReceipt);
			Marshal.FreeHGlobal(pName);
		}
		else if (IsAndroid())
		{
			// Only the event name reaches Android; items, revenue and currency are passed on iOS
			// alone.
			if (MATAndroid != null)
				MATAndroid.Call("measureAction",name);
		}
	}
}
