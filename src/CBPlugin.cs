/*
 * Starts and drives an ad SDK session from Unity on iOS and Android. On iOS, Start copies the id
 * and key into unmanaged ANSI strings, passes them to the native _CBStart and frees them, while
 * Pause and Stop do nothing there. On Android, Start keeps the id, key and current activity in
 * static fields and queues StartOnUiThread on the activity's UI thread, which fetches the shared
 * SDK object into CBAndroid. Pause and Stop later post lifecycle runnables through the same
 * activity, so Start must come first: they skip while activity is null.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class CBPlugin : MonoBehaviour 
{

  /// <summary>
  /// Shared SDK instance, assigned only in StartOnUiThread and read by the pause, resume and stop
  /// runnables.
  /// </summary>
  private static AndroidJavaObject CBAndroid;

  /// <summary>
  /// Kept in fields because AndroidJavaRunnable takes a parameterless method, so StartOnUiThread
  /// cannot receive the id and key as arguments.
  /// </summary>
  private static string andid;
  private static string andkey;

  /// <summary>
  /// Unity's current activity, captured by Start; Pause and Stop test it for null before posting
  /// work.
  /// </summary>
  private static AndroidJavaObject activity;

  
	
  /// <summary>
  /// Native entry points take pointers to ANSI strings that the caller allocates before the call
  /// and frees after it.
  /// </summary>
  [DllImport ("__Internal")]
  public static extern void _CBStart(System.IntPtr id, System.IntPtr key);
  
  [DllImport ("__Internal")]
  public static extern void _CBShow(System.IntPtr name);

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
   * Start Chartboost session
   * @param id  Chartboost app ID
   * @param key  Chartboost app key
   */
  public static void Start(string id, string key)
  {
    if (IsIOS()) 
        {
            // The pointers are valid only until the FreeHGlobal calls below, that is, for the
            // duration of _CBStart.
            System.IntPtr key_str = Marshal.StringToHGlobalAnsi(key);
            System.IntPtr id_str = Marshal.StringToHGlobalAnsi(id);
            
            _CBStart( id_str, key_str);
            
            Marshal.FreeHGlobal(id_str);
            Marshal.FreeHGlobal(key_str);
        } 
    else if (IsAndroid()) 
        {
            andid = id;
            andkey = key;
            
            activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            // SDK calls are made on the Android UI thread; runOnUiThread queues StartOnUiThread,
            // so it may run after Start has returned.
            activity.Call("runOnUiThread", new AndroidJavaRunnable(StartOnUiThread));
        }
   
  }
       
    private static void StartOnUiThread()
    {
        CBAndroid = new AndroidJavaClass("com.chartboost.sdk.Chartboost").CallStatic<AndroidJavaObject>("sharedChartboost");
        // onCreate gets the activity, the stored id and key, and a fresh delegate proxy before
        // startSession opens the session.
        CBAndroid.Call( "onCreate", activity, andid , andkey , new CBDelegate());
        CBAndroid.Call( "startSession" );
        
        Debug.Log("UI thread CB Init");
    }
    
    /// <summary>
    /// Pause(true) maps to the SDK's onStop, ResumeOnUiThread to onStart and StopOnUiThread to
    /// onDestroy, each given the stored activity.
    /// </summary>
    private static void PauseOnUiThread()
    {
        CBAndroid.Call( "onStop" , activity );
       
        Debug.Log("UI thread CB Pause");
    }
    
    private static void ResumeOnUiThread()
    {
      CBAndroid.Call( "onStart", activity );
 
      Debug.Log("UI thread CB Resume");
    }
    
    private static void StopOnUiThread()
    {
        CBAndroid.Call( "onDestroy", activity );
        
        Debug.Log("UI thread CB Done");
    }
    
    /**
   * Ends the Chartboost session 
   *
   */    
    public static void Stop()
    {
        if (IsIOS()) 
        {
        } 
        else if (IsAndroid() && activity!=null) 
        {
            activity.Call("runOnUiThread", new AndroidJavaRunnable(StopOnUiThread));
        }
   
    }

    /**
   * Pauses or resumes the Chartboost session 
   *
   */
    public static void Pause(bool pause)
    {
        if (IsIOS()) 
        {
        } 
        else if (IsAndroid() && activity!=null) 
        {
          // pause true queues PauseOnUiThread (onStop), false queues ResumeOnUiThread (onStart).
          activity.Call("runOnUiThread", pause ? 
            new AndroidJavaRunnable(PauseOnUiThread) : 
              new AndroidJavaRunnable(ResumeOnUiThread));
        }
   
    }  
}
