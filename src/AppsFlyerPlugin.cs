using UnityEngine;
using System.Runtime.InteropServices;

/// <summary>
/// Static wrapper over the AppsFlyer SDK: on iOS it calls native functions linked into the app, on
/// Android it calls the Java SDK, and on every other platform each call does nothing.
/// </summary>
public class AppsFlyerPlugin : MonoBehaviour 
{
  /// <summary>
  /// Only declared here, never assigned or read by the code in this class.
  /// </summary>
  private static AndroidJavaObject MATAndroid; //Android Object For SDK Communication


  //Native Constructors & Static Void Functions
  [DllImport ("__Internal")]
  private static extern void mTrackEvent(string eventName, string eventValue);
  
  /// <summary>
  /// Bound to the iOS native side only and never called from this class.
  /// </summary>
  [DllImport ("__Internal")]
  private static extern void mSetCurrencyCode( string currencyCode);

  [DllImport ("__Internal")]
  private static extern void mSetCustomerUserID(string customerUserID);

  [DllImport ("__Internal")]
  private static extern void mLoadConversionData(string callbackObject, string callbackMethod);
 
  [DllImport ("__Internal")]
  private static extern void mSetAppsFlyerDevKey(string devKey);

  [DllImport ("__Internal")]
  private static extern void mTrackAppLaunch();

  [DllImport ("__Internal")]
  private static extern void mSetAppID(string appleAppId);

  /**
   * Check plateform for iOS usage
   * @return true if the environment is iOS
   */
  public static bool IsIOS()
  {
    return Application.platform == RuntimePlatform.IPhonePlayer;
  }
	

  /**
   * Check plateform for Android usage
   * @return true if the environment is Android
   */
  public static bool IsAndroid()
  {
    return Application.platform == RuntimePlatform.Android;
  }

  /**
   * Start tracking process
   * @param key  AppsFlyer dev key
   */
  public static void Start(string key)
  {
    // On iOS the dev key is set before the launch is tracked, so the launch is sent under that
    // key.
    if (IsIOS())
    {
      // Start (iOS) Tracking
      mSetAppsFlyerDevKey(key); 
      mTrackAppLaunch();
    }
    else if (IsAndroid())
    {
      // Get PlayerActivity & ApplicationContext Required By SDK
      AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
      // Each call builds a fresh UnityPlayer and AppsFlyerLib handle; nothing from Android is
      // cached between calls.
      AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
      AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
      
      // Start (Android) Tracking 
      AndroidJavaClass MobileAppTrackerClassRef = new AndroidJavaClass("com.appsflyer.AppsFlyerLib");
      // The key is set before sendTracking so the install or launch report carries it.
      MobileAppTrackerClassRef.CallStatic("setAppsFlyerKey", key);
      MobileAppTrackerClassRef.CallStatic("sendTracking", context);
    }
  }


  /**
   * Sending Event.
   *
   * @param name your own event name. e.g., "Login"
   * @param value a description of the event. e.g., "logged in by Facebook".
   *     Can be Json format and values
   */
  public static void TrackEvent(string name, string value = "")
  {
    // A value left at its default is passed on as an empty string, never null.
    if (IsIOS()) 
        {
            mTrackEvent( name, value);
        } 
    else if (IsAndroid()) 
        {
            // Re-fetches the application context on each event, so it works even if Start was
            // never called from this class.
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
            
            AndroidJavaClass MobileAppTrackerClassRef = new AndroidJavaClass("com.appsflyer.AppsFlyerLib");
            MobileAppTrackerClassRef.CallStatic("sendTrackingWithEvent", context , name , value );
        }
   
  }
}
