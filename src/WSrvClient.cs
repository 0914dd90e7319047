/*
 * Scene-wide client for telemetry and crash reporting. Awake publishes the instance through S and
 * hooks both Unity's log callback and the domain's unhandled-exception event, so an uncaught
 * exception is logged and sent through ReportException. Each Report method builds a string
 * dictionary with a command and, for events, a numeric category under "c". It then queues the
 * dictionary on WServerThread.S, so nothing is sent from this class directly. Pause and quit
 * events are forwarded to push notifications and SocialStats.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class WSrvClient : MonoBehaviour
{
	/// <summary>
	/// Atlas names handed to UITools on iOS, together with the pause flag, each time the app pauses
	/// or resumes.
	/// </summary>
	private static string[] atlases = new string[] { "IconsAtlas", "FittingAtlas", "FreeSpaceAtlas" };

	#region Properties

    /// <summary>
    /// Set in Awake; the static ExceptionHandler reports through it.
    /// </summary>
    public static WSrvClient S { get; set; }
	public string UpdateDownloaded { get; set; }
	public bool UpdateNeedRestart { get; set; }
	public bool UpdateEnabled { get; set; }

	private long unix_timestamp() {
		// Whole seconds since the Unix epoch, with the fraction truncated by the cast.
		return (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
	}
    #endregion Properties

    #region Unity  handlers
    // Awake
    private void Awake()
    {
		this.UpdateEnabled = false;
		this.UpdateDownloaded = string.Empty;
        // Debug log handler
        Application.RegisterLogCallback(ExceptionHandlerApp);
        // Uncaught exception handler
        System.AppDomain.CurrentDomain.UnhandledException += new System.UnhandledExceptionEventHandler(ExceptionHandler);
        S = this;
    }

    private void OnApplicationQuit()
    {
        Log.Print("OnApplicationQuit");
        if (SocialStats.S != null)
            SocialStats.S.ReportQuit();
    }

    private void OnApplicationPause(bool pause)
    {
        Log.Print("OnApplicationPause " + pause);

        if (NativePlugin.IsIOS())
            UITools.ClearSomeAtlasTexture(atlases, pause);

        if (!pause)
	        PushService.ClearAll();
	    else
	    	PushService.InitAll();

        if (SocialStats.S != null)
            SocialStats.S.ReportPause(pause);
    }

	static void ExplicitExit()
	{
	}

    private void ExceptionHandlerApp(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Exception)
        {
            Log.Fatal("ExceptionHandler: " + logString + "\n" + stackTrace);
            // Unregistering before reporting means only the first exception is handled; later
            // exceptions, including any raised while reporting, no longer reach this callback.
            Application.RegisterLogCallback(null);
            ReportException(logString+"\n"+stackTrace);
            ExplicitExit();
        }
    }

    /// <summary>
    /// Same as ExceptionHandlerApp, but it clears the threaded log callback instead and logs with
    /// Print rather than Fatal.
    /// </summary>
    private void ExceptionHandlerAppTh(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Exception)
        {
            Log.Print("ExceptionHandler: " + logString + "\n" + stackTrace);
            Application.RegisterLogCallbackThreaded(null);
            ReportException(logString + "\n" + stackTrace);
            ExplicitExit();
        }
    }

    private static void ExceptionHandler(object sender, UnhandledExceptionEventArgs args)
    {
        // The cast assumes the thrown object is an Exception.
        Exception ex = (Exception)args.ExceptionObject;
        Log.Fatal(Log.Subsystems.General, ex.Message + "\n" + ex.StackTrace);
        // Removing itself first limits handling to one unhandled exception.
        System.AppDomain.CurrentDomain.UnhandledException -= ExceptionHandler;
        S.ReportException(ex.Message + "\n" + ex.StackTrace);
        ExplicitExit();
    }
    #endregion Events handle

    public void ReportLevelUp(int level)
    {
        // Level-up event, category 5, with the new level under "l".
        WServerThread.S.AddCommand(new Dictionary<string, string>() { { "cmd", "event" }, { "c", "5" }, { "l", level.ToString() } });
    }

    public void ReportLevelUpReputation(int level, int race, int repLevel)
    {
        // Reputation level-up: "a" holds the race and "p" the reputation level.
        WServerThread.S.AddCommand(new Dictionary<string, string>() { { "cmd", "event" }, { "c", "14" }, { "l", level.ToString() }, { "a", race.ToString() }, { "p", repLevel.ToString() } });
    }

    public void ReportQuest(int id, int _get, int level, int minLevel)
    {
        // Quest, contract, chronicle and similar events share keys: "i" is the id, "a" the _get
        // value and "l" the level. Where present, "p" carries an extra number such as the minimum
        // level or the race.
        WServerThread.S.AddCommand(new Dictionary<string, string>() { { "cmd", "event" }, { "c", "3" }, { "a", _get.ToString() }, { "l", level.ToString() }, { "i", id.ToString() }, { "p", minLevel.ToString() } });
    }

    public void ReportComplexEvent(int id, int _get, int level)
    {
        WServerThread.S.AddCommand(new Dictionary<string, string>() { { "cmd", "event" }, { "c", "16" }, { "a", _get.ToString() }, { "l", level.ToString() }, { "i", id.ToString() } });
    }

    public void ReportContract(int id, int _get, int level, int minLevel)
    {
        WServerThread.S.AddCommand(new Dictionary<string, string>() { { "cmd", "event" }, { "c", "9" }, { "a", _get.ToString() }, { "l", level.ToString() }, { "i", id.ToString() }, { "p", minLevel.ToString() } });
    }

    public void ReportGeneratedContract(int id, int _get, int level)
    {
        WServerThread.S.AddCommand(new Dictionary<string, string>() { { "cmd", "event" }, { "c", "10" }, { "a", _get.ToString() }, { "l", level.ToString() }, { "i", id.ToString() } });
    }

    public void ReportChronicle(int id, int _get, int level, int race)
    {
        WServerThread.S.AddCommand(new Dictionary<string, string>() { { "cmd", "event" }, { "c", "11" }, { "a", _get.ToString() }, { "l", level.ToString() }, { "i", id.ToString() }, { "p", race.ToString() } });
    }

    public void ReportAction(int id, int level)
    {
        // Action and marathon events send a fixed "a" of 0.
        WServerThread.S.AddCommand(new Dictionary<string, string>() { { "cmd", "event" }, { "c", "12" }, { "a", "0" }, { "l", level.ToString() }, { "i", id.ToString() } });
    }
    
    public void ReportMarathon(int id, int level)
    {
        WServerThread.S.AddCommand(new Dictionary<string, string>() { { "cmd", "event" }, { "c", "15" }, { "a", "0" }, { "l", level.ToString() }, { "i", id.ToString() } });
    }

    public void ReportHack()
    {
        // Carries no data besides its category; every other field is 0.
        WServerThread.S.AddCommand(new Dictionary<string, string>() { { "cmd", "event" }, { "c", "13" }, { "a", "0" }, { "l", "0" }, { "i", "0" } });
    }

    public void ReportFleetCombat(int id, int level, int win)
    {
        WServerThread.S.AddCommand(new Dictionary<string, string>() { { "cmd", "event" }, { "c", "4" }, { "a", win.ToString() }, { "l", level.ToString() }, { "i", id.ToString() } });
    }

    public void ReportGeneralMetric(int src, int id, int count, int level, int price, int creditBalance, int crystalBalance)
    {
        // Widest event: source under "a", count under "p", price under "m", and the two balances
        // under "b1" and "b2".
        WServerThread.S.AddCommand(new Dictionary<string, string>() { { "cmd", "event" }, { "c", "2" }, { "a", src.ToString() }, { "l", level.ToString() }, { "i", id.ToString() }, { "p", count.ToString() }, { "m", price.ToString() }, { "b1", creditBalance.ToString() }, { "b2", crystalBalance.ToString() } });
    }

    public void ReportWindowUsage(int id, int count, int level)
    {
        WServerThread.S.AddCommand(new Dictionary<string, string>() { { "cmd", "event" }, { "c", "8" }, { "a", "0" }, { "l", level.ToString() }, { "i", id.ToString() }, { "p", count.ToString() } });
    }

    public void ReportException(string text)
    {
        // Uses a different command from the events: it sends the text under "x" and the client
        // version under "b", with no category.
        WServerThread.S.AddCommand(new Dictionary<string, string>() { { "cmd", "exception" }, { "x", text }, { "b", SaveManager.ClientVersion } });
    }

    public void ReportPayment(int credits, int diamonds, int level)
    {
        // No "a" key here: credits go under "i" and diamonds under "p".
        WServerThread.S.AddCommand(new Dictionary<string, string>() { { "cmd", "event" }, { "c", "6" }, { "i", credits.ToString() }, { "l", level.ToString() }, { "p", diamonds.ToString() } });
    }

    public void ReportSpendDiamonds(int type, int id, int amount, int level, int itemAmount = 0)
    {
        // itemAmount is always sent under "m", as 0 when omitted.
        WServerThread.S.AddCommand(new Dictionary<string, string>() { { "cmd", "event" }, { "c", "7" }, { "a", type.ToString() }, { "l", level.ToString() }, { "i", id.ToString() }, { "p", amount.ToString() }, { "m", itemAmount.ToString() } });
    }
}
