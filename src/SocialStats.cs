/*
 * Keeps the player's persistent social, analytics, purchase and achievement state and routes game
 * events to Facebook and Twitter, several analytics and ad SDK plugins, the game server client
 * (WSrvClient/WServerThread) and the store plugins. SocialStats is a Json.NET-serialized
 * singleton: the constructor sets defaults, saved values then overwrite them, and Start must run
 * once per session to initialise the SDKs, achievements and sign-in. Report* methods skip events
 * already in alreadyReported, refresh the SDK on/off flags from the server, then post or track.
 * Purchases and gifts go into the shared transactions dictionary under transactionLock,
 * deduplicated by transaction ID. Facebook and Twitter actions are serialized by in-progress flags
 * and finished by polling Async chains.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Text;

using Data;
using Items;

/// <summary>
/// OptIn means only members marked JsonProperty are saved, private ones included; the in-progress
/// flags, IsPaused and CanReportAchievements are not saved, so they start from constructor values
/// on every load.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class SocialStats
{
	private const string APP_NAMESPACE = "YOUR_FB_APP_NAMESPACE";
    const string OBJ_URL_BASE = "http://files.example/sw/obj/";
	/// <summary>
	/// Appended to the end of every tweet these methods build, after the localized message.
	/// </summary>
	private const string TW_TAGS = " short.example/twp_Wanderers #android #androidgames #talritec";
	private const string APP_ID = "com.talritec.starbornwanderersandroid";

	/// <summary>
	/// Prepended to each achievement ID when CheckAchievementsToReport builds its report string, so
	/// "kill.any.10" is reported with this prefix in front.
	/// </summary>
	public static string AchievementPrefix = "com.talritec.starbornwanderershd.";

	public const string CREDITS_TEXT = "Credits";
	public const string DIAMONDS_TEXT = "Crystals";

	/// <summary>
	/// Type codes passed as the type argument of ReportSpendDiamonds, which forwards them to the
	/// server unchanged.
	/// </summary>
	public const int SPEND_DIAMONDS_ITEM = 1;
	public const int SPEND_DIAMONDS_FUEL = 2;
	public const int SPEND_DIAMONDS_EXTEND_CONTRACT = 3;
	public const int SPEND_DIAMONDS_RELOAD_CONTRACT = 4;
	public const int SPEND_DIAMONDS_COMPLETE_QUEST = 5;
	public const int SPEND_DIAMONDS_ABILITY = 6;

	public const string REPUTATION_AURI = "Auri";
	public const string REPUTATION_GEREDO = "Geredo";

	/// <summary>
	/// Set by every constructor call, so when Json.NET builds an instance through the public
	/// constructor while loading a save, S points at the loaded instance.
	/// </summary>
	public static SocialStats S { get; private set; }

	/// <summary>
	/// Per-SDK switches read before every plugin call; GetSDKUseFromServer can override most of
	/// them, but not UseFacebook, UseTwitter or UseGA.
	/// </summary>
	[JsonProperty]
	public bool UseFacebook { get; set; }
	[JsonProperty]
	public bool UseTwitter { get; set; }
	[JsonProperty]
	public bool UseFlurry { get; set; }
	[JsonProperty]
	public bool UseGA { get; set; }
	[JsonProperty]
	public bool UseMAT { get; set; }
	[JsonProperty]
	public bool UseAppsFlyer { get; set; }
	[JsonProperty]
	public bool UseChartboost { get; set; }
	[JsonProperty]
	public bool UseWebmedia { get; set; }
	[JsonProperty]
	public bool UseTapjoy { get; set; }
	[JsonProperty]
	public bool UseDev2Dev { get; set; }

	/// <summary>
	/// Private serialized backing values exposed through the public wrappers below, so the saved
	/// JSON keeps these member names.
	/// </summary>
	[JsonProperty]
	private int? lastCurrencyMultiplierActionID { get; set; }
	[JsonProperty]
	private int? lastBoxBonusActionID { get; set; }

	public int? LastCurrencyMultiplierActionID 
	{
		get { return lastCurrencyMultiplierActionID; }
		set { lastCurrencyMultiplierActionID = value; }
	}

	public int? LastBoxBonusActionID 
	{
		get { return lastBoxBonusActionID; }
		set { lastBoxBonusActionID = value; }
	}

	public static string SERVER_URL { get { return ("http://server.example/"); } }
	public static string UPDATE_URL { get { return ("http://server.example/update/"); } }

	[JsonProperty]
	public DateTime FbLastPost { get; private set; }
	[JsonProperty]
	public DateTime TwLastPost { get; private set; }
	[JsonProperty]
	public int FbPostCount { get; private set; }
	[JsonProperty]
	public int TwPostCount { get; private set; }
	[JsonProperty]
	public int FbShotCount { get; private set; }
	[JsonProperty]
	public int TwShotCount { get; private set; }
	[JsonProperty]
	public string TwAccount { get; private set; }
	/// <summary>
	/// Saved result of the last sign-in attempt; once authentication fails it is false and Start no
	/// longer tries to authenticate on later launches.
	/// </summary>
	[JsonProperty]
	private bool AuthorizeSocialUser = true;

	[JsonProperty]
	public int Credits { get; private set; }
	[JsonProperty]
	public int Diamonds { get; private set; }

	/// <summary>
	/// One list shared by all Report* methods to send each event once: levels are stored as
	/// negative numbers, reputation levels as offsets from -1000 or -2000, and the other reports
	/// store raw resource IDs. Because of this, an ID reported by one method also blocks the same
	/// ID in every other method that checks by resource ID.
	/// </summary>
	[JsonProperty]
	private List<int> alreadyReported;

	/// <summary>
	/// False only on a fresh state; Start sets it true at its end, and because it is saved, later
	/// launches skip the first-install steps.
	/// </summary>
	[JsonProperty]
	private bool FromSave { get; set; }
	[JsonProperty]
	private bool FBInstallPublished { get; set; }
	/// <summary>
	/// Saved marker for the one-time gift migration in Start.
	/// </summary>
	[JsonProperty]
	private bool MultiGift { get; set; }

	/// <summary>
	/// Set when a gift transaction is added; CheckGifts hands out gifts only while this is true.
	/// </summary>
	[JsonProperty]
	private bool HasGifts { get; set; }

	/// <summary>
	/// Not saved; each one serializes one kind of asynchronous work, and every code path that sets
	/// it must clear it, or queued calls waiting on it never run.
	/// </summary>
	public bool IsTwPostInProgress { get; set; }
	public bool IsFbPostInProgress { get; set; }
	public bool IsReportAchievementInProgress { get; set; }

	/// <summary>
	/// Set only by the sign-in callback in Start and cleared when an achievement report fails, so
	/// after a failure reporting stays off until the next successful sign-in.
	/// </summary>
	private bool CanReportAchievements { get; set; }

	[JsonProperty]
	public string FacebookID { get; set; }
	[JsonProperty]
	public string FacebookName { get; set; }
	[JsonProperty]
	public string FacebookData { get; set; }
	[JsonProperty]
	public bool FacebookNameReported { get; set; }
	[JsonProperty]
	public bool FacebookDataReported { get; set; }

	/// <summary>
	/// Guards the transactions dictionary when purchase callbacks, polling chains and gift handling
	/// add or read entries.
	/// </summary>
	private object transactionLock = new object();
	/// <summary>
	/// Purchases and gifts keyed by transaction ID; the key check before each Add is what keeps a
	/// purchase or gift from being credited twice.
	/// </summary>
	[JsonProperty]
	public Dictionary<string, SSTransaction> transactions;

	private readonly int MAX_PUSH_AWAIT_COUNT = 3;

	public bool IsBuyInProgress { get; set; }

	public bool IsGetGiftsInProgress { get; set; }

	/// <summary>
	/// Achievement progress keyed by ID; filled by InitAchievements on first run only and then
	/// restored from the save.
	/// </summary>
	[JsonProperty]
	public Dictionary<string, SSAchievement> achievements;

	/// <summary>
	/// Accumulated play time in DateTime ticks (100 ns units), advanced by CheckGifts; dividing by
	/// 10,000,000 gives seconds.
	/// </summary>
	[JsonProperty]
	public long TimeInGame { get; set; }
	[JsonProperty]
	public long TimeInGameOffset { get; set; }

	private bool IsPaused { get; set; }

	[JsonProperty]
	public string LastSentLog { get; set; }

	[JsonProperty]
	public bool IsAppReviewRewardTaken	{ get; private set; }
	[JsonProperty]
	public bool IsFacebookRewardTaken	{ get; private set; }
	[JsonProperty]
	public bool IsTwitterRewardTaken	{ get; private set; }

	/// <summary>
	/// Set by level-up, chronicle and bank events; any one of them makes IsNeedSendSave return
	/// true.
	/// </summary>
	[JsonProperty]
	public bool JustReachedLevel { get; set; }
	[JsonProperty]
	public bool JustBoughtInBank { get; set; }
	[JsonProperty]
	public bool JustExitPvP { get; set; }

	[JsonProperty]
	public List<string> pvpLogs;

	/// <summary>
	/// Sets the defaults for a new player; for a loaded save, Json.NET overwrites the saved members
	/// after this runs.
	/// </summary>
	public SocialStats()
	{
		S = this;

		UseFacebook = false;
		UseTwitter = false;
		UseFlurry = true;
		UseMAT = true;
		UseAppsFlyer = true;
		UseChartboost = true;
		UseWebmedia = true;
		UseTapjoy = true;
		UseDev2Dev = true;
		UseGA = true;
		FbPostCount = 0;
		TwPostCount = 0;
		FbShotCount = 0;
		TwShotCount = 0;	
		IsFacebookRewardTaken = false;
		IsTwitterRewardTaken  = false;	
		FbLastPost = new DateTime (0);
		TwLastPost = new DateTime (0);
		TwAccount = string.Empty;
		FacebookName = Environment.UserName + "@" + Environment.MachineName;
		FacebookID = " ";
		FacebookData = string.Empty;		
		FacebookNameReported = false;
		FacebookDataReported = false;
		Credits = 0;
		Diamonds = 0;
		alreadyReported = new List<int>();
		IsBuyInProgress = false;
		IsGetGiftsInProgress = false;
		IsTwPostInProgress = false;
		IsFbPostInProgress = false;
		IsReportAchievementInProgress = false;
		transactions = new Dictionary<string, SSTransaction>();
		achievements = new Dictionary<string, SSAchievement>();
		pvpLogs = new List<string>();

		windowUsage = new Dictionary<int, int>();
		totalWindowUsage = 0;

		TimeInGame = 0;
		// Starting point for measuring elapsed play time; CheckGifts adds now minus this offset to
		// TimeInGame and moves the offset forward.
		TimeInGameOffset = DateTime.UtcNow.Ticks;
		LastSentLog = string.Empty;

		IsAppReviewRewardTaken = false;

		JustBoughtInBank 	= false;
		JustReachedLevel 	= false;
		JustExitPvP 		= false;

		lastSendSave = DateTime.UtcNow;
	}

	[JsonProperty]
	public DateTime lastSendSave {get; set;}

	/// <summary>
	/// True when more than one day of server time has passed since lastSendSave or a Just* flag is
	/// set; for example, a save sent 25 hours ago returns true even with every flag false.
	/// </summary>
	public bool IsNeedSendSave()
	{
		return WServerThread.S.GetServerTime() > lastSendSave.AddDays(1) 
			|| (JustBoughtInBank || JustReachedLevel);
	}
	
	/// <summary>
	/// Maps the source names accepted by ReportDataGeneralMetric to the integer codes sent to the
	/// server; a name not listed here is logged as an error and not sent.
	/// </summary>
	static Dictionary<string, int> SrcToInt = new Dictionary<string, int>() {
		{"shop", 1},{"loot", 2},{"quest", 3},{"contract", 4},{"exchange", 5},{"battle", 6},{"real", 7},{"fuel", 8},{"ability", 9}, {"artefact", 10}, {"repair", 11}, {"sell", 12},
		{"sell_exchange", 14}, {"bank_bonus", 15}, {"level", 16}, {"extend_contract", 17}, {"reload_contract", 18}, {"complete_quest", 19}, {"ship", 20}, {"ship_real", 21}, {"battle_shop", 22}, {"event", 23}, {"pvp_shop", 24}, {"pvp_real", 25}, {"pvp_ship", 26}, {"pvp_ship_real", 27}
	};

	// Set when each RealMoneyTransaction returns 1
	public static int lastTransactionResult = 0;

	public void WarmupPush()
	{
	}

	public IEnumerator AwaitPush ()
	{
		yield return null;
	}

    /// <summary>
    /// The order matters: SDKs start according to the Use* flags, install-only steps run while
    /// FromSave is still false, and then FromSave is set so later launches skip them.
    /// </summary>
    public void Start()
	{
        if (NativePlugin.IsAndroid())
        {
            var unibill = new Unibill.Impl.GooglePlayBillingService();
        }

		TwitterPlugin.S.Init();

		if (UseFlurry)
            FlurryPlugin.Start ("YOUR_FLURRY_API_KEY");
		if (UseGA)
            GAPlugin.Start ("YOUR_GA_TRACKING_ID");
		if (UseMAT)
        {
            MATPlugin.Start ("YOUR_MAT_ADVERTISER_ID", "YOUR_MAT_CONVERSION_KEY");
            MATPlugin.TrackEvent ("open", string.Empty, 0, string.Empty);
		}
		if (UseAppsFlyer)
            AppsFlyerPlugin.Start ("YOUR_APPSFLYER_DEV_KEY");
		if (UseChartboost)
            CBPlugin.Start ("YOUR_CHARTBOOST_APP_ID", "YOUR_CHARTBOOST_APP_SIGNATURE");
		if (UseTapjoy)
            TapjoyImplPlugin.Instance.Init ("YOUR_TAPJOY_APP_ID", "YOUR_TAPJOY_SECRET_KEY");
		if (UseTapjoy)
            SponsorPayImplPlugin.Instance.Init ("YOUR_SPONSORPAY_APP_ID", "YOUR_SPONSORPAY_SECURITY_TOKEN", WServerThread.GetUserID());
		if (UseDev2Dev)
        {
            Dev2DevPlugin.Start("YOUR_DEV2DEV_APP_ID", "YOUR_DEV2DEV_SECRET");
			// Install is tracked only on the first run; every launch then records a resume.
			if(!FromSave) {
                Dev2DevPlugin.Install();
			}
            Dev2DevPlugin.Resume (1);
		}

		// Play Games activation, achievement setup and sign-in are skipped on test bundles, so
		// CanReportAchievements stays false there.
		if (!NativePlugin.IsTestBundle ())
		{
			GooglePlayGames.PlayGamesPlatform.Activate ();
			// Achievements are created only on the first run; after that they come from the save
			// with their progress.
			if(!FromSave) {
				InitAchievements ();
			}
			if (AuthorizeSocialUser) {
				Debug.Log("GPGS plugin activated");
				// The callback runs later; the same result enables achievement reporting for this
				// session and is saved as AuthorizeSocialUser.
				Social.localUser.Authenticate ((bool b) => {
  					Debug.Log(String.Format("GPGS plugin authorithation: {0}", b ? "secceeded" : "failed"));
					CanReportAchievements = b;
					AuthorizeSocialUser = b;
				});
				Debug.Log("GPGS plugin authorithation started");
			}
		}

		// Sent until one attempt succeeds; the success callback sets the flag through S, so failed
		// attempts are retried on the next launch.
		if (!FBInstallPublished)
		{
			FacebookPlugin.S.PublishInstall (delegate(FBResult response) {
				if (string.IsNullOrEmpty (response.Error)) {
					Log.Print ("FB.PublishInstall OK:" + response.Text);
                    SocialStats.S.FBInstallPublished = true;
				} else {
					Log.Print ("FB.PublishInstall Error:" + response.Error);
				}
			});
		}

		ReportFacebookData ();
		SendLogs ();

        // Must follow the first-run checks above; setting it earlier would skip the install
        // tracking and achievement setup.
        FromSave = true;

		// One-time migration: every gift still marked 1 is changed to 2, so CheckGifts, which only
		// delivers gifts marked 1, no longer picks them up.
		if (!MultiGift)
		{
			lock (transactionLock) 
			{
				transactions.Values.ToList ().Where (v => v.gift == 1).ToList ().ForEach (t => {
					t.gift = 2;
				});
			}
			MultiGift = true;
		}
	}

	/// <summary>
	/// Idempotent, so calling it again for an existing ID keeps that achievement's progress.
	/// </summary>
	private void AddAchievement(string name, int max)
	{
		if (achievements.ContainsKey(name)) 
		{
			return;
		}
		achievements.Add (name, new SSAchievement(name, max));
	}

	/// <summary>
	/// An unknown ID is logged and ignored, so broad prefix matches elsewhere can only progress
	/// achievements that exist.
	/// </summary>
	private void ProgressAchievement(string name, int val)
	{
		SSAchievement a;
		if(!achievements.TryGetValue(name, out a))
		{
			Log.Info (Log.Subsystems.SocialStats, "Invalid achievement: " + name);
			return;
		}
		a.AddProgress (val);
	}
	
	private void InitAchievements()
	{
		// Resets the platform's achievements before the local list is built, so a new local state
		// does not start out of step with it.
		GameKitPlugin.ResetAchievements ();
		AddAchievement ("level.10", 1);
		AddAchievement ("level.20", 1);
		AddAchievement ("level.30", 1);
		AddAchievement ("level.35", 1);
		AddAchievement ("level.40", 1);
		
		AddAchievement ("buy.nanite.100", 100);
		AddAchievement ("buy.canister.100", 100);
		AddAchievement ("buy.canister.500", 500);
		AddAchievement ("buy.canister.1000", 1000);
		AddAchievement ("buy.missile.100", 100);
		AddAchievement ("buy.powerCell.100", 100);
		AddAchievement ("buy.module.100", 100);
		AddAchievement ("buy.artefact.1", 1);
		AddAchievement ("buy.artefact.5", 5);
		AddAchievement ("buy.artefact.10", 10);
		AddAchievement ("use.nanite.100", 100);
		AddAchievement ("use.missile.100", 100);
		AddAchievement ("use.module.100", 100);

		AddAchievement ("mine.100", 100);
		AddAchievement ("mine.1000", 1000);
		AddAchievement ("mine.5000", 5000);
		AddAchievement ("mine.10000", 10000);

		AddAchievement ("loot.5", 5);
		AddAchievement ("loot.20", 20);
		AddAchievement ("loot.100", 100);
		AddAchievement ("loot.500", 500);

		AddAchievement ("contract.5", 5);
		AddAchievement ("contract.20", 20);
		AddAchievement ("contract.100", 100);
		AddAchievement ("contract.500", 500);

		AddAchievement ("human.interceptor", 1);
		AddAchievement ("human.fighter", 1);
		AddAchievement ("human.attackBomber", 1);
		AddAchievement ("geredo.strikeFighter", 1);
		AddAchievement ("geredo.heavyFighter", 1);
		AddAchievement ("aury.scimitar", 1);
		AddAchievement ("aury.heavyBomber", 1);
		
		AddAchievement ("kill.aury.10", 10);
		AddAchievement ("kill.aury.50", 50);
		AddAchievement ("kill.aury.100", 100);
		AddAchievement ("kill.aury.500", 500);
		AddAchievement ("kill.geredo.10", 10);
		AddAchievement ("kill.geredo.50", 50);
		AddAchievement ("kill.geredo.100", 100);
		AddAchievement ("kill.geredo.500", 500);
		AddAchievement ("kill.pteros.10", 10);
		AddAchievement ("kill.pteros.50", 50);
		AddAchievement ("kill.pteros.100", 100);
		AddAchievement ("kill.pteros.500", 500);
		AddAchievement ("kill.droids.10", 10);
		AddAchievement ("kill.droids.50", 50);
		AddAchievement ("kill.droids.100", 100);
		AddAchievement ("kill.droids.500", 500);
		AddAchievement ("kill.human.10", 10);
		AddAchievement ("kill.human.50", 50);
		AddAchievement ("kill.human.100", 100);
		AddAchievement ("kill.human.500", 500);
		AddAchievement ("kill.any.10", 10);
		AddAchievement ("kill.any.50", 50);
		AddAchievement ("kill.any.100", 100);
		AddAchievement ("kill.any.500", 500);
		AddAchievement ("kill.any.1000", 1000);
		AddAchievement ("kill.any.5000", 5000);
	}

	/// <summary>
	/// A non-empty server value overrides the saved flag: "1" turns the SDK on and anything else
	/// turns it off; for example "0" disables it, and an empty string leaves the flag unchanged.
	/// </summary>
	private void GetSDKUseFromServer ()
	{
		if (WServerThread.UseMAT.Length > 0)
			UseMAT = WServerThread.UseMAT == "1";
		if (WServerThread.UseAppsFlyer.Length > 0)
			UseAppsFlyer = WServerThread.UseAppsFlyer == "1";
		if (WServerThread.UseFlurry.Length > 0)
			UseFlurry = WServerThread.UseFlurry == "1";
		if (WServerThread.UseTapjoy.Length > 0)
			UseTapjoy = WServerThread.UseTapjoy == "1";
		if (WServerThread.UseChartboost.Length > 0)
			UseChartboost = WServerThread.UseChartboost == "1";
		if (WServerThread.UseWebmedia.Length > 0)
			UseWebmedia = WServerThread.UseWebmedia == "1";
		if (WServerThread.UseDev2Dev.Length > 0)
			UseDev2Dev = WServerThread.UseDev2Dev == "1";
	}

	/// <summary>
	/// Called with IsFbPostInProgress already set; posts the Open Graph action, polls every 0.1 s
	/// until the post leaves the in-progress state, then updates the counters and releases the
	/// flag.
	/// </summary>
	private void FbPostOG (string actionUrl, string objectUrl, string objectName)
	{
		FacebookPlugin.S.PostOpenGraphAction (actionUrl, objectUrl, objectName);

		new Async ()
			.Repeat (() => new Async().Wait (0.1f), () => FacebookPlugin.S.PostState == FacebookPlugin.sPostProgress)
			.Do (() =>
			{
				if (FacebookPlugin.S.PostState == FacebookPlugin.sPostSucceed)
				{
					FbLastPost = DateTime.UtcNow;
					FbPostCount ++;
					Log.Info (Log.Subsystems.SocialStats, "Total post count (fb):" + FbPostCount);
					if (UseFlurry)
                        FlurryPlugin.LogEvent ("Facebook_Post");
					if (UseDev2Dev)
                        Dev2DevPlugin.SocialNetworkPost ("FB", objectName);

					// The first successful post with no stored profile data also fetches the
					// user's profile, polling every third of a second; null is stored as empty,
					// and a non-empty result is reported to the server.
					if (FacebookData == string.Empty) 
					{
						FacebookPlugin.S.RequestMe();
						
						new Async().Repeat(() => new Async().Wait(1.0f/3.0f),() => !FacebookPlugin.S.IsMeReady())
							.Do(() => {
								FacebookData = FacebookPlugin.S.GetMe(); 
								if(FacebookData == null)
									FacebookData = string.Empty;
								
								
								if ( FacebookData != string.Empty ) 
								{
									FacebookDataReported = false;
									ReportFacebookData();
								}
							})
							.Run();
					}
				}
				// Cleared when the post finishes, even while the nested profile fetch above may
				// still be running.
				IsFbPostInProgress = false;
			}).Run ();
	}

	/// <summary>
	/// Marks Facebook as connected every time; the reward part runs once, guarded by
	/// IsFacebookRewardTaken, which is set before the reward so a second call cannot pay twice.
	/// </summary>
	private void FbTakeReward()
	{
		UseFacebook = true;
		if (!IsFacebookRewardTaken)
		{
            IsFacebookRewardTaken = true;
			var action = SaleActionsManager.S.ActiveActions
				.OfType<SocialAction>().FirstOrDefault(a => a.Type == SocialAction.Types.Facebook);
			if (action != null) {
				SaleActionsManager.S.CompleteActionOrComplexEvent(action.ID);
			}
			// The crystal amount comes from the "realForSocial" game setting and is shared with
			// the Twitter reward.
			int bonus =	(int) EditorParsedData.S.Settings ["realForSocial"];
            
			new Rewards.RealMoneyReward (bonus, "FB_connect").Claim (null);
			Log.Info (Log.Subsystems.SocialStats,	"Rewarded " + bonus + " crystals (fb)!", false, false);
			// Saved to disk straight away so the taken flag and the reward are kept even if the
			// app stops soon after.
			PlayerContext.S.SaveToDisk(false);
			if (UseFlurry)
				FlurryPlugin.LogEvent ("Facebook_Connect");
			if (UseDev2Dev)
				Dev2DevPlugin.SocialNetworkConnect ("FB");
		}

	}

	/// <summary>
	/// Skipped entirely on an unstable connection or an unsupported platform; otherwise, if another
	/// Facebook action is running, the call waits for the flag to clear and then retries with the
	/// same arguments.
	/// </summary>
	private void FbLoginPostOG (string actionUrl, string objectUrl, string objectName)
	{
		if (WServerThread.IsConnectionUnstable())
		{
			Log.Print("Unstable connection. Skipping FB post");
			return;
		}

		if (!FacebookPlugin.S.IsPlatformSupported()) return;
		// The flag acts as a queue: each blocked call waits on its own and retries, so several
		// waiting posts run one after another.
		if (IsFbPostInProgress)
		{
			new Async().Wait(() => !IsFbPostInProgress).Do(() => FbLoginPostOG(actionUrl, objectUrl, objectName)).Run();
			return;
		}
		
		// From here each branch either hands the flag to FbPostOG, which clears it, or clears it
		// itself.
		IsFbPostInProgress = true;
		
		if (FacebookPlugin.S.LoginState == FacebookPlugin.sLoginProgress) 
		{
			FacebookPlugin.S.Login ();
			
			new Async()
				.Repeat (() => new Async().Wait (0.1f), () => FacebookPlugin.S.LoginState == FacebookPlugin.sLoginProgress)
					.Do (() =>
					{
						if (FacebookPlugin.S.LoginState == FacebookPlugin.sLoginSucceed)
						{
							FbTakeReward();
							FbPostOG (actionUrl, objectUrl, objectName);
						}
						else
						{
							if (FacebookPlugin.S.LoginState == FacebookPlugin.sLoginError) 
							{
								UseFacebook = false;
							}
							IsFbPostInProgress = false;
						}
					}).Run ();
		} 
		else if (FacebookPlugin.S.LoginState == FacebookPlugin.sLoginSucceed)
		{
			FbTakeReward();
			FbPostOG (actionUrl, objectUrl, objectName);
		}
		else
		{
			IsFbPostInProgress = false;
		}
	}

	/// <summary>
	/// Logs in if needed and grants the connect reward; shares IsFbPostInProgress with posting, so
	/// login and posts never overlap.
	/// </summary>
	private void FbLogin ()
	{
		if (!FacebookPlugin.S.IsPlatformSupported())
			return;

		if (IsFbPostInProgress)
		{
			new Async().Wait(() => !IsFbPostInProgress).Do(() => FbLogin()).Run();
			return;
		}
		
		IsFbPostInProgress = true;
		
		if (FacebookPlugin.S.LoginState != FacebookPlugin.sLoginSucceed) 
		{
			FacebookPlugin.S.Login ();
			
			new Async()
				.Repeat (() => new Async().Wait (0.1f), () => FacebookPlugin.S.LoginState == FacebookPlugin.sLoginProgress)
					.Do (() =>
					{
						if (FacebookPlugin.S.LoginState == FacebookPlugin.sLoginSucceed)
						{
							FbTakeReward();
						}
						IsFbPostInProgress = false;
					}).Run ();
		} 
		else
		{
			FbTakeReward();
			IsFbPostInProgress = false;
		}
	}

	/// <summary>
	/// Posts the screenshot file from the temp directory; like FbPostOG it polls the post state
	/// every 0.1 s and clears IsFbPostInProgress when done.
	/// </summary>
	private void FbPostShot()
	{
		FacebookPlugin.S.PostScreenshot(NativePlugin.GetTempDirectory() + "screenshot.png");

		new Async()
			.Repeat (() => new Async().Wait (0.1f), () => FacebookPlugin.S.PostState == FacebookPlugin.sPostProgress)
			.Do (() =>
			{
				if (FacebookPlugin.S.PostState == FacebookPlugin.sPostSucceed)
				{
					FbLastPost = DateTime.UtcNow;
					FbShotCount ++;
					if (UseDev2Dev)
						Dev2DevPlugin.SocialNetworkPost ("FB", "screenshot");
				}
				IsFbPostInProgress = false;
			}).Run ();
	}

	/// <summary>
	/// Same login flow as FbLoginPostOG but posts a screenshot; a login error also turns
	/// UseFacebook off, so later reports stop posting to Facebook.
	/// </summary>
	public void FbLoginPostShot()
	{
		if (!FacebookPlugin.S.IsPlatformSupported())
			return;

		if (IsFbPostInProgress)
		{
			new Async().Wait(() => !IsFbPostInProgress).Do(() => FbLoginPostShot()).Run();
			return;
		}
		
		IsFbPostInProgress = true;
		
		if (FacebookPlugin.S.LoginState != FacebookPlugin.sLoginSucceed) 
		{
			FacebookPlugin.S.Login ();
			
			new Async()
				.Repeat (() => new Async().Wait (0.1f), () => FacebookPlugin.S.LoginState == FacebookPlugin.sLoginProgress)
					.Do (() =>
					{
						if (FacebookPlugin.S.LoginState == FacebookPlugin.sLoginSucceed)
						{
							FbTakeReward();
							FbPostShot();
						}
						else
						{
							if (FacebookPlugin.S.LoginState == FacebookPlugin.sLoginError) 
							{
								UseFacebook = false;
							}
							IsFbPostInProgress = false;
						}
					}).Run ();
		} 
		else 
		{
			FbTakeReward();
			FbPostShot();
		}
	}

	/// <summary>
	/// Twitter counterpart of FbTakeReward: marks Twitter as in use and pays the one-time social
	/// reward, with the same action completion and save to disk.
	/// </summary>
	private void TwTakeReward()
	{
		UseTwitter = true;
		if (!IsTwitterRewardTaken)
		{
            IsTwitterRewardTaken = true;
			var action = SaleActionsManager.S.ActiveActions
				.OfType<SocialAction>().FirstOrDefault(a => a.Type == SocialAction.Types.Twitter);
			if (action != null) {
				SaleActionsManager.S.CompleteActionOrComplexEvent(action.ID);
			}
			int bonus =	(int) EditorParsedData.S.Settings ["realForSocial"];
            
			new Rewards.RealMoneyReward (bonus, "TW_connect").Claim (null);
			Log.Info (Log.Subsystems.SocialStats,	"Rewarded " + bonus + " crystals (tw)!", false, false);
			PlayerContext.S.SaveToDisk(false);
			if (UseFlurry)
				FlurryPlugin.LogEvent ("Twitter_Connect");
			if (UseDev2Dev)
                Dev2DevPlugin.SocialNetworkConnect ("TW");
		}
	}

	/// <summary>
	/// Posting is skipped without a player context or inside a PvP location; otherwise posts are
	/// serialized through IsTwPostInProgress exactly like the Facebook methods.
	/// </summary>
	private void TwLoginPost (string message, string objectName)
	{
		if (!TwitterPlugin.S.IsPlatformSupported())
			return;
		if (PlayerContext.S == null || PlayerContext.S.IsPvpLocation)
			return;		
		
		if (IsTwPostInProgress)
		{
			new Async().Wait(() => !IsTwPostInProgress).Do(() => TwLoginPost(message, objectName)).Run();
			return;
		}
		
		IsTwPostInProgress = true;		
            TwitterPlugin.S.Tweet(message, null);

			
					// PostState 0 means still in progress; the tweet counts as successful only
					// when the state equals TwitterPlugin.LOGIN_OK.
					new Async()
						.Repeat (() => new Async().Wait (0.1f), () => TwitterPlugin.S.PostState == 0)
						.Do (() =>
						{
							if (TwitterPlugin.S.PostState == TwitterPlugin.LOGIN_OK)
							{
								TwLastPost = DateTime.UtcNow;
								TwPostCount ++;
								Log.Info (Log.Subsystems.SocialStats, "Total post count (tw):" + TwPostCount);
								if (UseFlurry)
									FlurryPlugin.LogEvent ("Twitter_Post");
								if (UseDev2Dev)
									Dev2DevPlugin.SocialNetworkPost ("TW", objectName);
							}
							IsTwPostInProgress = false;
						}).Run ();
	}

	/// <summary>
	/// Tweets with a screenshot attached; unlike TwLoginPost it has no PvP check, and a successful
	/// post also grants the connect reward.
	/// </summary>
	public void TwLoginPostShot(string message)
	{
		if (!TwitterPlugin.S.IsPlatformSupported())
			return;
		
		if (IsTwPostInProgress)
		{
			new Async().Wait(() => !IsTwPostInProgress).Do(() => TwLoginPostShot(message)).Run();
			return;
		}
		
		IsTwPostInProgress = true;
							// Uses the Twitter-sized screenshot when the native side reports one
							// was made, otherwise the regular file.
							string screenshot = NativePlugin.GetTempDirectory() + (NativePlugin.IsShotResizedForTwitter ? "screenshottw.png" : "screenshot.png");
							TwitterPlugin.S.Tweet(message, screenshot);
							
							new Async()
								.Repeat (() => new Async().Wait (0.1f), () => TwitterPlugin.S.PostState == 0)
									.Do (() =>
									{
										if (TwitterPlugin.S.PostState == TwitterPlugin.LOGIN_OK)
										{
											TwLastPost = DateTime.UtcNow;
											TwShotCount ++;
											if (UseDev2Dev)
												Dev2DevPlugin.SocialNetworkPost ("TW", "screenshot");
											// TwTakeReward pays only once, so later screenshot
											// tweets only update the counters.
											TwTakeReward();
										}
										IsTwPostInProgress = false;
									}).Run ();
	}

	/// <summary>
	/// On platforms without Facebook support the reward is granted directly, so the reward stays
	/// reachable there.
	/// </summary>
	public void ConnectFb() {
		if (!FacebookPlugin.S.IsPlatformSupported())
		{
			FbTakeReward ();
		}
		else
		{
			FbLogin ();
		}
	}

	/// <summary>
	/// Polls the login state every 0.1 s while it is 0; on success it grants the reward and posts
	/// the start-game tweet, and on any other state it does nothing further.
	/// </summary>
	public void ConnectTw() {
		if (!TwitterPlugin.S.IsPlatformSupported())
		{
			TwTakeReward();
		}
		else
		{
            TwitterPlugin.S.Login();
			
			new Async()
				.Repeat (() => new Async().Wait (0.1f), () => TwitterPlugin.S.LoginState == 0)
				.Do (() =>
				{
					if (TwitterPlugin.S.LoginState == TwitterPlugin.LOGIN_OK)
					{
						TwTakeReward();
						string msg = Localization.Instance.Get ("Twitter.Message.StartGame") + TW_TAGS;
						TwLoginPost(msg, "startgame" );
					}
				}).Run ();
		}
	}

	/// <summary>
	/// Stops or suspends only the SDKs whose flags are on.
	/// </summary>
	public void ReportQuit()
	{
		if (UseDev2Dev)
            Dev2DevPlugin.Suspend (2);
		if (UseFlurry)
            FlurryPlugin.Stop();
		if (UseGA)
            GAPlugin.Stop();
		if (UseChartboost)
            CBPlugin.Stop();
	}

	/// <summary>
	/// Refreshes the SDK flags first, so the session calls below follow the latest server switches.
	/// </summary>
	public void ReportPause(bool pause)
	{
		GetSDKUseFromServer ();

		IsPaused = pause;
		// Resetting the offset on resume keeps the paused interval out of TimeInGame, because
		// CheckGifts only adds time while not paused.
		if (!pause)
		{
			TimeInGameOffset = DateTime.UtcNow.Ticks;
		}

		if (UseDev2Dev)
		{
			if (pause)
                Dev2DevPlugin.Suspend (1);
			else
                Dev2DevPlugin.Resume (2);
		}
		if (UseGA)
		{
			if (pause)
                GAPlugin.SessionEnd ();
			else
                GAPlugin.SessionStart ();
		}
		if (pause)
			DaltariaPlugin.Pause();
		else
			DaltariaPlugin.Resume();
		
		if (UseChartboost)
            CBPlugin.Pause(pause);
	}

	//Reports	level level.
	public void ReportReachLevel (int level) {
		// Levels are stored negated so they cannot collide with positive resource IDs; reaching
		// level 20 stores -20, and a second report of 20 returns here.
		if (!alreadyReported.Contains (-level)) {
			alreadyReported.Add (-level);
		}
		else {
			return; 
		}

        // Set only after the duplicate check, so a repeated report does not trigger an extra save
        // upload.
        JustReachedLevel = true;

		GetSDKUseFromServer ();
		Log.Info (Log.Subsystems.SocialStats, "ReportReachLevel " + level);
		
		if (UseFacebook) 
		{
			string actionUrl	= "me/" + APP_NAMESPACE + ":reach";
			string objectUrl	= "http://files.example/sw/obj/level" + level + NativePlugin.GetLanguage() + ".html";
			string objectName	= "level";
			FbLoginPostOG (actionUrl, objectUrl, objectName); 
			FacebookPlugin.S.LogEventLevel (level);
		}

		if (UseTwitter)
		{
			string message = string.Format (Localization.Instance.Get ("Twitter.Message.Level"), level) + TW_TAGS;
			TwLoginPost(message, "level" );
		}
        if (UseDev2Dev)
            Dev2DevPlugin.LevelUp(level);

		string evName = string.Empty;

		// Only these levels get a named analytics event; any other level, such as 11, leaves
		// evName empty and skips the block below.
		switch (level) {
			case 1: evName = "Level_1";		break;
			case 2: evName = "Level_2"; 	break;
			case 3: evName = "Level_3"; 	break;
			case 4: evName = "Level_4"; 	break;
			case 5: evName = "Level_5"; 	break;
			case 6: evName = "Level_6"; 	break;
			case 7: evName = "Level_7"; 	break;
			case 8: evName = "Level_8"; 	break;
			case 9: evName = "Level_9"; 	break;
			case 10: evName = "Level_10"; 	break;
			case 15: evName = "Level_15"; 	break;
			case 20: evName = "Level_20"; 	break;
			case 25: evName = "Level_25"; 	break;
			case 30: evName = "Level_30"; 	break;
			case 35: evName = "Level_35"; 	break;
			case 40: evName = "Level_40"; 	break;
		}

		if (evName != string.Empty) 
		{
			if (UseFlurry) 
                FlurryPlugin.LogEvent (evName);
			if (UseGA) 
                GAPlugin.LogEvent ("Level", evName, evName, level);
			// The conversion tracker gets only levels 3, 5 and 10.
			if (UseMAT) {
				if (level == 3 || level == 5 || level == 10)
					MATPlugin.TrackEvent(evName, string.Empty, 0, string.Empty);
			}
		}

		WSrvClient.S.ReportLevelUp (level);
		DaltariaPlugin.SetPlayerLevel(level);

		// Matches the level achievements that exist (10, 20, 30, 35, 40); level 50 passes this
		// test, but AchievementLevelUp finds no "level.50" key and does nothing.
		if (level == 35 || level % 10 == 0)
		{
			AchievementLevelUp (level);
		}
	}

	//Reports player reached new level of reputation
	public void ReportReputationLevel (Races race, int level) {
		// Aury levels map to -1000 + level and others to -2000 + level, so reputation level 3 is
		// -997 for Aury and -1997 for Geredo, kept apart from each other and from positive
		// resource IDs.
		int id = (race == Races.Aury ? -1000 : -2000) + level;
		if (!alreadyReported.Contains (id)) {
			alreadyReported.Add (id);
		}
		else {
			return;
		}
		
		GetSDKUseFromServer ();
		string raceName = race == Races.Aury ? REPUTATION_AURI : REPUTATION_GEREDO;
		// The reputation entry supplies the display name for the tweet; with no matching entry the
		// report stops here, but the ID is already stored and will not be retried.
		ReputationInfo info = EditorParsedData.S.Reputations.Values.FirstOrDefault(r => r.Level == level && r.Race == race);

		if (info == null)
		{
			Log.Info(Log.Subsystems.SocialStats, "Invalid reputation level report");
			return;
		}

		if (UseFacebook) 
		{
			string actionUrl	= "me/" + APP_NAMESPACE + ":build%20up";
			string objectUrl	= "http://files.example/sw/obj/rep" + raceName + level + NativePlugin.GetLanguage() + ".html";
			string objectName	= "reputation";
			FbLoginPostOG (actionUrl, objectUrl, objectName); 
		}
		
		if (UseTwitter)
		{
			string message = string.Format (Localization.Instance.Get ("Twitter.Message.Reputation" + raceName), info.Name) + TW_TAGS;
			TwLoginPost(message, "reputation" );
		}
		if (UseDev2Dev)
            Dev2DevPlugin.TrackEvent ("rep" + raceName + level);
		// Aury is sent to the server as fraction 0 and every other race as 1.
		int fraction = race == Races.Aury ? 0 : 1;
		WSrvClient.S.ReportLevelUpReputation(PlayerContext.S.Level, fraction, level);
	}

	/// <summary>
	/// Not deduplicated and sends no social posts; it goes straight to the server with fraction
	/// code 99.
	/// </summary>
	public void ReportPvPReputationLevel (int level)
	{
		WSrvClient.S.ReportLevelUpReputation(
			PlayerContext.S.Level, 99, level);
	}
	
	// Reports new ship bought.
	public void ReportBuyShip(int resourceID, string name) {
		// The ship resource ID is stored in the same list as abilities, equipment, locations,
		// NPCs, quests and contracts.
		if (!alreadyReported.Contains (resourceID)) {
			alreadyReported.Add (resourceID);
		}
		else {
			return; 
		}

		GetSDKUseFromServer ();
		Log.Info (Log.Subsystems.SocialStats, "ReportBuyShip " + name + " " + resourceID);
		
		if (UseFacebook) 
		{
			string actionUrl	= "me/" + APP_NAMESPACE + ":buy";
			string objectUrl	= OBJ_URL_BASE + resourceID + NativePlugin.GetLanguage() + ".html";
			string objectName	= "ship";
			FbLoginPostOG (actionUrl, objectUrl, objectName); 
		}
		
		if (UseTwitter)
		{
			string message = string.Format (Localization.Instance.Get ("Twitter.Message.Ship"), name) + TW_TAGS;
			TwLoginPost(message, "ship" );
		}
		if (UseDev2Dev)
            Dev2DevPlugin.TrackEvent ("ship" + resourceID);
	}

	//Reports learn new ability.
	public void ReportLearnAbility(int resourceID, string name) {

		if (!alreadyReported.Contains (resourceID)) {
			alreadyReported.Add (resourceID);
		}
		else {
			return; 
		}

		Log.Info (Log.Subsystems.SocialStats, "ReportLearnAbility " + name + " " + resourceID);

		GetSDKUseFromServer ();
		
		if (UseFacebook) 
		{
			string actionUrl	= "me/" + APP_NAMESPACE + ":learn";
			string objectUrl	= OBJ_URL_BASE + resourceID + NativePlugin.GetLanguage() + ".html";
			string objectName	= "ability";
			FbLoginPostOG (actionUrl, objectUrl, objectName); 
		}
		
		if (UseTwitter)
		{
			string message = string.Format (Localization.Instance.Get ("Twitter.Message.Learn"), name) + TW_TAGS;
			TwLoginPost(message, "ability" );
		}
		if (UseDev2Dev)
			Dev2DevPlugin.TrackEvent ("ability" + resourceID);
	}

	//Reports install additional item to ship.
	public void ReportInstallEquipment(int resourceID, string name) {

		if (!alreadyReported.Contains (resourceID)) {
			alreadyReported.Add (resourceID);
		}
		else {
			return;
		}

		Log.Info (Log.Subsystems.SocialStats, "ReportInstallEquipment " + name + " " + resourceID);

		GetSDKUseFromServer ();
		
		if (UseFacebook) 
		{
			string actionUrl	= "me/" + APP_NAMESPACE + ":install";
			string objectUrl	= OBJ_URL_BASE + resourceID + NativePlugin.GetLanguage() + ".html";
			string objectName	= "equipment";
			FbLoginPostOG (actionUrl, objectUrl, objectName); 
		}
		
		if (UseTwitter)
		{
			string message = string.Format (Localization.Instance.Get ("Twitter.Message.Equipment"), name) + TW_TAGS;
			TwLoginPost(message, "equipment" );
		}
		if (UseDev2Dev)
            Dev2DevPlugin.TrackEvent ("equipment" + resourceID);
	}

	//Reports find new artifact.
	public void ReportFindArtifact(int resourceID, string name) {

		// Achievement progress is counted before the duplicate check, so a repeated artifact still
		// advances the artifact achievements.
		AchievementBuyArtefact ();

		if (!alreadyReported.Contains (resourceID)) {
			alreadyReported.Add (resourceID);
		}
		else {
			return;
		}

		Log.Info (Log.Subsystems.SocialStats, "ReportFindArtifact " + name + " " + resourceID);

		GetSDKUseFromServer ();
		
		if (UseFacebook) 
		{
			string actionUrl	= "me/" + APP_NAMESPACE + ":acquire";
			string objectUrl	= OBJ_URL_BASE + resourceID + NativePlugin.GetLanguage() + ".html";
			string objectName	= "artifact";
			FbLoginPostOG (actionUrl, objectUrl, objectName); 
		}
		
		if (UseTwitter)
		{
			string message = string.Format (Localization.Instance.Get ("Twitter.Message.Find"), name) + TW_TAGS;
			TwLoginPost(message, "artifact" );
		}
		if (UseDev2Dev)
            Dev2DevPlugin.TrackEvent ("artifact" + resourceID);
	}
	
	//Reports meet new location.
	public void ReportVisitLocation(int resourceID, string name) {
		if (!alreadyReported.Contains (resourceID)) {
			alreadyReported.Add (resourceID);
		}
		else {
			return; 
		}
		Log.Info (Log.Subsystems.SocialStats, "ReportVisitLocation " + name + " " + resourceID);

		GetSDKUseFromServer ();
		
		if (UseFacebook) 
		{
			string actionUrl	= "me/" + APP_NAMESPACE + ":visit";
			string objectUrl	= OBJ_URL_BASE + resourceID + NativePlugin.GetLanguage() + ".html";
			string objectName	= "area";
			FbLoginPostOG (actionUrl, objectUrl, objectName); 
		}
		
		if (UseTwitter)
		{
			string message = string.Format (Localization.Instance.Get ("Twitter.Message.Visit"), name) + TW_TAGS;
			TwLoginPost(message, "area" );
		}
		if (UseDev2Dev)
            Dev2DevPlugin.TrackEvent ("area" + resourceID);
	}

	//Reports meet new character
	public void ReportMeetNPC(int resourceID, string name) {
		if (!alreadyReported.Contains (resourceID)) {
			alreadyReported.Add (resourceID);
		}
		else {
			return; 
		}
		Log.Info (Log.Subsystems.SocialStats, "ReportMeetCharacter " + name + " " + resourceID);

		GetSDKUseFromServer ();
		
		if (UseFacebook) 
		{
			string actionUrl	= "me/" + APP_NAMESPACE + ":meet";
			string objectUrl	= OBJ_URL_BASE + resourceID + NativePlugin.GetLanguage() + ".html";
			string objectName	= "character";
			FbLoginPostOG (actionUrl, objectUrl, objectName); 
		}
		
		if (UseTwitter)
		{
			string message = string.Format (Localization.Instance.Get ("Twitter.Message.Character"), name) + TW_TAGS;
			TwLoginPost(message, "character" );
		}
		if (UseDev2Dev)
            Dev2DevPlugin.TrackEvent ("character" + resourceID);
	}

	//Reports complete quest.
	public void ReportCompleteQuest(int resourceID, string name) {
		// Logged before the duplicate check, so repeated reports still show up in the log.
		Log.Info (Log.Subsystems.SocialStats, "ReportCompleteQuest " + name + " " + resourceID);

		if (!alreadyReported.Contains (resourceID)) {
			alreadyReported.Add (resourceID);
		}
		else {
			return; 
		}

		GetSDKUseFromServer ();
		
		if (UseFacebook) 
		{
			string actionUrl	= "me/" + APP_NAMESPACE + ":complete";
			string objectUrl	= OBJ_URL_BASE + resourceID + NativePlugin.GetLanguage() + ".html";
			string objectName	= "quest";
			FbLoginPostOG (actionUrl, objectUrl, objectName); 
		}
		
		if (UseTwitter)
		{
			string message = string.Format (Localization.Instance.Get ("Twitter.Message.Quest"), name) + TW_TAGS;
			TwLoginPost(message, "quest" );
		}
		if (UseDev2Dev)
            Dev2DevPlugin.TrackEvent ("quest" + resourceID);
	}

	//Reports complete contract
	public void ReportCompleteContract (int resourceID, string name) 
	{
		// Contract achievements advance on every completion, including repeated contract IDs; only
		// the tracking event below is deduplicated.
		AchievementContract ();

		Log.Info (Log.Subsystems.SocialStats, "ReportCompleteContract " + name + " " + resourceID);

		if (!alreadyReported.Contains (resourceID)) {
			alreadyReported.Add (resourceID);
		}
		else {
			return; 
		}

		GetSDKUseFromServer ();
		
		if (UseDev2Dev)
            Dev2DevPlugin.TrackEvent("contract" + resourceID);
	}
	
	//Reports complete chronicle.
	public void ReportCompleteChronicle(int resourceID, string name) {
		Log.Info (Log.Subsystems.SocialStats, "ReportCompleteChronicle " + name + " " + resourceID);
		if (!alreadyReported.Contains (resourceID)) {
			alreadyReported.Add (resourceID);
		}
		else {
			return; 
		}

        // A chronicle completion also marks the state for upload through IsNeedSendSave.
        JustReachedLevel = true;

		GetSDKUseFromServer ();
		
		if (UseFacebook) 
		{
			string actionUrl	= "me/" + APP_NAMESPACE + ":complete";
			string objectUrl	= OBJ_URL_BASE + resourceID + NativePlugin.GetLanguage() + ".html";
			string objectName	= "chronicle";
			FbLoginPostOG (actionUrl, objectUrl, objectName); 
		}
		
		if (UseTwitter)
		{
			string message = string.Format (Localization.Instance.Get ("Twitter.Message.Chronicle"), name) + TW_TAGS;
			TwLoginPost(message, "chronicle" );
		}
		if (UseDev2Dev)
            Dev2DevPlugin.TrackEvent ("chronicle" + resourceID);
	}


	//Reports new achievement.
	public void ReportAchievement(int resourceID, string name) {
	}

	//Reports player buy new diamonds.
	public void ReportPayment (int credits, int diamonds, int level) {
		GetSDKUseFromServer ();
		// First purchase is detected from the running totals before this payment is added, so the
		// first-buy events must stay above the totals update.
		if (Credits == 0 && Diamonds == 0) 
		{
			if (UseFlurry) 
                FlurryPlugin.LogEvent ("firstbuy");
			if (UseGA) 
                GAPlugin.LogEvent ("firstbuy", "firstbuy", "firstbuy");
			if (UseMAT) 
            {
                MATPlugin.TrackEvent ("firstbuy", string.Empty, 0, string.Empty);
			}
			if (UseAppsFlyer) 
                AppsFlyerPlugin.TrackEvent ("firstbuy", string.Empty);
		}
		WSrvClient.S.ReportPayment (credits, diamonds, level);
		Credits += credits;
		Diamonds += diamonds;
	}

	//Reports player spend diamonds.
	public void ReportSpendDiamonds(int type, int id, int amount, int level, int itemAmount = 0)
	{
		GetSDKUseFromServer ();
        WSrvClient.S.ReportSpendDiamonds(type, id, amount, level, itemAmount);
	}
	
	public void ReportRealMoneyReward (int amount, string source)
	{
		GetSDKUseFromServer ();
		// The flags are refreshed even when the source is null; only the tracking call is skipped.
		if (source == null)
			return;
		if (UseDev2Dev)
            Dev2DevPlugin.PremiumCurrency(DIAMONDS_TEXT, amount, source);
	}
	//Reports quest into new state
	public void ReportDataQuestGet (int questID, int level) {
		GetSDKUseFromServer ();
		// Sends state 0 (taken) together with the quest's configured level from GameEvents, so
		// questID must exist there.
		WSrvClient.S.ReportQuest (questID, 0, level, EditorParsedData.S.GameEvents[questID].Level);
		
		// Taking the first event after the tutorial counts as finishing the tutorial and fires the
		// tutorial-complete events.
		if (questID == EventsManager.S.FirstEventAfterTutorial) 
		{
			Log.Info(Log.Subsystems.SocialStats, "ReportTutorialComplete");
			if (UseFacebook) 
                FacebookPlugin.S.LogEventTutorial();
			if (UseFlurry)
                FlurryPlugin.LogEvent ("tutor");
			if (UseGA)
                GAPlugin.LogEvent ("tutor", "tutor", "tutor");
			if (UseMAT) 
                MATPlugin.TrackEvent ("tutor", string.Empty, 0, string.Empty);
            if (UseAppsFlyer)
                AppsFlyerPlugin.TrackEvent ("tutor", string.Empty);
            if (UseDev2Dev)
                Dev2DevPlugin.TutorialCompleted();
		}
	}
	//Reports quest into new state
	public void ReportDataQuestComplete (int questID, int level) {
		// State 1 is the completed counterpart of the 0 sent by ReportDataQuestGet; the contract
		// and chronicle methods below follow the same 0/1 rule.
		WSrvClient.S.ReportQuest (questID, 1, level, EditorParsedData.S.GameEvents[questID].Level);
	}
	//Reports quest into new state
	public void ReportDataComplexEvent (int questID, int level, int task) {
		WSrvClient.S.ReportComplexEvent (questID, task, level);
	}
	//Reports contract into new state
	public void ReportDataContractGet (int questID, int level) {
		WSrvClient.S.ReportContract (questID, 0, level, EditorParsedData.S.GameEvents[questID].Level);
	}
	//Reports contract into new state
	public void ReportDataContractComplete (int questID, int level) {
		WSrvClient.S.ReportContract (questID, 1, level, EditorParsedData.S.GameEvents[questID].Level);
	}
	//Reports contract into new state
	public void ReportDataGeneratedContractGet (int questID, int level) {
		WSrvClient.S.ReportGeneratedContract(questID, 0, level);
	}

	//Reports contract into new state
	public void ReportDataGeneratedContractComplete (int questID, int level) {
		WSrvClient.S.ReportGeneratedContract(questID, 1, level);
	}

	//Reports chronicle into new state
	public void ReportDataChronicleGet (int questID, int level, int race) {
		WSrvClient.S.ReportChronicle (questID, 0, level, race);
	}
	//Reports chronicle into new state
	public void ReportDataChronicleComplete (int questID, int level, int race) {
		WSrvClient.S.ReportChronicle (questID, 1, level, race);
	}
	//Reports action  
	public void ReportDataActionComplete (int questID, int level) {
		WSrvClient.S.ReportAction (questID, level);
	}
	//Reports marathon into new state
	public void ReportDataMarathonProgress (int part, int day, int level) {
		// The part and day are combined into one ID: part 2, day 3 gives 6853 + 10 + 3 = 6866; IDs
		// stay distinct while day is below 5.
		WSrvClient.S.ReportMarathon (6853 + part*5 + day, level);
	}
	
	//Reports hack id
	public void ReportHack () {
		WSrvClient.S.ReportHack ();
	}

	//Reports fleet combat result
	public void ReportDataFleetCombat (int fleetID, int level, bool playerWin) {
		WSrvClient.S.ReportFleetCombat (fleetID, level, playerWin ? 1 : 0);
	}
	
	/// <summary>
	/// Known sources go to the server with the current credit and crystal balances; an unknown
	/// source is only logged, but the achievement and crystal-spend steps below still run.
	/// </summary>
	public void ReportDataGeneralMetric (string src, int itemID, int count, int level, int price = 0, string name = "", string category = "")
	{
		if (src == null) 
		{
			Log.Error (Log.Subsystems.SocialStats, "Invalid src for ReportDataGeneralMetric: NULL");
			return;
		}

		if (SrcToInt.ContainsKey(src))
		{
			WSrvClient.S.ReportGeneralMetric (SrcToInt[src], itemID, count, level, price, PlayerContext.S.GameMoney, PlayerContext.S.RealMoney);
			// The purchase is tracked only when name and category are given and the source is
			// "shop" or "real"; "shop" is labelled as credits and "real" as crystals.
			if (UseDev2Dev && name != string.Empty && category != string.Empty)
			{
				if (src == "shop" || src == "real")
					Dev2DevPlugin.TrackPurchase (name, "item_" + itemID, count, price, category, src == "shop" ? CREDITS_TEXT : DIAMONDS_TEXT); 
			}
		}
		else
		{
			Log.Error (Log.Subsystems.SocialStats, "Invalid src for ReportDataGeneralMetric:" + src);
		}

		// Only shop purchases count toward the buy achievements.
		if (src == "shop")
		{
			AchievementBuyItem(itemID, count);
		}
		// Logs crystal spending for the listed crystal-priced sources, whether or not the source
		// was in SrcToInt.
		if (UseGA && (src == "real" || src == "pvp_real" || src == "pvp_ship_real" || src == "ship_real" || src == "battle_shop" || src == "artefact" || src == "fuel" || src == "event"))
			GAPlugin.LogEvent ("spendcrystals", src, "item_" + itemID, count);
	}

	/// <summary>
	/// Counts window openings locally and sends them in batches instead of one message per opening.
	/// </summary>
	public void ReportDataWindowUsage(int id) {
		int cnt;
		if(windowUsage.TryGetValue(id, out cnt)) {
			windowUsage[id] = cnt + 1;
		} else {
			windowUsage.Add(id, 1);
		}
		++totalWindowUsage;

		// Flushes when one window reaches 20 openings or all windows together reach 100; for
		// example, the 20th opening of window 5 sends every stored count and resets them all.
		if(windowUsage[id] >= 20 || totalWindowUsage >= 100) {
			var ks = windowUsage.Keys.ToArray();
			foreach(int k in ks) {
				WSrvClient.S.ReportWindowUsage(k, windowUsage[k], PlayerContext.S.Level);
			}
			windowUsage.Clear();
			totalWindowUsage = 0;
		}
	}

	/// <summary>
	/// Sends one free-gold stats message per call; the enum values are sent as their integer
	/// values.
	/// </summary>
	public void ReportDataFreeGoldUsage(FreeGoldAdvertizer adv, FreeGoldPlace place, FreeGoldOfferType type, bool byButton, int diamonds, int offerCount)//Send data for free gold
	{
		WServerThread.S.SendMessage(new StatsMessageFreeGoldStats
		{
		    Bonus = diamonds,
			Button = byButton,
			Level = PlayerContext.S.Level,
			OfferCount = offerCount,
			Place = (int) place,
			OfferType = (int) type,
			Advertizer =  (int) adv
	    });
	}

	/// <summary>
	/// Builds a newline-separated list of already-known transaction IDs, such as "a\nb", so the
	/// store plugin can leave those out; the result code is also stored in lastTransactionResult
	/// for AsyncWaitBuy.
	/// </summary>
	private int GetTransactionResult()
	{
		string 		exceptList = string.Empty;
		transactions.Values.ToList().ForEach( t => {
			exceptList += t.transactionID + "\n";
		} );
		// Removes the trailing newline added after the last ID.
		if ( exceptList.Length > 0) {
			exceptList = exceptList.Substring(0, exceptList.Length - 1);
		}
		lastTransactionResult = StoreKitPlugin.ProcessPendingTransactions(exceptList);

        Log.Info(Log.Subsystems.SocialStats, "GetTransactionResult: " + lastTransactionResult);

        return lastTransactionResult;
	}

	/// <summary>
	/// Polls the store (every 1/3 s on iOS, 1/10 s elsewhere) until the result is nonzero, handles
	/// it, and then starts polling again; only a result of -1 ends the loop and clears
	/// IsBuyInProgress.
	/// </summary>
	private void AsyncWaitBuy()
	{
		Log.Info (Log.Subsystems.SocialStats, "AsyncWaitBuy");

		new Async()
			.Repeat (() => 
			{
				// should wait suffiently long to not annoy the user but avoid interruption (i.e. 1/3 to 1/2 second)
				return new Async().Wait ( NativePlugin.IsIOS() ? 1F/3F : 1F/10F);
			}, () => GetTransactionResult() == 0)
			.Do (() => 
			{
                // Result 1 means a completed purchase is ready to read from the plugin.
                if (lastTransactionResult == 1)
                {
					string buy = StoreKitPlugin.GetLastBuy();
					SSTransaction transaction = new SSTransaction ();

					// The buy string is "product\ntransaction\nreceipt": for "p1\nt9\nR" the
					// product is "p1", the transaction is "t9", and everything after the second
					// newline is the receipt.
					int split = buy.IndexOf('\n');
					transaction.productID		= buy.Substring(0, split);
					int split2 = buy.IndexOf('\n', split + 1);
					transaction.transactionID	= buy.Substring(split + 1, split2 - split - 1);
					transaction.receipt			= buy.Substring(split2 + 1);

					transaction.gift		= 0;
					// Stores play time in whole seconds: 25,000,000 ticks become "2".
					transaction.time		= (TimeInGame / 10000000).ToString();
					
					lock (transactionLock) 
					{
						try 
						{
							// A transaction already in the dictionary is not credited again, and
							// it is not finished with the store either.
							if (!transactions.ContainsKey (transaction.transactionID)) 
							{
								transactions.Add (transaction.transactionID, transaction);
								BankEntryInfo bankInfo = BankUtility.GivePurchaseToPlayer(transaction);
                                StoreKitPlugin.FinishBuy();
                                transaction.Confirm();

								// The box bonus is given only when the bank entry exists, its
								// bonus is active and set, and its condition is true.
								if (bankInfo != null && bankInfo.IsBonusActive && bankInfo.Bonus != null && (bool)bankInfo.BonusCondition)
								{
									BankUtility.GiveBoxBonusToPlayer(bankInfo);
								}
								
								ReportPayment (transaction.credits, transaction.diamonds, PlayerContext.S.Level);
							}
						} 
						catch (Exception e) 
						{
							Log.Print ("FinishBuy: " + e.Message + "\n" + e.StackTrace);
							Log.Info (Log.Subsystems.SocialStats, "FinishBuy: " + e.Message + "\n" + e.StackTrace);
						}
					}
				}
                else if (lastTransactionResult == 2)
                {
                    // Result 2 releases the buy lock, but polling continues because the check
                    // below only stops on -1.
                    IsBuyInProgress = false;
                }
				

				// Each pass schedules the next, so pending transactions are drained one per pass
				// until the store reports -1.
				if (lastTransactionResult != -1) 
				{
					AsyncWaitBuy();
				}
				else
				{
					Log.Info (Log.Subsystems.SocialStats, "IsBuyInProgress = 0");
					IsBuyInProgress = false;
				}
			}).Run();
	}

	/// <summary>
	/// Only one purchase runs at a time; a request made while another is running is logged and
	/// dropped.
	/// </summary>
	public void RequestBuy (string appleID)
	{
		if (IsBuyInProgress)
		{
			Log.Info (Log.Subsystems.SocialStats, "Buy rejected - already in progress: " + appleID);
			return;
		}
		Log.Info (Log.Subsystems.SocialStats, "IsBuyInProgress = 1: " + appleID);
		IsBuyInProgress = true;

        if (NativePlugin.IsAndroid() && !StoreKitPlugin.IsTestBundle())
        {
            // On Android builds other than test bundles, the Google Play billing callback credits
            // the purchase directly.
            Unibill.Impl.GooglePlayBillingService.S.purchase(appleID, delegate(Unibill.Impl.GooglePlayPurchase p)
            {
                // Credits the purchase only when it belongs to this app's bundle and its purchase
                // state is 0; anything else just releases the buy lock.
                if (p != null && p.packageName == NativePlugin.GetBundleID() && p.purchaseState == 0)
                {
                    SSTransaction transaction = new SSTransaction();
                    transaction.productID = p.productID;
                    transaction.receipt = p.receipt;
                    transaction.transactionID = p.orderID;
                    transaction.gift = 0;
                    transaction.time = (TimeInGame / 10000000).ToString();

                    lock (transactionLock)
                    {
                        try
                        {
                            if (!transactions.ContainsKey(transaction.transactionID))
                            {
                                transactions.Add(transaction.transactionID, transaction);
                                BankEntryInfo bankInfo = BankUtility.GivePurchaseToPlayer(transaction);
                                transaction.Confirm();

                                if (bankInfo != null && bankInfo.IsBonusActive && bankInfo.Bonus != null && (bool)bankInfo.BonusCondition)
                                {
                                    BankUtility.GiveBoxBonusToPlayer(bankInfo);
                                }

                                ReportPayment(transaction.credits, transaction.diamonds, PlayerContext.S.Level);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Print("FinishBuy: " + e.Message + "\n" + e.StackTrace);
                            Log.Info(Log.Subsystems.SocialStats, "FinishBuy: " + e.Message + "\n" + e.StackTrace);
                        }
                    }
                }
                // Released on every callback, whether the purchase was credited, already known, or
                // failed.
                IsBuyInProgress = false;
            });
        }
        else
        {
            // Other platforms start the store purchase and then wait for the result with
            // AsyncWaitBuy.
            StoreKitPlugin.Buy(appleID);

            AsyncWaitBuy();
        }
	}

	/// <summary>
	/// Requests store data for all bank product IDs followed by the enabled direct-buy action IDs,
	/// joined with newlines.
	/// </summary>
	public void GetProductList (SKProductDelegate f)
	{
		string data = string.Empty;
		EditorParsedData.S.BankEntries.Values.ToList()
			.ForEach ( a => { data += a.AppleID + "\n"; } );
		EditorParsedData.S.SaleActions.Values.OfType<DirectItemBuyAction>().Where(a => a.IsEnabled)
			.ToList().ForEach ( a => { data += a.ProductID + "\n"; } );
		data.TrimEnd ('\n');
        if (NativePlugin.IsAndroid())
        {
            Unibill.Impl.GooglePlayBillingService.S.RequestProductData(data, f);
        }
        else
        {
            StoreKitPlugin.RequestProductData(data);

            new Async()
                    .Repeat(() =>
                    {
                        // should wait suffiently long to not annoy the user but avoid interruption (i.e. 1/3 to 1/2 second)
                        return new Async().Wait(NativePlugin.IsIOS() ? 1F / 3F : 1F / 10F);
                    }, () => !StoreKitPlugin.IsProductDataReady())
                    .Do(() =>
                    {
                        // After the product data is delivered, AsyncWaitBuy starts so purchases
                        // waiting in the store queue are picked up.
                        f.Invoke(StoreKitPlugin.GetProductData());

                        AsyncWaitBuy();
                    }).Run();
        }
    }

	/// <summary>
	/// Confirms again every transaction whose sentToServer count is below 3.
	/// </summary>
	public void ReSentTransactions() 
	{
		transactions.Values.ToList().Where(t => t.sentToServer < 3).ToList().ForEach (t => t.Confirm()); 
	}

	public void GetHelpDeskGifts()
	{
	}

	/// <summary>
	/// Public entry point that starts a report only after a successful sign-in and when no report
	/// is already running.
	/// </summary>
	public void CheckAchievementsToReportExt()
	{
		if (CanReportAchievements && !IsReportAchievementInProgress)
		{
			CheckAchievementsToReport();
		}
	}

	/// <summary>
	/// Called repeatedly: it advances play time, forwards native log lines, saves server action
	/// updates, records a pending server gift and delivers pending gifts.
	/// </summary>
	public void CheckGifts()
	{
		if (!IsPaused)
		{
			long ot = DateTime.UtcNow.Ticks;
			long offs = ot - TimeInGameOffset;
			// An offset of 0 adds no time; otherwise, for example, 1 s since the last call adds
			// 10,000,000 ticks.
			if (TimeInGameOffset == 0)
				offs = 0;
			TimeInGame += offs;
			TimeInGameOffset = ot;
		}
		
		string log = NativePlugin.GetLog();
		if (log != null && log != string.Empty)
		{
			string[] logs = log.Split(new char[] {'\n'}, StringSplitOptions.RemoveEmptyEntries);
			foreach (string entry in logs)
			{
				Log.Info (Log.Subsystems.SocialStats, entry);
			}
		}

		// Server-updated actions are written to the per-version, per-language data folder, kept
		// out of backups, and cleared so they are saved once.
		if (WServerThread.UpdatedActions != null && WServerThread.UpdatedActions != String.Empty)
		{
			string filename = NativePlugin.GetDocumentsDirectory() + "jsdata/" + PlayerContext.S.DataVersion + "/" + NativePlugin.GetLanguage() + "/actions.txt";
			Useful.WriteEncodedFile(filename, WServerThread.UpdatedActions);
			NativePlugin.ExcludeFromBackup(filename);
			Log.Print("Server actions saved");
			WServerThread.UpdatedActions = String.Empty;
			SaleActionsManager.S.OnSaleActionsUpdated();
		}

		// A nonzero HDID is a server gift; its ID "hd" + HDID keeps the same gift from being added
		// twice.
		if (WServerThread.HDID != 0)
		{
			lock (transactionLock) 
			{
			SSTransaction transaction = new SSTransaction();
				transaction.transactionID	= "hd" + WServerThread.HDID;
				transaction.gift			= 1;
				transaction.receipt			= "gift";


				// The server gift fields are zeroed only when the gift is added.
				if (!transactions.ContainsKey (transaction.transactionID)) 
				{
					transaction.credits = transaction.credits_x = WServerThread.HDCredits;
					transaction.diamonds = transaction.diamonds_x = WServerThread.HDDiamonds;
					transactions.Add (transaction.transactionID, transaction);
					HasGifts = true;
					WServerThread.HDDiamonds = 0;
					WServerThread.HDCredits = 0;
					WServerThread.HDID = 0;
				}
			}
		}

		// Skips the delivery loop when no gift has been added since the last delivery.
		if (!HasGifts) 
			return;

		lock (transactionLock) 
		{
			// Every transaction whose gift is 1 goes to GiveGiftToPlayer, not only the one just
			// added.
			foreach (SSTransaction t in transactions.Values) 
			{
				if (t.gift == 1) 
				{
					BankUtility.GiveGiftToPlayer(t);
				}
			}
			HasGifts = false;
		}
	}

	/// <summary>
	/// Only the exact strings in CREDITS_TEXT and DIAMONDS_TEXT create a gift; any other type is
	/// only logged.
	/// </summary>
	public void GetDaltariaGift(string type, int amount)
	{
		if (type == CREDITS_TEXT)
		{
			lock (transactionLock) 
			{
			SSTransaction transaction = new SSTransaction();
			// The ID is based on the current UTC ticks, so two gifts created within the same tick
			// share an ID and the second is skipped.
			transaction.transactionID	= "fz" + DateTime.UtcNow.Ticks.ToString();
				transaction.gift			= 1;
				transaction.receipt			= "daltaria";
				
				
				if (!transactions.ContainsKey (transaction.transactionID)) 
				{
					transaction.credits = transaction.credits_x = amount;
					transactions.Add (transaction.transactionID, transaction);
					HasGifts = true;
				}
			}
			Log.Info (Log.Subsystems.SocialStats,	"Gift from daltaria: Credits: " + amount);
			Log.Print ("Gift from daltaria: Credits: " + amount);
		}
		else if (type == DIAMONDS_TEXT)
		{
			lock (transactionLock) 
			{
			SSTransaction transaction = new SSTransaction();
			transaction.transactionID	= "fz" + DateTime.UtcNow.Ticks.ToString();
				transaction.gift			= 1;
				transaction.receipt			= "daltaria";
				
				
				if (!transactions.ContainsKey (transaction.transactionID)) 
				{
					transaction.diamonds = transaction.diamonds_x = amount;
					transactions.Add (transaction.transactionID, transaction);
					HasGifts = true;
				}
			}
			Log.Info (Log.Subsystems.SocialStats,	"Gift from daltaria: Crystals: " + amount);
			Log.Print ("Gift from daltaria: Crystals: " + amount);
		}
		else
		{
			Log.Info (Log.Subsystems.SocialStats,	"Gift from daltaria: Unknown: '" + type + "' " + amount);
		}
	}

	/// <summary>
	/// Advances only an exact "level.&lt;n&gt;" key, such as "level.35".
	/// </summary>
	public void AchievementLevelUp(int level)
	{
		string key = "level." + level;
		achievements.Keys.ToList ().FindAll (s => s == key).ForEach (a => {
			ProgressAchievement (a, 1);
		});
	}

	/// <summary>
	/// Advances both the race tiers and the any-race tiers: race "geredo" with count 3 adds 3 to
	/// each "kill.geredo.*" and each "kill.any.*" achievement.
	/// </summary>
	public void AchievementDestroyShips(string race, int count)
	{
		string key = "kill." + race + ".";
		achievements.Keys.ToList ().Where (s => s.StartsWith (key)).ToList().ForEach (a => {
			ProgressAchievement (a, count);
		});
		achievements.Keys.ToList ().Where (s => s.StartsWith ("kill.any.")).ToList().ForEach (a => {
			ProgressAchievement (a, count);
		});
	}
	
	public void AchievementMining(int count)
	{
		achievements.Keys.ToList ().Where (s => s.StartsWith ("mine.")).ToList().ForEach (a => {
			ProgressAchievement (a, count);
		});
	}

	public void AchievementLoot()
	{
		achievements.Keys.ToList ().Where (s => s.StartsWith ("loot.")).ToList().ForEach (a => {
			ProgressAchievement (a, 1);
		});
	}

	public void AchievementBuyArtefact()
	{
		achievements.Keys.ToList ().Where (s => s.StartsWith ("buy.artefact.")).ToList().ForEach (a => {
			ProgressAchievement (a, 1);
		});
	}

	/// <summary>
	/// Maps the item type name to an achievement key; types not listed in the switch return without
	/// progress.
	/// </summary>
	public void AchievementBuyItem(int templateID, int count)
	{
        Item info = ItemUtility.ItemReferences[templateID];
        string key = info.Type.ToString().ToLower();
        switch (key)
        {
            case "nanite":
                break;
            case "canister":
                // Canisters count by restore amount: 4 canisters restoring 5 each add 20 to every
                // "buy.canister.*" tier.
                count *= ((Items.Canister)(object)info).RestoreAmount;
                break;
            case "missile":
                break;
            // Torpedoes count toward the missile achievements.
            case "torpedo":
                key = "missile";
                break;
            // Changes the lower-cased type name to the mixed-case spelling used by the achievement
            // IDs.
            case "powercell":
                key = "powerCell";
                break;
            case "module":
                break;
            default:
                return;
        }

		key = "buy." + key + ".";
		achievements.Keys.ToList ().Where (s => s.StartsWith (key)).ToList().ForEach (a => {
			ProgressAchievement (a, count);
		});
	}

	/// <summary>
	/// Builds "&lt;race&gt;.&lt;class&gt;" from the ship data, so race "human" and class "fighter"
	/// match "human.fighter".
	/// </summary>
	public void AchievementBuyShip(int templateID)
	{
		string _class = EditorParsedData.S.Ships[templateID.ToString()][(object)"class"].ToString();
		string race = EditorParsedData.S.Ships[templateID.ToString()][(object)"race"].ToString();
		string key = race + "." + _class;
		achievements.Keys.ToList ().FindAll (s => s == key).ForEach (a => {
			ProgressAchievement (a, 1);
		});
	}

	public void AchievementContract()
	{
		achievements.Keys.ToList ().Where (s => s.StartsWith ("contract.")).ToList().ForEach (a => {
			ProgressAchievement (a, 1);
		});
	}

	/// <summary>
	/// Matches by prefix, so "nanite" advances "use.nanite.100".
	/// </summary>
	public void AchievementUse(string item)
	{
		string key = "use." + item;
		achievements.Keys.ToList ().Where (s => s.StartsWith (key)).ToList().ForEach (a => {
			ProgressAchievement (a, 1);
		});
	}

	/// <summary>
	/// Sends all achievements that need reporting as one newline-separated list of "prefix+ID" and
	/// progress lines, and waits for the plugin result.
	/// </summary>
	private void CheckAchievementsToReport()
	{
		if (!NativePlugin.IsIOS() &&  !NativePlugin.IsAndroid()) {
			return;
		}
		
		StringBuilder sb = new StringBuilder (16 * 1024);
        string version = NativePlugin.GetVersion();
        // The major version is the part before the first dot: "5.1" gives 5, so one achievement
        // per report, while "7.0" allows up to 16,384.
        int major = System.Convert.ToInt32(version.Substring(0, version.IndexOf('.')));
        int limitTo = major < 6 ? 1 : 16 * 1024;
    
		int count = 0;
		foreach(SSAchievement a in achievements.Values)
		{
			if (!a.NeedReport()) {
				continue;
			}
			// Each achievement is asked to record its progress attempt before being added to the
			// report.
			a.TryReportProgress();
			sb.Append (AchievementPrefix + a.ID);
			sb.Append ("\n");
			sb.Append (a.GetProgress());
			sb.Append ("\n");
			++count;

			if (count == limitTo)
			{
				break;
			}
		}

		if (sb.Length == 0)
		{
			return;
		}
		
		Log.Info("achievements report "+sb);
		// Removes the final newline; the empty-builder check above ensures there is one to remove.
		sb.Length--;
		IsReportAchievementInProgress = true;
		Log.Debug ("IsReportAchievementInProgress = true");
		
		GameKitPlugin.ReportAchievements (sb.ToString ());
		
		// Waits until the plugin result is nonzero; 1 is success and any other value turns
		// reporting off.
		new Async()
			.Wait(() => GameKitPlugin.GetResult() != 0
			)
			.Do (() =>
			{
				int res = GameKitPlugin.GetResult();
				Log.Debug ("GameKitPlugin.GetResult() " + res);
				if (res == 1)
				{
					Log.Debug ("achievements report ok");
					achievements.Values.ToList().Where(v => v.NeedReport()).ToList ().ForEach(a => a.Reported());
				}
				else
				{
					// Reporting stays off for the session unless a later sign-in callback enables
					// it again.
					CanReportAchievements = false;
				
		
					Log.Debug ("CanReportAchievements = false");
				}
				IsReportAchievementInProgress = false;
				Log.Debug ("IsReportAchievementInProgress = false");
			}).Run ();
	}

	/// <summary>
	/// Saved window usage counts and their total, so a batch not yet sent survives a restart.
	/// </summary>
	[JsonProperty]
	public Dictionary<int, int> windowUsage;
	[JsonProperty]
	public int totalWindowUsage;

	

	/// <summary>
	/// Sends the profile data once, when data exists and it has not yet been reported.
	/// </summary>
	private void ReportFacebookData()
	{
		if (FacebookDataReported || string.IsNullOrEmpty (FacebookData))
			return;
		WServerThread.S.ReportFacebookData (); 
	}
	
	private void SendLogs ()
	{
	}

	/// <summary>
	/// Builds a save label from local time in yy_MM_dd HH_mm_ss format, then " Lev_" and the level,
	/// then the two names separated by spaces.
	/// </summary>
	public void SendSaveGame(int playerLevel, string freespacename, string mainQuestName)
	{
		var date = System.DateTime.Now.ToString("yy_MM_dd HH_mm_ss") + " Lev_" + playerLevel + " " + freespacename + " " + mainQuestName;
		WServerThread.S.SendSaveGame(date);
	}

	/// <summary>
	/// Opens the store review page every time; crystals are granted only for a positive amount, and
	/// the taken flag is set in both cases.
	/// </summary>
	public void ReviewApp(int rewardCrystals)
    {
        NativePlugin.SendToReviewApp(APP_ID);
		
		if (rewardCrystals > 0)
		{
			
			new Rewards.RealMoneyReward(rewardCrystals, "AppReview").Claim(null, true);
			Log.Debug ("Rewarded " + rewardCrystals + " crystals (fb)!");
		}
		
		IsAppReviewRewardTaken = true;
    }

    public void UpdateApp()
    {
        NativePlugin.SendToUpdateApp(APP_ID);
    }

	/// <summary>
	/// Keeps the log in the saved pvpLogs list and then asks the server thread to send it.
	/// </summary>
	public void ReportPvPLog(string log)
	{
		pvpLogs.Add(log);
		WServerThread.S.SendPvPLog();
	}
}
