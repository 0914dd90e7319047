/*
 * Maintains a client link to a stats server: events are queued as string dictionaries, persisted
 * to a file, batched into signed form-encoded POST bodies, and sent from Update on timers. A
 * session starts by loading the saved queue and putting an auth command at the front. Until a
 * response returns a numeric user_id, only that single command is sent. After authorization,
 * Update prefers downloading a data update and otherwise uploads up to 90 queued events, while a
 * coroutine separately drains JSON messages one at a time. Pause, quit and destroy stop every
 * coroutine and save the queue. Other coroutines post saves, logs, receipts and PvP logs, each
 * signed with MD5 over the payload plus a key, and all of this state is static and shared between
 * them.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System.Linq;
using Newtonsoft.Json.Linq;

public class WServerThread : MonoBehaviour
{
	/// <summary>
	/// Codes for the "c" field of event commands; the session start and end events use the literal
	/// "1", and TryMergeCommands also compares CMD_ACTION and CMD_LEVEL_UP_REPUTATION against the
	/// "a" field.
	/// </summary>
	public const string CMD_SESSION = "1";
	public const string CMD_GENERAL_METRIC = "2";
	public const string CMD_QUEST = "3";
	public const string CMD_FLEET = "4";
	public const string CMD_LEVEL_UP = "5";
	public const string CMD_PAYMENT = "6";
	public const string CMD_SPEND_DIAMONDS = "7";
	public const string CMD_WINDOW_USAGE = "8";
	public const string CMD_CONTRACT = "9";
	public const string CMD_GENERATED_CONTRACT = "10";
	public const string CMD_CHRONICLE = "11";
	public const string CMD_ACTION = "12";
	public const string CMD_HACKER = "13";
	public const string CMD_LEVEL_UP_REPUTATION = "14";
	public const string CMD_MARATHON = "15";
	public const string CMD_COMPLEX_EVENT = "16";
    public const string CMD_MONEY = "17";
    public const string CMD_FREE_GOLD = "18";

    /// <summary>
    /// Also the fallback when the server sends a send_interval that does not parse.
    /// </summary>
    const int DEFAULT_SEND_INTERVAL = 5; // minutes

    /// <summary>
    /// Appended to the signed text of command packs and of JSON messages before hashing.
    /// </summary>
    public const string REQUEST_KEY = "<request-key>";
    
    /// <summary>
    /// Each key is passed to Sign for one kind of request; receipts use BUY_KEY followed by the
    /// platform key.
    /// </summary>
    const string BUY_IOS = "<buy-ios-key>";
    const string CONFIRM_KEY = "<confirm-key>";
    const string BUY_ANDROID = "<buy-android-key>";
    const string BUY_KEY = "<buy-key>";
    const string PVP_KEY = "<pvp-key>";
    const string SAVE_KEY = "<save-key>";
    const string RESET_KEY = "<reset-key>";

    /// <summary>
    /// Path of the persisted command queue, set in Awake and used by SaveQueue and LoadQueue.
    /// </summary>
    static string logFile;
    
    DateTime sessionStart;
    
    public static WServerThread S;
    static AndroidJavaObject mWiFiManager;

    /// <summary>
    /// Each entry has a "state" of "new" or "sending"; the list is null until LoadQueue runs, so
    /// AddCommand must not be called before StartSession.
    /// </summary>
    static List<Dictionary<string, string>> cmdQueue;
    /// <summary>
    /// Last assigned event id; LoadQueue restores it from the highest "e" in the saved queue so ids
    /// keep increasing across restarts.
    /// </summary>
    static int eventID;
    /// <summary>
    /// Id of this session's start event, sent again as "i" in the session end event so the two can
    /// be paired.
    /// </summary>
    static int sessionEventID;

    /// <summary>
    /// An empty userID means not authorized; every timer and branch in Update depends on this.
    /// </summary>
    static volatile string userID = String.Empty;
    static volatile string cid;
    /// <summary>
    /// Both are times in Time.realtimeSinceStartup seconds at which the next upload or download may
    /// start.
    /// </summary>
    static volatile float nextTryUpload;
    static volatile float nextTryDownload;

    static volatile bool uploadInProgress;
    static volatile bool downloadInProgress;
    /// <summary>
    /// serverDataVersion and dataFileName both come from the auth response, and both must be
    /// non-empty before a download is attempted.
    /// </summary>
    static volatile string serverDataVersion = String.Empty;
    static volatile string dataFileName = String.Empty;
    static volatile string dataForced = String.Empty;
    /// <summary>
    /// In minutes; each use multiplies it into seconds, e.g. 5 gives a 300 s retry delay.
    /// </summary>
    static volatile int sendInterval = DEFAULT_SEND_INTERVAL;
        
    /// <summary>
    /// Set from server_time on authorization; GetServerTime adds the time elapsed since
    /// sessionStart.
    /// </summary>
    static DateTime serverTime = DateTime.UtcNow;
    /// <summary>
    /// Server time plus four hours, with moscowTimeReceived holding the realtime at which it
    /// arrived so GetMoscowTime can advance it.
    /// </summary>
    static DateTime moscowTime = DateTime.UtcNow + TimeSpan.FromHours(4);
    static float moscowTimeReceived = 0;
    /// <summary>
    /// Timestamp of the previous command; a newer command stamped earlier than this is flagged with
    /// z=1.
    /// </summary>
    static DateTime prevCmdDateTime = new DateTime(0);

    public static bool IsPvpEnabled = true;

    /// <summary>
    /// Refreshed every frame so the timers can be compared against one value.
    /// </summary>
    public static volatile float unityTime = 0;
    /// <summary>
    /// FIFO drained by SendPendingMessages; StopSession clears it, so messages still queued at
    /// pause are dropped.
    /// </summary>
    List<StatsMessage> outMessages = new List<StatsMessage>();

    /// <summary>
    /// Each ReportTimeCheat call makes exactly one later non-exception command carry z=1.
    /// </summary>
    int timeCheatCounter;
    /// <summary>
    /// Not reset by StartSession, so z1 is attached at most once for the lifetime of this object.
    /// </summary>
    bool DataCheaterReported;

    public void SendMessage(StatsMessage msg)
    {
        // Picked up by SendPendingMessages, which polls every 0.1 s.
        outMessages.Add(msg);
    }

    /// <summary>
    /// Schedules at most one transfer at a time, in priority order: the auth command, then a data
    /// update download, then queued events.
    /// </summary>
    void Update()
    {
        unityTime = Time.realtimeSinceStartup;

        // && binds tighter than ||, so this returns while any transfer runs, or when neither timer
        // is due yet.
        if (uploadInProgress || downloadInProgress || unityTime < nextTryUpload && unityTime < nextTryDownload)
            return;

        // While unauthorized the pack holds one command, which is the auth entry ReAuthorize put
        // at index 0.
        if (NotAuthorized()) // authorization
        {
            if (unityTime >= nextTryUpload)
            {
                var pack = GetNextCommandPack(1);
                if (pack.Length > 0)
                {
                    uploadInProgress = true;
                    StartCoroutine("SendCommand", pack);
                }
            }
        }
        else if (WSrvClient.S.UpdateEnabled && unityTime >= nextTryDownload) // download jsdata update
        {
            // Without pending update data the next download is pushed far away, sendInterval * 365
            // days in seconds (5 gives 157,680,000 s), until StartSession resets the timer.
            if (dataFileName != String.Empty && serverDataVersion != String.Empty)
            {
                downloadInProgress = true;
                StartCoroutine("DownloadUpdate");
            }
            else 
                nextTryDownload += sendInterval * 3600f * 24f * 365f;
        }
        else if (unityTime >= nextTryUpload) // send logs
        {
            // A queue head in "sending" belongs to a pack still in flight; if nothing can be sent,
            // the next check comes sendInterval minutes later.
            if (cmdQueue.Count > 0 && cmdQueue[0]["state"] == "new")
            {
                // At most 90 commands go in one request; any remaining commands wait for later
                // ticks.
                var pack = GetNextCommandPack(90);
                if (pack.Length > 0)
                {
                    uploadInProgress = true;
                    StartCoroutine("SendCommand", pack);
                }
            }
            else
                nextTryUpload = unityTime + sendInterval * 60;
        }
    }    

    /// <summary>
    /// Runs for the whole session, sending one message at a time in order and polling the list
    /// every 0.1 s when it is empty; StopAllCoroutines in StopSession ends it.
    /// </summary>
    IEnumerator SendPendingMessages()
    {    	    
        while(true)
        {
            if(outMessages.Count == 0)
            {
                yield return new WaitForSeconds(0.1f);
                continue;
            }
            StatsMessage message = outMessages[0];
            outMessages.RemoveAt(0);
            // The message is serialized as JSON with its id added under "req", and this exact text
            // is both signed and posted.
            JObject jobj = JObject.FromObject(message);
            jobj.Add("req", message.GetId());
            string strRequest = jobj.ToString();                        
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            // Unlike Sign, this signature covers cid and userID as well as the body, and it
            // travels in the STARBORN_SIG header, not in the URL.
            string contentSig = Useful.ByteArrayToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(cid + userID + strRequest + REQUEST_KEY)));
            System.Collections.Hashtable headers = new System.Collections.Hashtable();
            headers.Add("STARBORN_CID", cid);
            headers.Add("STARBORN_UID", userID);
            headers.Add("STARBORN_SIG", contentSig);
            // Up to MaxTry attempts with 5 s between them; any response whose status parses ends
            // the loop through break.
            int maxtry = message.MaxTry;
            do
            {
                 WWW www = new WWW(SocialStats.SERVER_URL + "message.php", Encoding.UTF8.GetBytes(strRequest), headers);
                Log.Info("WServer: SendPendingMessages: " + strRequest);
            	Log.Print("WServer: SendPendingMessages: " + strRequest);    	    	
                yield return www;
                try
                {
                    // A transport error counts as a failed attempt and falls through to the wait
                    // and retry.
                    bool error = !string.IsNullOrEmpty(www.error);                    
                    if (error)
                    {
                        Log.Print("SendPendingMessages failed: " + www.error);  
                        Log.Info("WServer: SendPendingMessages failed" + www.error);
                    }
                    else
                    {
                        JObject jresponse = JObject.Parse(www.text);
                        // A negative status is a final rejection: ProcessFail runs and there is no
                        // retry, and because break skips the loop condition maxtry stays positive
                        // and NotSend is not called.
                        if(jresponse["status"].Value<int>() < 0)                                        
                        {                            
                            if(message.ProcessFail != null)
                                message.ProcessFail(jresponse);
                            Log.Error("WServer: SendPendingMessages failed" + www.error);
                            break;
                        }
                        else
                        {
                            try
                            {              
                                StatsMessageResponse response = StatsMessageResponse.CreateResponse(jresponse);
                                if(response != null)
                                {
                                    // ProcessSuccess may return false to suppress the default
                                    // handling; a null handler means the default handling runs.
                                    bool keepHandling = (message.ProcessSuccess == null || message.ProcessSuccess(response));
                                    if(keepHandling)
                                        HandleMessageResponse(response);
                                }
                            }
                            catch(Exception e)
                            {
                                Log.Info("WServer: SendPendingMessages failed" + e.Message);
                            }
                            // Also reached when building or handling the response throws, so such
                            // messages are not retried either.
                            break;                    
                        }
                    }

                }
                catch(Exception e)
                {
                    // Parse failures, such as a non-JSON body or a missing "status", land here and
                    // count as a failed attempt.
                    Log.Error("WServer: SendPendingMessages exception" + e.Message);
                }
                yield return new WaitForSeconds(5f);
            }
            while(--maxtry > 0);
            // Only an exhausted loop gets here with maxtry at 0 or below: with MaxTry 3 the third
            // failure makes --maxtry 0 and NotSend runs, and MaxTry 0 or 1 still makes one
            // attempt.
            if(maxtry <= 0 && message.NotSend != null)
            	message.NotSend();
        }
    }
    
    /// <summary>
    /// Caches the WiFi manager statically and returns the MAC with separators removed.
    /// </summary>
    static string AndroidGetMacAddress()
    {
        if (Application.platform != RuntimePlatform.Android)
            return String.Empty;

        string s = String.Empty;
        if (mWiFiManager == null)
        {
            using (AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity"))
            {
                mWiFiManager = activity.Call<AndroidJavaObject>("getSystemService", "wifi");
            }
        }
        s = mWiFiManager.Call<AndroidJavaObject>("getConnectionInfo").Call<string>("getMacAddress");
        StringBuilder str = new StringBuilder(32);
        // Takes the two-character groups at offsets 0, 3, 6, 9, 12 and 15, so it expects the
        // 17-character "aa:bb:cc:dd:ee:ff" form and turns it into "aabbccddeeff"; a shorter string
        // throws ArgumentOutOfRangeException.
        str.Append(s.Substring(0, 2)).Append(s.Substring(3, 2)).Append(s.Substring(6, 2))
            .Append(s.Substring(9, 2)).Append(s.Substring(12, 2)).Append(s.Substring(15, 2));
        return str.ToString();
    }

    public static string getMacAddress()
    {
        if (NativePlugin.IsAndroid())
        {
            return AndroidGetMacAddress();
        }
        else
        {
            string res = String.Empty;
            // Off Android, returns the first interface whose PhysicalAddress text is non-empty, or
            // an empty string when none has one.
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in networkInterfaces)
            {
                PhysicalAddress pa = ni.GetPhysicalAddress();
                if (pa.ToString() != String.Empty)
                {
                    res = pa.ToString();
                    break;
                }
            }
            return res;
        }
    }

    /// <summary>
    /// Sets the singleton and the queue path, and derives cid: OpenUDID on iOS and Android,
    /// otherwise twelve zeros followed by the MAC text.
    /// </summary>
    void Awake()
    {
        S = this;
        logFile = NativePlugin.GetDocumentsDirectory() + "wserver_data.queue";
        string openUdid = (NativePlugin.IsIOS() || NativePlugin.IsAndroid()) ? NativePlugin.GetOpenUDID() : ("000000000000" + getMacAddress());
        cid = openUdid;
    }
    
    void Start()
    {
        StartSession();
    }

    /// <summary>
    /// Clears every value the server set so nothing stale is used before the new authorization,
    /// then makes both timers due at once and clears userID so Update authorizes again.
    /// </summary>
    void StartSession()
    {
        UseFlurry = String.Empty;
        UseMAT = String.Empty;
        UseAppsFlyer = String.Empty;
        UseChartboost = String.Empty;
        UseTapjoy = String.Empty;        
        UseWebmedia = String.Empty;
        UseDev2Dev = String.Empty;
        TimeCheater = String.Empty;
        BuyCheater = String.Empty;
        DataCheater = String.Empty;
        RecordCheater = String.Empty;        
        AppStoreVersion = String.Empty;
        AppStoreVersionForced = String.Empty;
        sessionStart = DateTime.UtcNow;
        UpdatedActions = String.Empty;
        RestoreUser = String.Empty;
        HDID = 0;
        HDCredits = 0;
        HDDiamonds = 0;

        float now = Time.realtimeSinceStartup;
        nextTryDownload = now;
        nextTryUpload = now;
        uploadInProgress = false;
        downloadInProgress = false;
        userID = String.Empty;
        IsTesterAccount = String.Empty;
        IsPvPLogSending = false;
        IsSaveGameSending = false;

        // Rebuilds the queue from the file StopSession wrote and puts the auth command and session
        // start event into it.
        LoadQueue();

        ResetConnectionErrors();        

        // Started by name so that StopAllCoroutines in StopSession stops it.
        StartCoroutine("SendPendingMessages");
    }
    
    void OnApplicationPause(bool pause)
    {
        // Each resume is a new session with a fresh authorization.
        if (pause)
            StopSession();
        else
            StartSession();
    }        

    void OnApplicationQuit()
    {
        StopSession();
    }

    void OnDestroy()
    {
        StopSession();
    }
    
    /// <summary>
    /// Cancels in-flight requests, then records the money snapshot and the session end event and
    /// persists the queue; entries left in "sending" are saved too and come back as "new".
    /// </summary>
    public void StopSession()
    {
        StopAllCoroutines();
        // Without PlayerContext or SocialStats it returns before SaveQueue, so the queue is not
        // written in that case.
        if(PlayerContext.S == null || SocialStats.S == null)
            return;
        TimeSpan time = DateTime.UtcNow - sessionStart;
        if (PlayerContext.S != null)
        {
            AddCommand(new Dictionary<string, string>()
            {
                { "cmd", "event" },
                { "c", CMD_MONEY },
                { "p", PlayerContext.S.GameMoney.ToString() },
                { "l", PlayerContext.S.Level.ToString() },
                { "m", PlayerContext.S.RealMoney.ToString() }
            });
            // Session end event: "i" matches the start event's id and "p" is the session length in
            // whole seconds, e.g. 90.6 s becomes 91 through Convert.ToInt32 rounding.
            AddCommand(new Dictionary<string, string>() 
            { 
                { "cmd", "event" }, 
                { "c", "1" }, 
                { "a", "1" }, 
                { "i", sessionEventID.ToString() }, 
                { "l", PlayerContext.S.Level.ToString() }, 
                { "p", Convert.ToInt32(time.TotalSeconds).ToString() } 
            });
        }

        SaveQueue();

        outMessages.Clear();
    }

    // Server indicated we should send transactions to analitics services
    public static string UseFlurry {
        get;
        private set;
    }

    public static string UseMAT {
        get;
        private set;
    }

    public static string UseAppsFlyer {
        get;
        private set;
    }

    public static string UseChartboost {
        get;
        private set;
    }

    public static string UseWebmedia {
        get;
        private set;
    }

    public static string UseTapjoy {
        get;
        private set;
    }

    public static string UseDev2Dev {
        get;
        private set;
    }

    /// <summary>
    /// These four take the tc, bc, dc and rc response values; DoResetPlayer with agree sets the
    /// first three to "0" after the server confirms.
    /// </summary>
    public static string TimeCheater {
        get;
        private set;
    }

    public static string BuyCheater {
        get;
        private set;
    }

    public static string DataCheater {
        get;
        private set;
    }

    public static string IsTesterAccount {
        get;
        private set;
    }

    /// <summary>
    /// Filled from the googleplay_version response key.
    /// </summary>
    public static string AppStoreVersion { get; private set; }

    public static string AppStoreVersionForced { get; private set; }

	/// <summary>
	/// Holds the base64-decoded UTF-8 text of the "actions" response key.
	/// </summary>
	public static string UpdatedActions {
		get;
		set;
	}

    public static string RecordCheater {
        get;
        set;
    }

    /// <summary>
    /// A non-empty value from the server starts RestoreSaveGame.
    /// </summary>
    public static string RestoreUser {
        get;
        set;
    }

    /// <summary>
    /// Set from the lgr response value XORed with a fixed constant, or from PlayerContext after a
    /// save upload succeeds; 0 when lgr is absent.
    /// </summary>
    public static int LastServerGameRevision {
        get;
        set;
    }

    public static string LastServerGuid {
        get;
        set;
    }

    /// <summary>
    /// The three HD values are set together, either from hdi/hdc/hdd when all three parse or from a
    /// gift response.
    /// </summary>
    public static int HDID
    {
        get;
        set;
    }

    public static int HDCredits
    {
        get;
        set;
    }

    public static int HDDiamonds
    {
        get;
        set;
    }

    /// <summary>
    /// These flags make later calls to SendPvPLog or SendSaveGame return while a send is still in
    /// progress.
    /// </summary>
    static bool IsPvPLogSending { get; set; }

    static bool IsSaveGameSending { get; set; }

    /// <summary>
    /// Sliding window of the last five SendCommand outcomes, oldest at index 0, where true means a
    /// failure.
    /// </summary>
    const int MAX_CONN_ERRORS = 5;
    static bool[] connectionErrors = new bool[MAX_CONN_ERRORS];

    static void ResetConnectionErrors()
    {
        for (int i=0; i<MAX_CONN_ERRORS; i++)
        {
            connectionErrors[i] = false;
        }
    }

    static void RegisterConnectonError(bool error)
    {
        // Shifts every entry one place toward index 0 and writes the newest result at index 4,
        // dropping the oldest.
        for (int i = 0; i < 4; ++i )
        {
            connectionErrors[i] = connectionErrors[i + 1];
        }
        connectionErrors[4] = error;

        StringBuilder sb = new StringBuilder();
        sb.Append("Connection errors: ");
        for (int i=0; i<MAX_CONN_ERRORS; i++)
        {
            sb.Append(connectionErrors[i]);
            sb.Append(" ");
        }
        Log.Print(sb.ToString());
    }

    /// <summary>
    /// True if any of the last five attempts failed, so a single failure is reported until five
    /// more results have pushed it out.
    /// </summary>
    public static bool IsConnectionUnstable()
    {
        for (int i = 0; i < MAX_CONN_ERRORS; i++)
        {
            if (connectionErrors[i])
                return true;
        }
        return false;
    }

    static bool NotAuthorized()
    {
        lock (userID)
            return userID == String.Empty;
    }

    public static string GetCID()
    {
        return cid;
    }

    public static string GetUserID()
    {
        return userID;
    }

    public static string GetDataVersion()
    {
        return serverDataVersion;
    }

    public static int GetSendInterval()
    {
        return sendInterval;
    }

    public DateTime GetServerTime()
    {
        // Before authorization serverTime is still the device UTC time from static initialization.
        TimeSpan dt = DateTime.UtcNow - sessionStart;
        return serverTime + dt;
    }

    public static DateTime lastMoscowTime = DateTime.UtcNow + TimeSpan.FromHours(4);
    public static DateTime GetMoscowTime()
    {
        // Advances the received time by the realtime elapsed since it arrived, and caches the
        // result for exception commands in AddCommand.
        lastMoscowTime = moscowTime.AddSeconds((double)(Time.realtimeSinceStartup - moscowTimeReceived));
        return lastMoscowTime;
    }

    public static string Sign(string s, string key)
    {
        // Returns "&sig=" plus the 32 lowercase hex digits of MD5(s + key), ready to append to a
        // query string.
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(s + key));
        StringBuilder sigstr = new StringBuilder();
        sigstr.Append("&sig=");
        for (int i = 0; i < hash.Length; i++)
        {
            sigstr.Append(hash[i].ToString("x2"));
        }
        return sigstr.ToString();
    }

    /// <summary>
    /// Folds command b into a, the last queued command, instead of queueing it; b's own e and t are
    /// discarded.
    /// </summary>
    private static bool TryMergeCommands(Dictionary<string, string> a, Dictionary<string, string> b)
    {
        if (a.ContainsKey("c") && b.ContainsKey("c"))
        {
            // Merges only general metric events whose a, i and l all match; AddCommand fills those
            // keys with defaults before calling this.
            if (a["c"] == b["c"] && a["c"] == CMD_GENERAL_METRIC.ToString() && a["a"] == b["a"] && a["i"] == b["i"] && a["l"] == b["l"])
            {
                // Only these action codes are treated as summable counters.
                if (a["a"] == "1"
                    || a["a"] == "5"
                    || a["a"] == "7"
                    || a["a"] == "8"
                    || a["a"] == CMD_ACTION
                    || a["a"] == CMD_LEVEL_UP_REPUTATION
                    || a["a"] == "22")
                {
                    // Sums p and m, e.g. p of 3 and 4 gives 7; non-numeric values make
                    // Convert.ToInt32 throw.
                    a["p"] = (Convert.ToInt32(a["p"]) + Convert.ToInt32(b["p"])).ToString();
                    a["m"] = (Convert.ToInt32(a["m"]) + Convert.ToInt32(b["m"])).ToString();
                    return true;
                }
            }
        }
        return false;
    }

    public void ReportTimeCheat()
    {
        timeCheatCounter++;
    }

    public void AddCommand(Dictionary<string, string> cmd)
    {
        // The id is taken before any merge, so a merged command still uses up an id and leaves a
        // gap in "e".
        eventID++;        

        cmd["e"] = eventID.ToString();
        cmd["state"] = "new";

        // Exception commands use the cached lastMoscowTime, and all others use device UTC plus
        // four hours.
        DateTime timestamp = cmd["cmd"] == "exception" ? lastMoscowTime : DateTime.UtcNow + TimeSpan.FromHours(4);
        // A timestamp earlier than the previous command's means the clock went back, so z=1 is
        // set.
        if (prevCmdDateTime > timestamp && cmd["cmd"] != "exception")
            cmd["z"] = "1";
        if (cmd["cmd"] != "exception")
        {
            if (timeCheatCounter > 0)
            {
                cmd["z"] = "1";
                timeCheatCounter--;
            }
            // Exception commands are never flagged, and z1 is only added once.
            if (Data.EditorParsedData.S.DataCheater && !DataCheaterReported)
            {
                cmd["z1"] = "1";
                DataCheaterReported = true;
            }
        }

        // Updated for exception commands as well.
        prevCmdDateTime = timestamp;
        cmd["t"] = timestamp.ToString("yyyy-MM-dd HH:mm:ss");
        // Every command gets a, l, p, i and m so the merge comparison and the pack always find
        // these keys.
        if (!cmd.ContainsKey("a"))
            cmd["a"] = "0";
        if (!cmd.ContainsKey("l"))
            cmd["l"] = "0";
        if (!cmd.ContainsKey("p"))
            cmd["p"] = "0";
        if (!cmd.ContainsKey("i"))
            cmd["i"] = "0";
        if (!cmd.ContainsKey("m"))
            cmd["m"] = "0";


        lock (cmdQueue)
        {
            // Never merges into an entry in "sending", because its pack is already built and the
            // entry is removed on success, which would lose the merged counts.
            if (cmdQueue.Count == 0 || cmdQueue[cmdQueue.Count - 1]["state"] == "sending" || !TryMergeCommands(cmdQueue[cmdQueue.Count - 1], cmd))
                cmdQueue.Add(cmd);
        }
    }

    /// <summary>
    /// Builds "cid=..&amp;user_id=..&amp;d[0][cmd]=..&amp;d[0][e]=..." for up to maxCommands
    /// entries, where 0 or less means all, then appends Sign over the body.
    /// </summary>
    string GetNextCommandPack(int maxCommands)
    {
        if (cmdQueue.Count == 0)
            return String.Empty;

        StringBuilder sb = new StringBuilder(16384);
        sb.Append("cid=");
        sb.Append(Uri.EscapeDataString(cid));
        sb.Append("&");
        // user_id is left out before authorization, so the auth pack identifies the client only by
        // cid.
        lock (userID)
        {
            if (userID != String.Empty)
            {
                sb.Append("user_id=");
                sb.Append(userID);
                sb.Append("&");
            }
        }

        // Each included entry is marked "sending" so SendCommand can afterwards remove or revert
        // exactly these entries.
        int i = 0;
        while (i < cmdQueue.Count)
        {
            Dictionary<string, string> cmd = cmdQueue[i];
            cmd["state"] = "sending"; // can be treat during the sending
            foreach (var k in cmd.Keys) 
            {
                if (k == "state") 
                {
                    continue;
                }
                else if (cmd[k].Length == 0) 
                {
                    // Empty values are still sent, as the key with nothing after "=".
                    Log.Print("cmd[" + k + "] is ZERO LENGTH!!!");
                    sb.AppendFormat("d[{0}][{1}]=&", i, k);
                }
                else 
                {
                    sb.AppendFormat("d[{0}][{1}]={2}&", i, k, Uri.EscapeDataString(cmd[k]));
                }
            }

            i++;
            // With maxCommands 1, only the entry at index 0 is sent.
            if (maxCommands > 0 && i == maxCommands)
                break;
        }

        // The body always starts with "cid=", so this only drops the trailing "&".
        if (sb.Length > 0)
            sb.Length--;

        // The signature covers the whole body, e.g. "cid=X&d[0][cmd]=auth..." followed by "&sig="
        // and 32 hex digits.
        sb.Append(Sign(sb.ToString(), REQUEST_KEY));
        return sb.ToString();
    }

    public static Dictionary<string, string> StrToDict(string res)
    {
        // Parses "key=value" lines; lines without "=" are skipped and a later duplicate key
        // overwrites an earlier one.
        string[] a = res.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        Dictionary<string, string> dict = new Dictionary<string,string>();
        foreach (string s in a)
        {
            // Splits at the first "=", so values may themselves contain "=".
            int eq = s.IndexOf('=');
            if (eq < 0)
                continue;
            string key = s.Substring(0, eq);
            string val = s.Substring(eq + 1);
            // Turns the two-character sequence \n back into a newline when it appears after the
            // first character, reversing DictToStr.
            if (val.IndexOf("\\n") > 0)
                val = val.Replace("\\n", "\n");

            dict[key] = val;
        }
        return dict;
    }

    public static string DictToStr(Dictionary<string, string> dict)
    {
        StringBuilder sb = new StringBuilder(16384);
        foreach (string k in dict.Keys)
        {
            // Each newline in a value is written as \n so that one line holds one key.
            sb.AppendFormat("{0}={1}\n", k, dict[k].Replace("\n", "\\n"));
        }
        sb.Append("\n"); // record delimeter

        return sb.ToString();
    }

    void SaveQueue()
    {
        lock (cmdQueue)
        {
            StringBuilder sb = new StringBuilder(16384);
            // The auth command is left out because ReAuthorize builds a fresh one in every
            // session; the logged count still includes it.
            for (int i = 0; i < cmdQueue.Count; i++)
            {
                if (cmdQueue[i]["cmd"] == "auth")       // always resend auth command
                {
                    continue;
                }
                sb.Append(DictToStr(cmdQueue[i]));
            }
            // The file is overwritten each time, so it holds only the commands not yet
            // acknowledged.
            TextWriter f = File.CreateText(logFile);
            f.Write(sb.ToString());
            f.Close();
            NativePlugin.ExcludeFromBackup(logFile);
            Log.Print(">> SaveQueue " + cmdQueue.Count + " commands");    
        }
    }

    void LoadQueue()
    {
        // Discards the in-memory queue, which is why StopSession must save it first.
        cmdQueue = new List<Dictionary<string, string>>();
        eventID = 0;

        string data = String.Empty;
        
        if (File.Exists(logFile))
        {
            TextReader f = File.OpenText(logFile);
            data = f.ReadToEnd();
            f.Close();
        }

        // Records are separated by the blank line DictToStr writes, e.g. "cmd=event\nc=1\n\n".
        string[] packages = data.Split(new string[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < packages.Length; i++)
        {
            var cmd = StrToDict(packages[i]);
            // Restores eventID to the highest saved id so new ids do not repeat.
            if(cmd.ContainsKey("e"))
                eventID = Math.Max(eventID, Convert.ToInt32(cmd["e"]));
            // Entries saved as "sending" were never acknowledged, so they are queued again for
            // sending.
            cmd["state"] = "new";
            cmdQueue.Add(cmd);
        }

        int count = cmdQueue.Count;
        Log.Print(">> LoadQueue " + count + " commands, eventID: " + eventID);

        // Restores prevCmdDateTime from the last saved command so the backward-clock check carries
        // across restarts.
        if(count > 0 && cmdQueue[count - 1].ContainsKey("t"))
        {
            if(DateTime.TryParseExact(cmdQueue[count-1]["t"], 
                                      "yyyy-MM-dd HH:mm:ss", 
                                      System.Globalization.CultureInfo.InvariantCulture, 
                                      System.Globalization.DateTimeStyles.None, 
                                      out prevCmdDateTime))
            {
                Log.Print("Date Parse ok: " + prevCmdDateTime.ToString());       
            }
        }

        ReAuthorize();
        sessionEventID = eventID;
    }

    void ReAuthorize()
    {    
        string serverData;
        try
        {
            // Reads the data version file written by DownloadUpdate; if it is missing or
            // unreadable the auth command reports an empty version.
            using (StreamReader reader = new StreamReader(NativePlugin.GetDocumentsDirectory() + SaveManager.ClientVersion.Replace(".","_") + "_" + NativePlugin.GetLanguage() + "_data_version.txt", Encoding.UTF8))
            {
                serverData = reader.ReadToEnd();
            }
        }
        catch (Exception)
        {
            serverData = String.Empty;
        }        

        if (NotAuthorized())
        {
            // Inserted at index 0 so that the single-command pack Update sends while unauthorized
            // is this auth command.
            cmdQueue.Insert(0, new Dictionary<string, string>()
            {
                { "cmd", "auth" },
                { "state", "new" },
                { "lang", NativePlugin.GetLanguage() },
                { "model", NativePlugin.GetModel() },
                { "version", NativePlugin.GetVersion() },
                { "client", SaveManager.ClientVersion },
                { "data", serverData },
                { "country", NativePlugin.GetCountry() },
                { "save", (SaveManager.ExistSaveFile() ? "y" : "n") },
                { "open_udid", NativePlugin.GetOpenUDID() },
                { "adv_id", NativePlugin.GetAdvertisingID() },
                { "idfv", NativePlugin.GetIdentifierForVendor() },
                { "mac", getMacAddress() },
                { "platform", NativePlugin.GetPlatformID().ToString() }
            });
        }
        // Session start event (c=1, a=0); LoadQueue stores its id as sessionEventID.
        AddCommand(new Dictionary<string, string>()
        { 
            { "cmd", "event" },
            { "c", "1" },
            { "a", "0" }
        });
    }

    IEnumerator SendCommand(string body)
    {
        // Posts the pack; cid is repeated in the query string.
        WWW www = new WWW(SocialStats.SERVER_URL + "request.php?cid=" + cid, System.Text.Encoding.UTF8.GetBytes(body));
        Log.Info("WServer: SendCommand: " + body);
        Log.Print("WServer: SendCommand: " + body);
        yield return www;
        bool notify = false;

        bool error = !string.IsNullOrEmpty(www.error);

        // Every attempt, successful or not, goes into the instability window.
        RegisterConnectonError(error);

        if (error)
        {
            Log.Print("Sendcommand failed: " + www.error);            
            if (NotAuthorized())
            {
                nextTryUpload += sendInterval * 60;
                Log.Info("WServer: Auth failed. Will retry in " + sendInterval + " min");
                Log.Print("WServer: Auth failed. Will retry in " + sendInterval + " min");
            }
            else
            {
                nextTryUpload += sendInterval * 60;
                Log.Info("WServer: SendCommand failed. Will retry in " + sendInterval + " min");
                Log.Print("WServer: SendCommand failed. Will retry in " + sendInterval + " min");
            }
            // On a transport error the entries in flight go back to "new" so the next pack
            // includes them again.
            lock (cmdQueue)
                foreach (var c in cmdQueue)
                    if (c["state"] == "sending")
                        c["state"] = "new";
            uploadInProgress = false;
            yield break;
        }
        
        // Any non-error reply acknowledges the pack; only a reply longer than one character is
        // parsed as key=value lines.
        if (www.text.Length > 1)
        {
            Log.Print("WServer: responce received\n" + www.text);
            // user_id must parse as Int32, otherwise it is cleared and the client stays
            // unauthorized.
            var resDict = StrToDict(www.text);
            if (resDict.ContainsKey("user_id"))
            {
                userID = resDict["user_id"];

                int iTemp;
                if (!Int32.TryParse(userID, out iTemp))
                {
                    userID = String.Empty;
                }
                else
                {
                    nextTryUpload += sendInterval;
                    string tempStr = resDict.ContainsKey("data_version") ? resDict["data_version"] : String.Empty;
                    serverDataVersion = tempStr;
                    dataFileName = resDict.ContainsKey("update_data") ? resDict["update_data"] : String.Empty;
                    // A present but unparsable send_interval falls back to the default; when the
                    // key is absent the current value stays.
                    if (resDict.ContainsKey("send_interval") && !Int32.TryParse(resDict["send_interval"], out sendInterval))
                        sendInterval = DEFAULT_SEND_INTERVAL;
                    if (resDict.ContainsKey("server_time"))
                    {
                        // server_time is parsed as local time and converted to UTC, and moscowTime
                        // is four hours ahead of it.
                        serverTime = TimeZone.CurrentTimeZone.ToUniversalTime(DateTime.Parse(resDict["server_time"]));
                        moscowTime = serverTime + TimeSpan.FromHours(4);
                        moscowTimeReceived = Time.realtimeSinceStartup;
                    }
                    UseFlurry = resDict.ContainsKey("use_flurry") ? resDict["use_flurry"] : String.Empty;
                    UseMAT = resDict.ContainsKey("use_mat") ? resDict["use_mat"] : String.Empty;
                    UseAppsFlyer = resDict.ContainsKey("use_af") ? resDict["use_af"] : String.Empty;
                    UseChartboost = resDict.ContainsKey("use_chartboost") ? resDict["use_chartboost"] : String.Empty;
                    UseWebmedia = resDict.ContainsKey("use_webmedia") ? resDict["use_webmedia"] : String.Empty;
                    UseTapjoy = resDict.ContainsKey("use_tapjoy") ? resDict["use_tapjoy"] : String.Empty;
                    UseDev2Dev = resDict.ContainsKey("use_dev2dev") ? resDict["use_dev2dev"] : String.Empty;
                    TimeCheater = resDict.ContainsKey("tc") ? resDict["tc"] : String.Empty;
                    BuyCheater = resDict.ContainsKey("bc") ? resDict["bc"] : String.Empty;
                    DataCheater = resDict.ContainsKey("dc") ? resDict["dc"] : String.Empty;
                    RecordCheater = resDict.ContainsKey("rc") ? resDict["rc"] : String.Empty;
                    RestoreUser = resDict.ContainsKey("restore_user") ? resDict["restore_user"] : String.Empty;
                    if (RestoreUser != String.Empty)
                        StartCoroutine("RestoreSaveGame");

                    // The lgr value is XORed with a fixed constant before storing; Int32.Parse
                    // throws on a non-numeric value.
                    LastServerGameRevision = resDict.ContainsKey("lgr") ? (Int32.Parse(resDict["lgr"]) ^ 628031965) : 0;
                    LastServerGuid = resDict.ContainsKey("lgid") ? (resDict["lgid"]) : String.Empty;

                    // PvP stays enabled unless the server sends exactly "0".
                    IsPvpEnabled = !resDict.ContainsKey("pvp") || resDict["pvp"] != "0";
                    dataForced = resDict.ContainsKey("data_forced") ? resDict["data_forced"] : String.Empty;
                    AppStoreVersion = resDict.ContainsKey("googleplay_version") ? resDict["googleplay_version"] : String.Empty;
                    AppStoreVersionForced = resDict.ContainsKey("appstore_version_forced") ? resDict["appstore_version_forced"] : String.Empty;
                    // The actions payload is base64 and decodes to UTF-8 text.
                    UpdatedActions = resDict.ContainsKey("actions") ? Encoding.UTF8.GetString(Convert.FromBase64String(resDict["actions"])) : String.Empty;
                    // All three HD values must be present and parse, otherwise the previous values
                    // stay.
                    if (resDict.ContainsKey("hdi") && resDict.ContainsKey("hdc") && resDict.ContainsKey("hdd"))
                    {
                        int hdi=0, hdc=0, hdd=0;
                        if(Int32.TryParse(resDict["hdi"], out hdi)
                            && Int32.TryParse(resDict["hdc"], out hdc)
                            && Int32.TryParse(resDict["hdd"], out hdd))
                        {
                            HDCredits = hdc;
                            HDDiamonds = hdd;
                            HDID = hdi; 
                        } 
                    }
                    // notify is only set when a valid user_id arrived, which triggers the resend
                    // work below.
                    notify = true;
                }
            }
            // Called for every parsed reply, including ones without user_id.
            PlayerContext.S.OnAuthorized();
        }
        else
        {
            // if cmdQueue is large (existing saved queue for example), try sending more frequently
            nextTryUpload += (cmdQueue.Count > 100) ? sendInterval * 10 : sendInterval * 60;            
        }

        // Still unauthorized: the pack is kept, so the auth command is sent again after another
        // delay.
        if (NotAuthorized())
        {
            nextTryUpload += sendInterval * 60;
            Log.Print("WServer: Auth failed. Will retry in " + sendInterval + " min");
            Log.Info("WServer: Auth failed. Will retry in " + sendInterval + " min");
            uploadInProgress = false;
            yield break;
        }

        // remove sent messages
        lock (cmdQueue)
        {
            // Removes only the acknowledged entries; commands added while the request was in
            // flight are "new" and stay.
            int i = 0;
            while (i < cmdQueue.Count)
            {
                if (cmdQueue[i]["state"] == "sending")
                    cmdQueue.RemoveAt(i);
                else
                    i++;
            }            
        }

        // After a successful authorization, transactions and PvP logs are resent unless the player
        // context is loading.
        if (notify)
        {
            PlayerContext.S.OnReconnectToStatServer();
            Debug.Log("Notify Resent");
            if (SocialStats.S != null && !PlayerContext.S.IsLoading)
            {
                SocialStats.S.ReSentTransactions();
                SendPvPLog();
            }
        }

        uploadInProgress = false;
    }

    /// <summary>
    /// Only gift responses are acted on, and every other response type is ignored.
    /// </summary>
    void HandleMessageResponse(StatsMessageResponse response)
    {			
        StatsMessageResponseGift gift_response = response as StatsMessageResponseGift;
        if (gift_response != null)
        {
            HandleNewGift(gift_response);
            return;
        }
    }

    void HandleNewGift(StatsMessageResponseGift gift)
    {
        // A gift replaces the HD values outright.
        HDCredits = gift.Credits;
        HDDiamonds = gift.Diamonds;
        HDID = gift.TransId;
    }

    /// <summary>
    /// Downloads the update zip named by dataFileName and the language, writes it to temp.zip, and
    /// extracts it into jsdata/&lt;version&gt;/&lt;language&gt;.
    /// </summary>
    IEnumerator DownloadUpdate()
    {        
        string url = SocialStats.UPDATE_URL + dataFileName + "_" + NativePlugin.GetLanguage() + ".zip";
        string zipName = NativePlugin.GetTempDirectory() + "temp.zip";
        string extractName = NativePlugin.GetDocumentsDirectory() + "jsdata/" + serverDataVersion + "/" + NativePlugin.GetLanguage();
        WWW www = new WWW(url);
        Log.Print("Downloading update: " + url);
        yield return www;
        bool error = !string.IsNullOrEmpty(www.error);
        if (error)
        {
            Log.Info("WServer: download error: " + www.error);
            Log.Print("WServer: download error: " + www.error);
            nextTryDownload += sendInterval * 60;
            downloadInProgress = false;
            yield break;
        }
        else
        {
            Log.Info("WServer: download ok ");
            Log.Print("WServer: download ok ");
            try
            {
                Log.Info(String.Format("zip: length {0}, name {1}", www.bytes.Length, zipName));
                // temp.zip is overwritten on each download.
                File.WriteAllBytes(zipName, www.bytes);
            }
            catch (Exception e)
            {
                Log.Error(e);
                nextTryDownload += sendInterval * 60;
                downloadInProgress = false;
                yield break;
            }
        }

        Log.Info("zip file saved");
        try
        {
            Log.Info("create data dir " + extractName);
            Directory.CreateDirectory(extractName);
            Log.Info("unzipping update file");
            int numFiles = ZlibPlugin.UnzipFile(zipName, extractName);
            Log.Info("extracted files count " + numFiles);
            // Fewer than 80 extracted files counts as a failed extraction, retried after
            // sendInterval * 600 s (3000 s for 5); errors retry after sendInterval * 60 s.
            if(numFiles >= 80)
            {
                string fileListPath = Path.Combine(extractName, Data.EditorParsedData.FileListName);
                Log.Info("writing encoded filelist");
                Useful.WriteEncodedFile(fileListPath, File.ReadAllText(fileListPath, Encoding.UTF8));
                Log.Info("encoded filelist written");
                string actionsPath = Path.Combine(extractName, Data.EditorParsedData.ActionsFileName);
				Log.Info("writing encoded actions");
                Useful.WriteEncodedFile(actionsPath, File.ReadAllText(actionsPath, Encoding.UTF8));
				Log.Info("encoded actions written");
                NativePlugin.ExcludeFromBackup(extractName);
                Log.Info("Extracted " + numFiles + " files");
                Log.Print("Extracted " + numFiles + " files");
                // Writes the same version file ReAuthorize reads, so the next auth command reports
                // the new data version.
                string strFile = NativePlugin.GetDocumentsDirectory() + SaveManager.ClientVersion.Replace(".", "_") + "_" + NativePlugin.GetLanguage() + "_data_version.txt";
                using (StreamWriter writer = new StreamWriter(strFile, false))
                {
                    writer.Write(serverDataVersion);
                }
                NativePlugin.ExcludeFromBackup(strFile);
                WSrvClient.S.UpdateDownloaded = serverDataVersion;
                // A restart is requested only when data_forced was exactly "1".
                WSrvClient.S.UpdateNeedRestart = (dataForced == "1");
                // Pushes the next download far away because the update is now installed.
                nextTryDownload += sendInterval * 3600f * 24f * 365f;
            }
            else
            {
                Log.Info("Extract failed");
                nextTryDownload += sendInterval * 600;
            }
            downloadInProgress = false;
        }
        catch (Exception e)
        {
            Log.Info(e);
            nextTryDownload += sendInterval * 60;
            downloadInProgress = false;
        }
    }

    public void ReportFacebookData()
    {
        StartCoroutine("DoReportFacebookData");
    }

    IEnumerator DoReportFacebookData()
    {
        // One attempt only; FacebookDataReported is set only when the request succeeds.
        WWW www = new WWW(SocialStats.SERVER_URL + "fbdata.php?u=" + userID, Encoding.UTF8.GetBytes(SocialStats.S.FacebookData));
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            SocialStats.S.FacebookDataReported = true;
        }
    }

    public void SendSaveGame(string info)
    {
        // A second call while an upload is in progress is ignored.
        if (IsSaveGameSending)
            return;

        StartCoroutine("DoSendSaveGame", info);
        IsSaveGameSending = true;
    }

    IEnumerator DoSendSaveGame(string shortName)
    {
        string path = Useful.GetSavePath();
        string savePath = Path.Combine(path, "save.txt");
        // Posts save.txt; the r parameter is added only while the save is not yet on the server,
        // computed as (SaveIncrement + 24279) XOR a fixed constant.
        WWW www = new WWW(
            SocialStats.SERVER_URL + "save.php?u=" + userID +
            "&name=" + Uri.EscapeUriString(shortName) +
            (PlayerContext.S.SavedOnServer ? "" : ("&r=" + ((long)(PlayerContext.S.SaveIncrement + 24279) ^ 4173520657L))) + "&saveGuid=" + Uri.EscapeUriString(PlayerContext.S.SaveGuid) +
            "&saveIncrement=" + PlayerContext.S.SaveIncrement + "&su=" + PlayerContext.S.SavedUserID,
            File.ReadAllBytes(savePath));
        yield return www;
        // Only a reply of exactly "1" counts as stored; after that the revision and guid match the
        // uploaded save.
        if (string.IsNullOrEmpty(www.error) && www.text == "1")
        {
            Log.Print("Save sent ok: " + shortName);
            SocialStats.S.lastSendSave = GetServerTime();
            SocialStats.S.JustBoughtInBank = false;
            SocialStats.S.JustReachedLevel = false;
            SocialStats.S.JustExitPvP = false; 
            LastServerGameRevision = PlayerContext.S.SaveIncrement;
            LastServerGuid = PlayerContext.S.SaveGuid;
            PlayerContext.S.SaveSentToServer();
        }
        else
        {
            Log.Print("Save send error: " + shortName + ":" + www.error);
        }
        // The busy flag is cleared on success and on failure.
        IsSaveGameSending = false;
    }

    IEnumerator RestoreSaveGame()
    {
        WWW www;
        // Loops without waiting until a request succeeds with a non-empty body, then overwrites
        // the local save file with it.
        do
        {
            Log.Print("Requesting save game");
            string param = "u=" + userID;
            www = new WWW(SocialStats.SERVER_URL + "restore_save.php?sig=" + Sign(param, SAVE_KEY), Encoding.UTF8.GetBytes(param));
            yield return www;
        } while (!string.IsNullOrEmpty(www.error) || string.IsNullOrEmpty(www.text));
        string path = Useful.GetSavePath() + "save.txt";
        File.WriteAllBytes(path, www.bytes);
        Log.Print("Save restored");
    }

    public void SendLogs()
    {
        StartCoroutine("DoSendLogs");
    }

    IEnumerator DoSendLogs()
    {
        // Files are sorted by name and the last one in that order is never sent.
        string[] files = Directory.GetFiles(Log.GetLogPath(), "*_*_*_*_*.txt");
        if (files.Length == 0)
            yield break;
        System.Array.Sort(files);
        System.Array.Resize(ref files, files.Length - 1);
        foreach (string file in files)
        {
            string shortName = file;
            FileInfo info = new FileInfo(file);
            int pos = shortName.LastIndexOfAny(new char[] { '/', '\\' });
            if (pos >= 0)
                shortName = shortName.Substring(pos + 1);
            // Only names that compare greater than LastSentLog are sent, and a failure moves on to
            // the next file.
            if (shortName.CompareTo(SocialStats.S.LastSentLog) > 0)
            {
                WWW www = new WWW(SocialStats.SERVER_URL + "logs.php?u=" + userID + "&name=" + shortName, File.ReadAllBytes(file));
                yield return www;
                if (string.IsNullOrEmpty(www.error))
                {
                    if (shortName.CompareTo(SocialStats.S.LastSentLog) > 0)
                        SocialStats.S.LastSentLog = shortName;
                    Log.Print("Log sent ok: " + shortName);
                }
                else
                {
                    Log.Print("Log send error: " + shortName + ":" + www.error);
                }
            }
        }
    }

    public void SendTransaction(SSTransaction s)
    {
        StartCoroutine("DoSendTransaction", s);
    }

    /// <summary>
    /// Two stages: the receipt upload while sentToServer is below 2, then the confirm request,
    /// which runs even when the first stage failed.
    /// </summary>
    IEnumerator DoSendTransaction(SSTransaction t)
    {
        string key;
        string script;
        if (NativePlugin.IsIOS())
        {
            key = BUY_KEY + BUY_IOS;
            script = "confirm_buy";
        }
        else
        {
            key = BUY_KEY + BUY_ANDROID;
            script = "confirm_buy_gp";
        }
        // The receipt is the POST body and is also the signed text; the upload counts only when
        // the reply echoes the transaction id.
        if (t.sentToServer < 2)
        {
            string uri = SocialStats.SERVER_URL + script + ".php?u=" + userID + "&tid=" + t.transactionID + "&pid=" + t.productID + "&c=" + 
                        t.credits + "&cx=" + t.credits_x + "&d=" + t.diamonds + "&dx=" + t.diamonds_x + "&ts=" + t.time + "&bv=" + 
                        SaveManager.ClientVersion + "&p=" + t.price + "&dp=" + t.defaultPrice + "&cc=" + t.currencyCode + "&l=" + PlayerContext.S.Level + "&oid=" + t.objectID + 
                        WServerThread.Sign(t.receipt, key);
            Log.Print("Send transaction " + uri + "\n" + t.receipt);
            WWW www = new WWW(uri, Encoding.UTF8.GetBytes(t.receipt));
            yield return www;
            if (string.IsNullOrEmpty(www.error) && www.text == t.transactionID)
            {                
                t.sentToServer = 2;
            }
        }

        // The confirm request signs the transaction id with CONFIRM_KEY and posts it as the body.
        string uriconfirm = SocialStats.SERVER_URL + "confirm_d2d.php?u=" + userID + WServerThread.Sign(t.transactionID, CONFIRM_KEY);
        Log.Print("Confirm transaction " + uriconfirm + "\n");
        WWW wwwConfirm = new WWW(uriconfirm, Encoding.UTF8.GetBytes(t.transactionID));
        yield return wwwConfirm;
        // Only a one-character reply is accepted: "1" sets d2d to false, any other character sets
        // it to true, and sentToServer becomes 3.
        if (string.IsNullOrEmpty(wwwConfirm.error) && !string.IsNullOrEmpty(wwwConfirm.text) && wwwConfirm.text.Length == 1)
        {
            t.d2d = (wwwConfirm.text != "1");
            Log.Print("Confirm: " + t.d2d);
            t.sentToServer = 3;
            SocialStats.S.JustBoughtInBank = true;

            if (t.d2d && SocialStats.S.UseDev2Dev)
                Dev2DevPlugin.RealPayment(t.transactionID, Convert.ToSingle(t.price), t.currencyCode, t.productID);
        }
        else Log.Print("Confirm error");

        // The purchase is logged to Facebook whenever a stage has succeeded, i.e. sentToServer is
        // 2 or 3.
        if (t.sentToServer > 1 && SocialStats.S.UseFacebook)
        {
            FacebookPlugin.S.LogEventPurchase(Convert.ToSingle(t.price), t.currencyCode, t.productID, "iap", 1);
        }
    }

    public void SendPvPLog()
    {
        if (IsPvPLogSending)
            return;

        // An empty list starts nothing and leaves the busy flag clear.
        if (SocialStats.S.pvpLogs.Count <= 0)
            return;

        IsPvPLogSending = true;
        StartCoroutine("DoSendPvPLog");
    }

    IEnumerator DoSendPvPLog()
    {
        // Sends the oldest log first and removes it only on a reply of "1"; the first failure
        // stops the loop and leaves the rest for the next call.
        while (SocialStats.S.pvpLogs.Count > 0)
        {
            string log = SocialStats.S.pvpLogs[0];
            string uri = SocialStats.SERVER_URL + "pvp_log.php?u=" + userID + "&l=" + PlayerContext.S.Level + Sign(log, PVP_KEY);
            Log.Print("Sending PvP log: " + SocialStats.S.pvpLogs.Count);
            WWW www = new WWW(uri, Encoding.UTF8.GetBytes(log));
            yield return www;
            if (string.IsNullOrEmpty(www.error) && www.text == "1")
            {
                Log.Print("PvP log sent OK");
                SocialStats.S.pvpLogs.RemoveAt(0);
            }
            else
            {
                Log.Print("PvP log sent error: " + www.error + " code: " + www.text);
                break;
            }
        }

        IsPvPLogSending = false;
    }

    /// <summary>
    /// Null until GetRealBuys gets a non-empty successful reply, and reset to null at the start of
    /// every request.
    /// </summary>
    public List<SSTransaction> RealBuyTransactions { get; private set; }

    /// <summary>
    /// Callers start this coroutine themselves; each reply line is
    /// "productID;credits_x;diamonds_x", e.g. "pack1;100;5".
    /// </summary>
    public IEnumerator GetRealBuys()
    {
        RealBuyTransactions = null;
        string log = "u=" + userID;
        string uri = SocialStats.SERVER_URL + "real_buys.php?u=" + userID + Sign(log, BUY_KEY);
        Log.Print("Requesting real buys");
        WWW www = new WWW(uri, Encoding.UTF8.GetBytes(log));
        yield return www;
        // An empty successful reply leaves the list null and logs nothing.
        if (string.IsNullOrEmpty(www.error) && www.text.Length > 0)
        {
            RealBuyTransactions = new List<SSTransaction>();
            string[] ss = www.text.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string s in ss)
            {
                string[] subs = s.Split(new char[] { ';' });
                // Lines with fewer than three fields are skipped, and numbers that fail to parse
                // stay 0.
                if (subs.Length < 3)
                    continue;
                SSTransaction t = new SSTransaction();
                t.productID = subs[0];
                Int32.TryParse(subs[1], out t.credits_x);
                Int32.TryParse(subs[2], out t.diamonds_x);
                RealBuyTransactions.Add(t);
            }
        }
        else if (!string.IsNullOrEmpty(www.error))
        {   
            Log.Print("Error getting transactions list: " + www.error);
        }
    }

    public void ResetPlayer(bool agree)
    {
        StartCoroutine("DoResetPlayer", agree);
    }

    /// <summary>
    /// The request signs "u=..&amp;agree=.." with RESET_KEY and posts the same text as the body.
    /// </summary>
    IEnumerator DoResetPlayer(bool agree)
    {
        string log = "u=" + userID + "&agree=" + (agree ? "1" : "0");
        string uri = SocialStats.SERVER_URL + "reset_player.php?u=" + userID + Sign(log, RESET_KEY);
        Log.Print("ResetPlayer");
        WWW www = new WWW(uri, Encoding.UTF8.GetBytes(log));
        yield return www;
        if (string.IsNullOrEmpty(www.error) && www.text == "1")
        {
            Log.Print("Reset player OK");
            // Only an agreed reset confirmed with "1" clears the local cheater flags; a declined
            // reset only informs the server.
            if (agree)
            {
                BuyCheater = "0";
                DataCheater = "0";
                TimeCheater = "0";
            }
        }
    }
}
