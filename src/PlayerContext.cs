/*
 * Holds the player's whole game state in one instance and drives the game's top-level flow around
 * it. Awake publishes the instance in S. The Start coroutine then prepares the bundled data files,
 * waits for the parsed data and the save manager, builds the interface access conditions from the
 * settings, reads the save, starts the managers and flies into the saved area. Travel between
 * areas goes through FlyIntoFreeSpace, which defers until windows and transitions are gone, plays
 * the hyperspace sequence and hands over to fly; fly saves, tears down the level and loads the
 * loading scene, and StopLoading ends that cycle. SaveToDisk writes state through FastSave, whose
 * property names FastLoad must read back. Experience, level and the cheater checks share the
 * cumulative table in expForLevel, and the save counter bumped by FastSave is compared with the
 * server's revision.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using Items;
using Newtonsoft.Json.Linq;
using UnityEngine;


/// <summary>
/// Json.NET opt-in: only members marked [JsonProperty] take part in reflection serialization, which
/// AutoSaveToDisk uses. SaveToDisk goes through FastSave instead, so a new persisted member must
/// also be added to FastSave and FastLoad under the same name.
/// </summary>
[Serializable]
[JsonObject(MemberSerialization.OptIn)]
public class PlayerContext : CommonContext, IFastSaveLoad
{
	/// <summary>
	/// Seconds between automatic Resources.UnloadUnusedAssets calls in Update: 10 * 60 = 600, so an
	/// unload at game time 1000 schedules the next one for 1600 via OnResourcesUnload.
	/// </summary>
	public const float AutoResourcesUnloadDelay = 10 * 60;

    /// <summary>
    /// Raw cumulative experience. The Experience setter caps it and recomputes the level, while
    /// FastLoad assigns this field directly without either step.
    /// </summary>
    [JsonProperty]
	private int experience;
	/// <summary>
	/// Identity of this save, created on the first FastSave and kept afterwards;
	/// GGRestorePurchasesAfterReset replaces it with the server's last GUID.
	/// </summary>
	protected string saveGuid;
	/// <summary>
	/// Save counter: FastSave seeds it from experience when it is 0 and adds 1 on every later save.
	/// IsBasicCheater and IsCleanPlayer compare it with the server's last revision.
	/// </summary>
	protected int saveIncrement;

    [JsonProperty]
    public bool IsMusicEnable = true;
	/// <summary>
	/// Last rating copied from the PvP record in CheckAndSyncHonor; persisted by FastSave.
	/// </summary>
	public int CachedPvpRating;

	/// <summary>
	/// Enables the timestamped copies written by AutoSaveToDisk; with it off, that method returns
	/// at once.
	/// </summary>
	[JsonProperty]
	public bool AutoSave;

	/// <summary>
	/// Replaced wholesale by FastLoad; the initializer leaves an empty list when the save has no
	/// such entry.
	/// </summary>
	[JsonProperty]
	public List<long> MailMessagesProcessedButNotConfirmedReadOnServer = new List<long>();

	/// <summary>
	/// float.MinValue means no click yet. Update adds play time only while the last click is under
	/// 60 seconds old, and realtime minus MinValue never is.
	/// </summary>
	public float LastTimeInterfaceClicked = float.MinValue;

	/// <summary>
	/// Cumulative experience per level from the level table, sorted by numeric level key. It stays
	/// null until the Experience setter first runs, and ExpCheaterThreshold treats null as no cap.
	/// </summary>
	private List<int> expForLevel;
	private bool isNeedFreespaceMinishop;
	private bool isNeedLensMinishop;
	private double activePlayTimeOnStart;
	/// <summary>
	/// Realtime of the previous Update, used to add each frame's span to ActivePlayTime.
	/// </summary>
	private float lastTimeSinceStartup;
	/// <summary>
	/// Pending one-frame-delayed unpause started by the IsPaused setter; ForcePauseStateUpdate
	/// disposes it and applies the unpause at once.
	/// </summary>
	private Async pauseAsync;
	/// <summary>
	/// Set when hyper step 6 deactivates running cinematics, so that StopLoading reactivates them
	/// after a spawn load.
	/// </summary>
	private bool isCinematicMode;
	private bool isConnectedToStatsServer;
	private bool isWrongTimeOnDevice;
	private Async updateDataAsync;

	#region Events

	public event Action<GameScreen> CurrentScreenChanged;
	/// <summary>
	/// Both events are raised from setPause after isPaused and SpaceTime.isPaused already hold the
	/// new value.
	/// </summary>
	public event Action Unpaused;
	public event Action Paused;

	#endregion

	#region Singleton

	/// <summary>
	/// The live instance, assigned in Awake; many members reach shared state through S rather than
	/// this.
	/// </summary>
	public static PlayerContext S { get; private set; }

	#endregion

	#region Serialized Fields

	[JsonProperty]
	public string PlayerName { get; set; }
    /// <summary>
    /// Serialized under the short key "sos". It is set only by SaveSentToServer and FastLoad, and
    /// the server-revision checks in IsBasicCheater and IsCleanPlayer require it to be true.
    /// </summary>
    [JsonProperty("sos")]
    public bool SavedOnServer { get; private set; }
    /// <summary>
    /// An unset GUID reads as an empty string, never null.
    /// </summary>
    public string SaveGuid { get { return saveGuid != null ? saveGuid : string.Empty; } }
    public int SaveIncrement { get { return saveIncrement; } }
    [JsonProperty]
	public ListInventory StationStorage { get; private set; }
    #endregion

    #region Properties

    /// <summary>
    /// Raises CurrentScreenChanged only on a real change but logs every assignment, so setting the
    /// same screen twice logs twice and notifies once.
    /// </summary>
    public GameScreen CurrentScreen
	{
		get
		{
			return currentScreen;
		}
		set
		{
			if( currentScreen != value )
			{
				currentScreen = value;
				if( CurrentScreenChanged != null )
					CurrentScreenChanged( currentScreen );
			}

            Log.Info(Log.Subsystems.Logic, "PlayerContext.CurrentScreen = " + value);
        }
    }

	public string StarSystemTitle { get; set; }
	public string FreeSpaceTitle { get; set; }
	public float LastTimeLocationChanged { get; set; }

	[JsonProperty]
	public int CurrentFreeSpaceID { get; set; }

    public bool IsPvpCondition
    {
        get
        {
            return IsPvpBattleInProgress || IsPvpLocation;
        }
    }

    public bool IsPvpLocation
    {
        get
        {
            if (CurrentFreeSpaceID == PvpManager.PvpAreaID)
                return true;
            return false;
        }
    }

    public bool IsPvpBattleInProgress
    {
        get
        {
            if (BattleInstance.S != null && BattleInstance.S.IsPvpBattle)
                return true;
            return false;
        }
    }

    /// <summary>
    /// True when there is no PvpManager or its GracePeriodFlag is false; reads the singleton S, not
    /// this instance.
    /// </summary>
    public bool IsPvpGracePeriod
    {
        get
        {
            return S.Pvp == null || S.Pvp != null && !S.Pvp.GracePeriodFlag;
        }
    }

	public bool IsNeedFreespaceMinishop
	{
		get
		{
			return isNeedFreespaceMinishop;
		}
		set
		{
			isNeedFreespaceMinishop = value;
		}
	}

	public bool IsNeedLensMinishop
	{
		get
		{
			return isNeedLensMinishop;
		}
		set
		{
			isNeedLensMinishop = value;
		}
	}

	/// <summary>
	/// Looked up from the parsed area table on each read; nothing is cached.
	/// </summary>
	public StarInfo CurrentStar
	{
		get
		{
			return Data.EditorParsedData.S.Areas[ CurrentFreeSpaceID ].Star;
		}
	}

	public FreeSpacePlayer FreeSpacePlayer { get; set; }

	[JsonProperty]
	public EventsManager Events { get; private set; }

	[JsonProperty]
	public SaleActionsManager SaleActions { get; private set; }

	[JsonProperty]
	public ComplexEventManager ComplexEvents { get; private set; }

	[JsonProperty]
	public TradeManager Trade { get; private set; }

	[JsonProperty]
	public SavedAsyncOpsManager SavedAsyncOps { get; private set; }

	[JsonProperty]
	public DailyBonusManager DailyBonus { get; private set; }

	[JsonProperty]
	public ArrowGuide ArrowGuide { get; private set; }

    public PvpManager Pvp { get; private set; }

	[JsonProperty]
	public bool IsInPointFlyMode { get; set; }

	#region GameDesign

	[JsonProperty]
	public string SavedUserID { get; set; }
	[JsonProperty]
	public string DeviceCID { get; set; }
	public byte[] FbAvatar { get; set; }

	/// <summary>
	/// Total seconds of active play, accumulated in Update and saved by FastSave.
	/// </summary>
	[JsonProperty]
	public double ActivePlayTime { get; set; }
	public double ActivePlayTimeSinceGameStart { get { return ActivePlayTime - activePlayTimeOnStart; } }

	public FreeSpaceAsteroid CurrentMiningAsteroid { get; set; }
	public MiningShip MiningShip { get; set; }

	/// <summary>
	/// Setting it applies the caps below, then re-derives Level, ExperienceOnLevel and
	/// ExperienceToNextLevel through CheckExpAndLevel, which may run LevelUp. Example: a permanent
	/// DisableExpGainAction with Threshold 50 at Level 3 stops experience at expForLevel[3] - 50,
	/// which is 50 below the entry that would raise the level.
	/// </summary>
	public int Experience
	{
		get
		{
			return experience;
		}
		set
		{
			// The level table's cumulative "exp" in level order, built on the first change.
			if( expForLevel == null )
				expForLevel = Data.EditorParsedData.S.Levels.Properties().OrderBy( a => int.Parse( a.Name ) ).Select( a => a.Value[ "exp" ].Value<int>() ).ToList();
			experience = value;
			var realLimit = 0;

            if (EventsManager.S != null)
            {
                // Only the first permanent DisableExpGainAction counts. Without EventsManager or
                // such an action, realLimit stays 0 and this cap is skipped.
                var block = EventsManager.S.PermanentActions.FirstOrDefault(a => a.Action is Actions.DisableExpGainAction);
                if (block != null)
                    realLimit = ((Actions.DisableExpGainAction)block.Action).Threshold;
            }

			// The cheater cap that follows is its own if statement and runs whether or not this
			// gain cap applied.
			if( realLimit > 0 )
				experience = Math.Min( experience, expForLevel[ Level ] - realLimit );
				// Setting cheater threshold
				if( ExpCheaterThreshold > 0 )
					experience = Math.Min( experience, ExpCheaterThreshold );
			CheckExpAndLevel();
            Log.Info(Log.Subsystems.Logic, "Experience changed: " + experience);
        }
	}

    /// <summary>
    /// Width of the current level band, or int.MaxValue at the last level; set only by
    /// CheckExpAndLevel.
    /// </summary>
    public int ExperienceToNextLevel { get; private set; }

    /// <summary>
    /// Experience earned inside the current band, or 0 at the last level; set only by
    /// CheckExpAndLevel.
    /// </summary>
    public int ExperienceOnLevel { get; private set; }

	public int Level { get { return level; } set { level = value; } }

	/// <summary>
	/// Sticky flag. ExpCheaterThreshold sets it for a basic cheater and clears it only for a clean
	/// player; otherwise it keeps the value FastLoad restored.
	/// </summary>
	public bool IsThresholdingCheater { get; private set; }

    public readonly int LevelCheaterThreshold = 10;

    /// <summary>
    /// Returns 0 for no cap. Reading it also updates IsThresholdingCheater. For a flagged player
    /// the cap is expForLevel[10] - 1 below level 10 and expForLevel[Level] - 1 from there on, one
    /// point short of a level-raising entry. So a flagged player at Level 4 can still climb to 10,
    /// while one at Level 12 stays at 12.
    /// </summary>
    public int ExpCheaterThreshold
    {
        get
        {
            if( expForLevel == null )
            {
                return 0;
            }

            if(IsCleanPlayer)
            {
                IsThresholdingCheater = false;
            }
            else if (IsBasicCheater)
            {
                IsThresholdingCheater = true;
            }

            if (! IsThresholdingCheater)
            {
                return 0;
            }

            if (Level < LevelCheaterThreshold)
            {
                return expForLevel[LevelCheaterThreshold] - 1;
            }
            return expForLevel[Level] - 1;
        }
    }

    /// <summary>
    /// Purchases and identity gathered by GGReset and applied by GGRestorePurchasesAfterReset; null
    /// until GGReset runs.
    /// </summary>
    private CheaterInfo restoreCheaterInfo;
    [JsonProperty]
    public ReputationManager Reputation { get; private set; }

    [JsonProperty]
    private int realMoney;
    /// <summary>
    /// Negative results are clamped to 0, so subtracting 50 from 30 stores 0. The crystals label is
    /// refreshed when the status bar exists.
    /// </summary>
    public int RealMoney
	{
		get { return realMoney; }
        set
        {
            realMoney = value;
            if (realMoney < 0)
                realMoney = 0;
            if (UIStatusBar.Instance != null)
				UIStatusBar.Instance.CrystalsLabel.text = value.ToString();
		}
	}

    [JsonProperty]
    private int gameMoney;
    /// <summary>
    /// Same clamp-to-zero rule as RealMoney, refreshing the money label instead.
    /// </summary>
    public int GameMoney
	{
		get { return gameMoney; }
		set
		{
			gameMoney = value;
            if (gameMoney < 0)
                gameMoney = 0;
            if (UIStatusBar.Instance != null)
				UIStatusBar.Instance.MoneyLabel.text = value.ToString();
		}
	}

    /// <summary>
    /// Backing field of Level, written directly by FastLoad without CheckExpAndLevel.
    /// </summary>
    [JsonProperty]
    private int level;
    [JsonProperty]
	public List<HangarShip> HangarShips { get; private set; }
	[JsonProperty]
	public List<int> CrewMembers { get; private set; }
	[JsonProperty]
	public BeltInventory DefenceBelt { get; private set; }
	[JsonProperty]
	public BeltInventory AttackBelt { get; private set; }
	[JsonProperty]
	public PlayerStatistics Stats { get; private set; }
	[JsonProperty]
	public DropsManager Drops { get; private set; }
	[JsonProperty]
	public FreeSpaceSpawnsManager FreeSpaceSpawnsManager { get; private set; }
	[JsonProperty]
	public ArtifactBuffManager ArtifactBuffs { get; private set; }
	[JsonProperty]
	public List<AbilityTypeAndSubLevel> GainedAbilities { get; private set; }
	[JsonProperty]
	public List<AbilityTypeAndSubLevel> ExplicitlyUnlockedAbilities { get; private set; }

	[JsonProperty]
	public bool IsContractsActive { get; private set; }

	[JsonProperty]
	public bool IsCargoOverloadingAllowed { get; set; }

	[JsonProperty]
	public bool IsPlayerCannotMiss { get; set; }

	public bool AutoGatherOverloadNotified { get; set; }

	public bool IsPlayerChosen { get; set; }
	public bool IsGameStartFreeSpaceLoaded { get; set; }

	public bool CantSaveNow { get; set; }

	public bool WasMinimapLegendOpen { get; set; }
	public BattleOrMiningStats LastBattleOrMiningStats { get; set; }

	/// <summary>
	/// A cast of Ship.ItemsInSlots; an InvalidCastException results if the slots are of another
	/// inventory type.
	/// </summary>
	public PlayerShipSlotInventory ShipSlots
	{
		get
		{
			return ( (PlayerShipSlotInventory)Ship.ItemsInSlots );
		}
	}

	public Vector2? NewGameSpawnPoint { get; set; }
	public Vector2? NewGameSpawnCourse { get; set; }

	private bool isPaused;
	/// <summary>
	/// Pausing takes effect at once; unpausing takes effect one frame later through pauseAsync.
	/// ForcePauseStateUpdate runs first, so a pending unpause finishes before the new value is
	/// compared. Setting false and then true in one frame therefore unpauses immediately and pauses
	/// again, firing both Unpaused and Paused.
	/// </summary>
	public bool IsPaused
	{
		get
		{
			return isPaused;
		}
		set
		{
			ForcePauseStateUpdate();
			if( isPaused != value )
			{
				if( !value )
				{
					pauseAsync = new Async().WaitFrames( 1 ).Do( () =>
					{
						setPause( false );
					} ).Run();
				}
				else
					setPause( true );
			}
		}
	}

	/// <summary>
	/// Completes a pending delayed unpause now. It does nothing when none is pending or the pending
	/// one reports IsDisposed.
	/// </summary>
	public void ForcePauseStateUpdate()
	{
		if( pauseAsync != null && !pauseAsync.IsDisposed )
		{
			pauseAsync.Dispose();
			pauseAsync = null;
			setPause( false );
		}
	}

	/// <summary>
	/// Mirrors the flag into SpaceTime.isPaused before raising the event, so handlers already see
	/// the new pause state.
	/// </summary>
	private void setPause( bool bPause )
	{
		isPaused = bPause;
		SpaceTime.isPaused = bPause;
		if( bPause && Paused != null )
			Paused();
		else if( !bPause && Unpaused != null )
			Unpaused();
	}

	public bool WasLastBattleWon { get; set; }

	/// <summary>
	/// Running Async chains, advanced once per frame in Update, including while loading.
	/// </summary>
	public SwapList<Async> Asyncs { get; private set; }
	/// <summary>
	/// Stored once, so Update passes the same delegate to Filter every frame.
	/// </summary>
	private Func<Async, bool> asyncUpdateFunc = ( Async a ) => a.Update();

	public bool DontSaveOnExit { get; set; }

	[JsonProperty]
	public float FreeSpaceSpeedMultiplier { get; set; }

	[JsonProperty]
	public bool CameraFreeMoveEnabled { get; set; }

	[JsonProperty]
	public bool IsCameraLocked { get; set; }

	public bool CanLoadGame { get; set; }

	[JsonProperty]
	private TutorialInterfaceState tutorialInterfaceState;
	public TutorialInterfaceState TutorialInterfaceState
	{
		get { return tutorialInterfaceState; }
		set
		{
			tutorialInterfaceState = value;
			Log.Print( "Tutorial interface state: " + tutorialInterfaceState.State );
		}
	}

	/// <summary>
	/// Step added by each IncStatusLoad. Start and fly set it to 9.090909, so eleven calls from 0
	/// add up to about 100.
	/// </summary>
	public float deltaLoadProgress { get; private set; }
	private float curLoadProgress;

	private bool isLoading;
	public bool IsLoading
	{
		get
		{
			return isLoading;
		}
		set
		{
			isLoading = value;
			Log.Info( Log.Subsystems.Logic, "PlayerContext.IsLoading: " + value );
		}
	}

	/// <summary>
	/// Raised on entry to FlyIntoFreeSpace and held through all its deferrals until fly clears it.
	/// </summary>
	public bool IsPrepareHyper { get; private set; }

	/// <summary>
	/// True from the start of the deferred hyper sequence until fly clears it.
	/// </summary>
	public bool IsPerformingHyperSteps { get; private set; }

	/// <summary>
	/// These Condition properties are filled once in Start from the settings and read as bools
	/// through the Condition's conversion, as in IsAllowedToAccessHangar.
	/// </summary>
	public Conditions.Condition ShowQuestStatesCondition { get; private set; }

	public Conditions.Condition AllowAccessToGalaxyMapCondition { get; private set; }

	public Conditions.Condition AllowAccessToStockMarketsCondition { get; private set; }

	public Conditions.Condition AllowAccessToHangarsCondition { get; private set; }

	public Conditions.Condition AllowAccessToFreeSpaceMiniShopCondition { get; private set; }

    public Conditions.Condition AllowSellingCommoditiesFromInventory { get; private set; }

	public Conditions.Condition AllowAccessToAbilitiesCondition { get; private set; }

	public Conditions.Condition AllowAccessToStorageCondition { get; private set; }

	public Conditions.Condition AllowAccessToBetterEquipWindowCondition { get; private set; }

	public Conditions.Condition AllowMiniStoreInBattleCondition { get; private set; }

    public Conditions.Condition AllowPvp { get; private set; }

    public Conditions.Condition ShowIdleArrowsInFreeSpaceCondition { get; private set; }

    public Conditions.Condition ShowIdleArrowsInStationCondition { get; private set; }

    public Conditions.Condition ShowFreeGoldButtonsCondition { get; private set; }

	/// <summary>
	/// Finds the hangar whose location template matches the current level's docking object. Access
	/// needs that hangar, the global hangar condition and at least one of its ships whose
	/// HangarAvailCondition holds.
	/// </summary>
	public bool IsAllowedToAccessHangar
	{
		get
		{
			var tradeHangar = Data.EditorParsedData.S.Hangars.Values.FirstOrDefault(
				a => a.Location != null && FreeSpaceLevel.S.DockingObject.TemplateID == a.Location.TemplateID
			);
			return tradeHangar != null && AllowAccessToHangarsCondition && tradeHangar.ShipIDs.Count(sid => ItemUtility.PackagedShipReferences[sid].HangarAvailCondition) > 0;
		}
	}

	/// <summary>
	/// Explains a failed IsAllowedToAccessHangar: it returns the global condition if that is false,
	/// else the first false ship condition, else null when there is no hangar here or every ship is
	/// available.
	/// </summary>
	public Conditions.Condition DenyHangarCondition
	{
		get
		{
			if (!AllowAccessToHangarsCondition)
				return AllowAccessToHangarsCondition;
			var tradeHangar = Data.EditorParsedData.S.Hangars.Values.FirstOrDefault(
				a => a.Location != null && FreeSpaceLevel.S.DockingObject.TemplateID == a.Location.TemplateID
			);
			if(tradeHangar != null)
			{
				var conds = tradeHangar.ShipIDs.Select(sid => ItemUtility.PackagedShipReferences[sid]).Where(a => !a.HangarAvailCondition);
				if(conds.Count() > 0)
				{
					return conds.First().HangarAvailCondition;
				}
			}
			return null;
		}
	}

	[JsonProperty]
	public int? ChosenBattleOrbID { get; set; }

	[JsonProperty]
	private bool isBattleOrbEnabled;
	public bool IsBattleOrbEnabled
	{
		get
		{
			return isBattleOrbEnabled;
		}
		set
		{
			isBattleOrbEnabled = value;
			Log.Info( Log.Subsystems.Interface, "PlayerContext.IsBattleOrbEnabled: " + isBattleOrbEnabled );
		}
	}

	[JsonProperty]
	public DateTime LastSaveTime { get; set; }

	/// <summary>
	/// Fractional fuel units: the whole part counts full units and the fraction is progress toward
	/// the next one, as FuelLeftTillNext reads it.
	/// </summary>
	[JsonProperty]
	public float FuelLevel { get; set; }

	/// <summary>
	/// Time until the next whole fuel unit: the missing fraction of the current unit times the
	/// ship's regen time. FuelLevel 3.25 with FuelRegenTime 600 gives (1 - 0.25) * 600 = 450
	/// seconds, while a whole value such as 3.0 gives the full 600.
	/// </summary>
	public TimeSpan FuelLeftTillNext
	{
		get
		{
			return TimeSpan.FromSeconds((1 - FuelLevel + (int)FuelLevel) * Ship.FuelRegenTime);
		}
	}

	[JsonProperty]
	public bool FuelRegenDisabled { get; set; }

	[JsonProperty]
	public bool LostPreviousBattle { get; set; }

	[JsonProperty]
	public int? DefaultDestIDOnGalaxyOpen { get; set; }

	#endregion

	#region Player Stats

	[JsonProperty]
	public int PlayerInfoID { get; set; }

	/// <summary>
	/// UTC date of the last counted login day, set by OnReconnectToStatServer.
	/// </summary>
	[JsonProperty]
	public DateTime LastLoginDate { get; private set; }

	[JsonProperty]
	public DateTime LastAltTabIntoGameDate { get; private set; }

	[JsonProperty]
	public int DailySessionsCount { get; private set; }

	#endregion

	#region Cheater

	[JsonProperty]
	public CheaterInfo CheaterInfo { get; private set; }

	#endregion

	[JsonProperty]
	private bool isAutoSaveDisabled;
	public bool IsAutoSaveDisabled
	{
		get
		{
			return isAutoSaveDisabled;
		}
		set
		{
			isAutoSaveDisabled = value;
			Log.Print("PlayerContext.IsAutoSaveDisabled: " + S.IsAutoSaveDisabled);
		}
	}

	[JsonProperty]
	private int itemNextBagID;
	public int ItemNextBagID
	{
		get
		{
			return itemNextBagID;
		}
		set
		{
			itemNextBagID = value;
		}
	}

	/// <summary>
	/// True while the popup opened by ShowDaltaria is showing; cleared in OnDaltariaEvent.
	/// </summary>
	public bool IsDaltariaActive { get; private set; }

    [JsonProperty]
    public int FreeSpaceNextObjectId;

    /// <summary>
    /// Pause state from before ShowDaltaria paused the game, restored when the popup closes.
    /// </summary>
    private bool daltariaSavePauseMode;

	public bool isShowFPS;
	/// <summary>
	/// Game time of the next automatic unload. While it stays 0, Update never unloads, until
	/// OnResourcesUnload sets a time.
	/// </summary>
	public float NextResourcesUnloadTime;

	/// <summary>
	/// Spawn flag of the current area load. fly stores it, and IncStatusLoad and StopLoading use it
	/// to choose the transition progress screen over the first-start loading screen.
	/// </summary>
	public bool bSpawn;
    /// <summary>
    /// These four are filled by fly from the target area's static info just before the loading
    /// scene is loaded.
    /// </summary>
    public string NextSceneName { get; private set; }
    public string NextSceneTitle { get; private set; }
    public string NextSceneDescription { get; private set; }
    public string NextSceneImagePath { get; private set; }

    /// <summary>
    /// Read by InitialDataProcess from the per-client, per-language version file; "0" marks the
    /// copied bundled data.
    /// </summary>
    public string DataVersion { get; private set; } = string.Empty;
    /// <summary>
    /// Incremented once per Update, including frames spent loading.
    /// </summary>
    public static long FrameNumber = 0;

    public bool IsConnectedToStatsServer
    {
        get { return isConnectedToStatsServer; }
        set
        {
            isConnectedToStatsServer = value;
            Log.Print("IsConnectedToStatsServer: " + value);
        }
    }

    public bool IsWrongTimeOnDevice
    {
        get { return isWrongTimeOnDevice; }
        set
        {
            isWrongTimeOnDevice = value;
            Log.Print("IsWrongTimeOnDevice: " + value);
        }
    }

    /// <summary>
    /// The server flags arrive as strings, where null, empty or "0" mean unset. Outside tester
    /// accounts, a player is marked as a cheater by any of these: a set purchase or data flag, the
    /// data's own flag, a time flag of 20 or more, a server revision ahead of the local save
    /// counter (server 57 against local 55), or a saved user ID that differs from the current one.
    /// int.Parse throws on a non-numeric time flag.
    /// </summary>
    public bool IsBasicCheater
    {
        get
        {
            return WServerThread.IsTesterAccount != "1"
                && (
                (WServerThread.BuyCheater != null  && WServerThread.BuyCheater != "" && WServerThread.BuyCheater != "0") ||
                (WServerThread.DataCheater != null && WServerThread.DataCheater != "" && WServerThread.DataCheater != "0") ||
                (Data.EditorParsedData.S.DataCheater) ||
                (WServerThread.TimeCheater != null && WServerThread.TimeCheater != "" && int.Parse(WServerThread.TimeCheater) >= 20) ||
                (
                    SavedOnServer &&
                    WServerThread.LastServerGameRevision > 0 &&
                    SaveIncrement    >    0 &&
                    WServerThread.LastServerGameRevision  >  SaveIncrement
                ) ||
                (
                    !String.IsNullOrEmpty(SavedUserID) &&
                    !String.IsNullOrEmpty(WServerThread.GetUserID())  &&
                    SavedUserID != WServerThread.GetUserID()
                )
            );
        }
    }

    /// <summary>
    /// Not the negation of IsBasicCheater. Every flag must be present and explicitly "0" (time
    /// under 20), the save must be on the server with a counter at or above the server revision,
    /// and both user IDs must match. With BuyCheater null, neither property is true, so
    /// ExpCheaterThreshold keeps the earlier IsThresholdingCheater value.
    /// </summary>
    public bool IsCleanPlayer
    {
        get
        {
            return WServerThread.IsTesterAccount == "1" || (
                WServerThread.BuyCheater != null && WServerThread.BuyCheater != "" && WServerThread.BuyCheater == "0" &&
                WServerThread.DataCheater != null && WServerThread.DataCheater != "" && WServerThread.DataCheater == "0" &&
                (! Data.EditorParsedData.S.DataCheater) &&
                WServerThread.TimeCheater != null && WServerThread.TimeCheater != "" && int.Parse(WServerThread.TimeCheater) < 20 &&
                SavedOnServer &&
                WServerThread.LastServerGameRevision > 0 &&
                SaveIncrement > 0 &&
                WServerThread.LastServerGameRevision <= SaveIncrement &&
                // MUID is current and saved for player
                (
                    !String.IsNullOrEmpty(SavedUserID) && !String.IsNullOrEmpty(WServerThread.GetUserID())  &&
                    SavedUserID == WServerThread.GetUserID()
                )
            );
        }
    }

    /// <summary>
    /// Set when the server's record flag is anything other than null, empty or "0".
    /// </summary>
    public bool IsDoRecordCheater
    {
        get
        {
            return WServerThread.RecordCheater != null && WServerThread.RecordCheater != "" && WServerThread.RecordCheater != "0";
        }
    }

    /// <summary>
    /// Also counts a lost stats-server connection or a wrong device time. OnApplicationPause resets
    /// both on every resume, so a non-tester counts here until OnReconnectToStatServer has run.
    /// </summary>
    public bool IsCommonCheater
    {
        get
        {
            return WServerThread.IsTesterAccount != "1" && (IsBasicCheater || ! S.IsConnectedToStatsServer || S.IsWrongTimeOnDevice);
        }
    }

    public bool IsTesterAccount
    {
        get
        {
            return WServerThread.IsTesterAccount == "1";
        }
    }

    public bool UserWasNotifiedAboutWrongTime { get; set; }
    public DateTime AfterburnerEndTime { get; set; }
    /// <summary>
    /// Game time of the last countdown label refresh; MinValue forces the first refresh
    /// immediately.
    /// </summary>
    private float afterBurnerLabelLastUpdate = float.MinValue;
    private bool isAfterburnerEnabled;
    /// <summary>
    /// Turning it off also unchecks the speed-up button, deferred until free space is showing with
    /// no windows or transitions. Turning it on touches no UI here.
    /// </summary>
    public bool IsAfterburnerEnabled
    {
        get { return isAfterburnerEnabled; }
        set
        {
            if (isAfterburnerEnabled != value)
            {
                isAfterburnerEnabled = value;
                if (!value && FreeSpaceModeController.IsInitialized)
                    new Async().Wait(() => S.CurrentScreen == GameScreen.FreeSpace && !WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress)
                               .Do(() => FreeSpaceModeController.Instance.SpeedUpButton.Checked = false)
                               .RunImmediate();
            }
        }
    }

    /// <summary>
    /// True when a trading window on top shows its dialog, or when cinematics run in free space
    /// with the dialog panel visible.
    /// </summary>
    public bool IsPlayingDialog
    {
        get
        {
            return (WindowManager.IsOnTop<TradingWindow>() && TradingWindow.Instance.IsDialogShown) ||
                   (CinematicsController.Instance != null &&
                    (S.CurrentScreen == GameScreen.FreeSpace &&
                     FreeSpaceModeController.IsInitialized &&
                     FreeSpaceModeController.Instance != null &&
                     FreeSpaceModeController.Instance.DialogPanel.Visible));
        }
    }

	public void OnResourcesUnload()
	{
		NextResourcesUnloadTime = SpaceTime.time + AutoResourcesUnloadDelay;
	}

	public TimeSpan TimeLeftTillFullFuel
	{
		get
		{
			float timeLeft = Math.Max(0, Ship.FuelCapacity - FuelLevel) * (Useful.IsPresent(ShipSlots.FuelTank) ? ShipSlots.FuelTank.FuelRegen : 0);

			var refillEffect = ArtifactBuffs.ActiveArtifacts.FirstOrDefault(a => a.Artifact.Effects.Any(b => b.Type == EffectTypes.DecFuelRegenTimePercent));

			if (refillEffect != null)
			{
				float refillRate = refillEffect.Artifact.Effects.First(a => a.Type == EffectTypes.DecFuelRegenTimePercent).Value * .01f;

				if (DateTime.UtcNow + TimeSpan.FromSeconds(timeLeft * (1f - refillRate)) < refillEffect.FinishTime)
					timeLeft *= (1f - refillRate);
				else
				{
					float artifactTimeLeft = (float)(refillEffect.FinishTime - DateTime.UtcNow).TotalSeconds;
					timeLeft -= artifactTimeLeft / (1f - refillRate) - artifactTimeLeft;
				}
			}

			return TimeSpan.FromSeconds(timeLeft);
		}
	}

    /// <summary>
    /// Forces a full collection first, so the used size reflects live objects; Update binds this to
    /// the H key.
    /// </summary>
    public static void LogHeapSizes(string prefix)
    {
        System.GC.Collect();
        Log.Print(prefix + " heap: " + Profiler.GetMonoHeapSize() + ", used: " + Profiler.GetMonoUsedSize());
    }

    #endregion

    /// <summary>
    /// True from Start until the first StopLoading without spawn, which then opens the player
    /// selection window.
    /// </summary>
    private bool isFirstTime;

	private GameScreen currentScreen;

	/// <summary>
	/// Publishes S, marks loading and bumps the loading-marker counter before Start. A fresh
	/// instance still has PlayerInfoID 0 here, so the fixed default applies until a loaded save
	/// replaces it.
	/// </summary>
	void Awake( )
	{
		S = this;

		IsLoading = true;
		CanLoadGame = true;

		SetFileSystemLoadingMarker( );

		Asyncs = new SwapList<Async>();

		if( PlayerInfoID == 0 )
		{
			PlayerInfoID = 6093;
		}


		isCinematicMode = false;

		isNeedFreespaceMinishop = true;
		isNeedLensMinishop = true;
	}

#region base game logic  from Game.cs

	/// <summary>
	/// Coroutine that sequences startup. The bundled data is prepared first, so DeleteUnusedData
	/// sees the final DataVersion. It then waits one frame at a time for the loader flag, the
	/// parsed data and the save manager, so that settings and the save are readable before use.
	/// </summary>
	protected override IEnumerator Start()
	{
		InitialDataProcess();

		DeleteUnusedData();

		WindowManager.Initialize();

        DaltariaPlugin.DaltariaEvent += OnDaltariaEvent;

		// Raised here and waited on until some other component clears it.
		Loader.isLoadingStart = true;
		while( Loader.isLoadingStart )
		{
			yield return null;
		}

		// A spawn load starts the bar at 50; a first start shows the loading screen from 0.
		deltaLoadProgress = 9.090909f;

		if( !bSpawn )
		{
			curLoadProgress = 0;
			LoadingProgressController.AddToScene();
		}
		else
			curLoadProgress = 50;

		while( Data.EditorParsedData.S == null || !Data.EditorParsedData.S.isReady )
		{
			yield return null;
		}

		Log.Info( (object)( "*** Start: " + Time.realtimeSinceStartup + " ms" ), false, false );

		while( SaveManager.S == null || !SaveManager.S.isReady )
		{
			yield return null;
		}

		// The interface's access conditions: a condition array in the settings under the property's name; with none, open.
		Func<string, Conditions.Condition> settingsCondition = key => Conditions.Condition.ParseArrayDefaultsToAnd( Data.EditorParsedData.S.Settings[ key ] as JArray );
		ShowQuestStatesCondition = settingsCondition( "showQuestStatesCondition" );
		AllowAccessToGalaxyMapCondition = settingsCondition( "allowAccessToGalaxyMapCondition" );
		AllowAccessToStockMarketsCondition = settingsCondition( "allowAccessToStockMarketsCondition" );
		AllowAccessToHangarsCondition = settingsCondition( "allowAccessToHangarsCondition" );
		AllowAccessToFreeSpaceMiniShopCondition = settingsCondition( "allowAccessToFreeSpaceMiniShopCondition" );
		AllowSellingCommoditiesFromInventory = settingsCondition( "allowSellingCommoditiesFromInventory" );
		AllowAccessToAbilitiesCondition = settingsCondition( "allowAccessToAbilitiesCondition" );
		AllowAccessToStorageCondition = settingsCondition( "allowAccessToStorageCondition" );
		AllowAccessToBetterEquipWindowCondition = settingsCondition( "allowAccessToBetterEquipWindowCondition" );
		AllowMiniStoreInBattleCondition = settingsCondition( "allowMiniStoreInBattleCondition" );
		AllowPvp = settingsCondition( "allowPvp" );
		ShowIdleArrowsInFreeSpaceCondition = settingsCondition( "showIdleArrowsInFreeSpaceCondition" );
		ShowIdleArrowsInStationCondition = settingsCondition( "showIdleArrowsInStationCondition" );
		ShowFreeGoldButtonsCondition = settingsCondition( "showFreeGoldButtonsCondition" );

		isFirstTime = true;

		#region Loading saves

		// With no loaded save, the bundled start save is loaded and written to disk at once.
		if( SaveManager.S == null || !SaveManager.S.isSaveLoaded)
		{
			SaveManager.S.LoadFromAsset("Data/start_save");
			SaveManager.S.SaveToDisk();
		}

		// Created before the save is read, so a save without a StationStorage entry still leaves
		// an empty storage; FastLoad replaces it when the entry exists.
		StationStorage = new ListInventory();

		Function.DeclareStructs();
		SaveManager.S.ExperimentalPlayerContextLoad();
        SetFileSystemLoadingMarker();

		// The managers read from the save start here, as on every load.
		new SocialStats();
		SaveManager.S.Load( "socialstats", SocialStats.S );
		SocialStats.S.Start();
		// Sale actions and complex events first: a complex event gives its game event its template (a done one refreshes the
		// sale actions) before the events' load reads them.
		SaleActions.Init();
		ComplexEvents.Init();
		Events.Init( false );
		Events.ContinueAfterLoad();
		Events.Start();
		Trade.Init();
		BankUtility.Init();

		// A negative PlayerInfoID is replaced by the player info with the fixed default ID also
		// used in Awake.
		if (PlayerInfoID < 0)
		{
			var playerInfo = Data.EditorParsedData.S.PlayersInfo.Values.FirstOrDefault(a => a.ID == PlayerInfoID);
            playerInfo = Data.EditorParsedData.S.PlayersInfo.Values.FirstOrDefault(a => a.ID == 6093);
            PlayerInfoID = playerInfo.ID;
		}

		// Five frames later the saved area is entered with spawn false, so fly keeps the saved
		// "freespaceplayer" entry. With CanLoadGame false, no area is entered.
		yield return new Async().WaitFrames(5).Do( () => {
			// As on game load: straight into the saved area.
			if( CanLoadGame )
				FlyIntoFreeSpace( CurrentFreeSpaceID, false );
			Log.Info( (object)( "*** Start.StopLoading: " + Time.realtimeSinceStartup + " ms" ), false, false );
		}).Run();
		#endregion
	}

	/// <summary>
	/// Deletes the data dirs with version smaller than current version
	/// </summary>
	private void DeleteUnusedData()
	{
		// Each subfolder of jsdata is named by version, and a name that does not parse counts as
		// 0. With DataVersion "5", folders 0 and 3 and any unparsable one are deleted and 5 is
		// kept; with "0", nothing is below it. A non-numeric DataVersion makes Convert.ToInt32
		// throw here.
		if( DataVersion != string.Empty )
		{
			var path = NativePlugin.GetDocumentsDirectory() + "jsdata/";
			var directories = Directory.GetDirectories( path );
			int curVersion = Convert.ToInt32( DataVersion );
			for( int i = 0; i < directories.Length; i++ )
			{
				int version;
				try
				{
					version = Convert.ToInt32( directories[ i ].Substring( path.Length ) );
				}
				catch( Exception )
				{
					version = 0;
				}
				if( version < curVersion )
				{
					Directory.Delete( directories[ i ], true );
					Log.Info( Log.Subsystems.General, "Deleting old data dir: " + directories[ i ] );
				}
			}
		}
	}

	/// <summary>
	/// Creates/updates fake data version 0 (storing it in documents/jsdata/0)
	/// </summary>
	private void InitialDataProcess()
	{
		// Getting the version
		try
		{
			// The file name joins the client version (dots turned into underscores, so "x.y"
			// becomes "x_y") with the language, giving each client version and language its own
			// record. A missing file leaves DataVersion empty.
			using( StreamReader sr = new StreamReader( NativePlugin.GetDocumentsDirectory() + SaveManager.ClientVersion.Replace( ".", "_" ) + "_" + NativePlugin.GetLanguage() + "_data_version.txt", System.Text.Encoding.UTF8 ) )
			{
				DataVersion = sr.ReadToEnd();
			}
		}
		catch( Exception )
		{
			DataVersion = string.Empty;
		}

        // Version "0" is the bundled data copied to documents/jsdata/0/<language>. It is built
        // when no version is recorded, and rebuilt when "0" is recorded but the stored file list
        // differs from the bundled one.
        if (DataVersion == string.Empty || DataVersion == "0")
        {
            // Updating the data
            bool update = true;
            // Without a bundled file list there is nothing to copy: every file is then read from the bundled resources.
            var fileListAsset = (TextAsset)Resources.Load( "Data/Json/" + NativePlugin.GetLanguage() + "/fileList" );
            var fileList = fileListAsset != null ? fileListAsset.text : string.Empty;
            var path = NativePlugin.GetDocumentsDirectory() + "jsdata/0/" + NativePlugin.GetLanguage();

            if (DataVersion == "0")
            {
                try
                {
                    // A missing or unreadable stored list is logged and leaves update true, so the
                    // copy is redone.
                    var data = Useful.ReadEncodedFile(Path.Combine(path, Data.EditorParsedData.FileListName), true);
                    update = fileList != data;
                }
                catch (IOException e)
                {
                    Log.Error(e);
                }
            }

            if (update)
            {
                Log.Info(Log.Subsystems.General, ((DataVersion == string.Empty ? "Creating" : "Updating") + " fake data version 0"));
                Log.Print((DataVersion == string.Empty ? "Creating" : "Updating") + " fake data version 0");
                Directory.CreateDirectory(path);
                NativePlugin.ExcludeFromBackup(path);
                // Each fileList line names a resource in its first space-separated token; later
                // tokens are ignored, and resources absent from the build are skipped.
                var files = fileList.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var file in files)
                {
                    var data = file.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    TextAsset text = (TextAsset)Resources.Load("Data/Json/" + NativePlugin.GetLanguage() + "/" + data[0]);
                    if (text == null)
                        continue;
                    string fullPath = path + "/" + data[0] + ".txt";

                    // A file is written encoded only when the data encodes the file list and marks
                    // this file as encoded; all others are written as plain text.
                    if (Data.EditorParsedData.EncodeFileList && Data.EditorParsedData.IsFileEncoded(data[0]))
                    {
                        Useful.WriteEncodedFile(fullPath, text.text);
                    }
                    else
                    {
                        using (StreamWriter sr = new StreamWriter(fullPath, false))
                        {
                            sr.Write(text.text);
                        }
                    }
                }
                // The version file is written only after every file has been copied, so when no
                // version was recorded, an interrupted copy leaves none and the next start copies
                // again.
                DataVersion = "0";
                var verFile = NativePlugin.GetDocumentsDirectory() + SaveManager.ClientVersion.Replace(".", "_") + "_" + NativePlugin.GetLanguage() + "_data_version.txt";
                using (StreamWriter sr = new StreamWriter(verFile, false))
                {
                    sr.Write(DataVersion);
                }
                NativePlugin.ExcludeFromBackup(verFile);
            }
            else
            {
                Log.Info(Log.Subsystems.General, "Using up-to-date fake data version 0");
                Log.Print("Using up-to-date fake data version 0");
            }
        }
        else
            Log.Info(Log.Subsystems.General, "Using data version " + DataVersion);
	}

#endregion

	/// <summary>
	/// Starts the galaxy window's transition with false and refreshes the menu and music straight
	/// away, without waiting for the animation.
	/// </summary>
	public void BackToCurrentSpace()
	{
		UITransitionManager.Instance.StartTransition<GalaxyWindow>(false, null, null);
		OnReturnFromGalaxy();
	}

	public void OnReturnFromGalaxy()
	{
		// Refreshes the global menu with a null argument and restarts music when a sound manager
		// exists.
		UIGlobalMenu.Instance.UpdateMenu( null );
		
		if( SoundManager.instance )
		{
			SoundManager.instance.playMusic( );
		}
	}

	/// <summary>
	/// Runs action once the player is in open free space. Any fly-and-dock is cancelled, and a
	/// docked player is undocked, with the whole method retried once the ship stops flying to or
	/// from the station. Minimap mode is ended before the action runs.
	/// </summary>
	public void PrepareForFreespaceAction( Action action )
	{
		if( FreeSpacePlayer != null )
			FreeSpacePlayer.CancelFlyAndDockToStation();

		if( CurrentScreen == GameScreen.Station )
		{
			TradingWindow.Instance.Undock();
			FreeSpacePlayer.disableShipPoint(false);
			new Async().Wait( () => !S.FreeSpacePlayer.IsFlyingToOrFromStation ).Do( () => PrepareForFreespaceAction( action ) ).Run(); 
		}
		else
		{
			if( FreeSpaceLevel.S != null && FreeSpaceLevel.S.IsInMinimapMode )
			{
				FreeSpaceLevel.S.EndDisableMinimap();
			}
			action();
		}
	}

	/// <summary>
	/// Flies into the freespace
	/// </summary>
	/// <param name="freeSpaceID">ID of the target freespace</param>
	public void FlyIntoFreeSpace( int freeSpaceID, bool spawn = true, float fuelCost = 0 )
	{
		// Stays true through the deferrals below until fly clears it.
		IsPrepareHyper = true;

		if( FreeSpacePlayer != null )
			FreeSpacePlayer.CancelFlyAndDockToStation();

		Log.Info( Log.Subsystems.Logic, "PlayerContext.FlyIntoFreeSpace" );
		
		// From the galaxy window, the jump restarts after its closing transition, with trackers
		// and flying numbers cleared; from a station, it restarts after undocking. Both branches
		// return and re-enter this method from the top.
		if( WindowManager.IsOnTop<GalaxyWindow>() )
		{
			UITransitionManager.Instance.AnimationEndAction = () =>
			{
				if( FrameSystem.Instance != null )
					FrameSystem.Instance.StopAllObjectsTracking();
				if( FlyingNumbers.Instance != null )
					FlyingNumbers.Instance.DeleteAll( false );
				if( UIArrows.Instance != null )
					UIArrows.Instance.StopAllObjectsTracking();
				FlyIntoFreeSpace( freeSpaceID, spawn, fuelCost );
			};
			UITransitionManager.Instance.StartTransition<GalaxyWindow>( false, null, null );
			return;
		}
		else if( CurrentScreen == GameScreen.Station )
		{
			TradingWindow.Instance.Undock( );
			FreeSpacePlayer.disableShipPoint( false );
			new Async().Wait( () => !S.FreeSpacePlayer.IsFlyingToOrFromStation ).Do( () => FlyIntoFreeSpace( freeSpaceID, spawn, fuelCost ) ).Run();
			return;
		}
		else if( FreeSpaceLevel.S != null && FreeSpaceLevel.S.IsInMinimapMode )
		{
			FreeSpaceLevel.S.EndDisableMinimap( );
		}

		// Waits until no windows or transitions remain and, for a spawn, until no event is
		// starting a dialog; a non-spawn jump ignores those dialogs.
		new Async().Wait( () => !WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress && ( EventsManager.S.StartingDialogForEventCount == 0 || !spawn ) ).Do( () =>   // Do() when windows are not needed
		{
			IsPaused = false;
			UIGlobal.BlockInput = true;
			IsPerformingHyperSteps = true;

			if( FreeSpacePlayer != null )
			{
				FreeSpacePlayer.StopPatrollingArea();
				FreeSpacePlayer.ClearTarget();

				HyperSpaceEffect hyperEffect = null;

				// A yaw between 30 and 150 degrees skips the turn. Otherwise the course is set 30
				// degrees off the x axis: yaw 10 or 300 turns to 330 degrees, about (0.87, -0.5),
				// and yaw 200 turns to 210 degrees, about (-0.87, -0.5).
				const float MIN_ANGLE = 30f;
				bool bSkipMove = false;
				bool bWaitMaxSpeed = false;

				float angle = Mathf.Abs( FreeSpacePlayer.transform.rotation.eulerAngles.y );

				if( angle < 180f - MIN_ANGLE && angle > MIN_ANGLE )
				{
					bSkipMove = true;
				}
				FreeSpacePlayer.Navigator.ChangeSpeed( 60 );
				Log.Debug( Log.Subsystems.Effects, "Hyper, step 1" );
				if( !bSkipMove && FreeSpacePlayer.Navigator.Mode == Navigators.PlayerFreeSpaceNavigator.Modes.MovingToPoint )
				{
					// set point far away to force navigator speed the ship up to the maximum.
					Log.Debug( Log.Subsystems.Effects, "Hyper, step 2" );
					FreeSpacePlayer.Navigator.TargetPoint = FreeSpacePlayer.Position + FreeSpacePlayer.Course * 10000;
					bWaitMaxSpeed = true;
				}

				new Async().WaitFrames( 1 ).Wait( () => !bWaitMaxSpeed || FreeSpacePlayer.Navigator.IsAtMaxSpeed || bSkipMove ).// waiting speed, because the player still break.
							  Do( () =>
				{
					if( !bSkipMove )
					{
						Log.Debug( Log.Subsystems.Effects, "Hyper, step 3" );
						if( angle > 270 || angle < MIN_ANGLE )
						{
							FreeSpacePlayer.Navigator.TargetCourse = new Vector2( Mathf.Cos( 2f * Mathf.PI - MIN_ANGLE * Mathf.Deg2Rad ), Mathf.Sin( 2f * Mathf.PI - MIN_ANGLE * Mathf.Deg2Rad ) );
						}
						else
						{
							FreeSpacePlayer.Navigator.TargetCourse = new Vector2( Mathf.Cos( Mathf.PI + MIN_ANGLE * Mathf.Deg2Rad ), Mathf.Sin( Mathf.PI + MIN_ANGLE * Mathf.Deg2Rad ) );
						}
					}
				} ).Wait( () => FreeSpacePlayer != null && FreeSpacePlayer.Navigator != null && ( bSkipMove || FreeSpacePlayer.Navigator.Mode == Navigators.PlayerFreeSpaceNavigator.Modes.Drifting ) ).Do( () =>
				{
					Log.Debug( Log.Subsystems.Effects, "Hyper, step 4" );
					// After the turn the navigator is drifting; a far point on the new course
					// makes the ship accelerate again, and the next wait lasts until it reaches
					// full speed.
					FreeSpacePlayer.Navigator.TargetPoint = FreeSpacePlayer.Position + FreeSpacePlayer.Course * 10000;
				} )
					.Wait( () => FreeSpacePlayer.Navigator.IsAtMaxSpeed )
					.Do( () =>
					{
						Log.Debug( Log.Subsystems.Effects, "Hyper, step 5" );

						// we shouldn't be able to interact with the player ship and with galaxy
						CurrentScreen = GameScreen.Transition;


						// Start the effect
						hyperEffect = FreeSpacePlayer.gameObject.AddComponent<HyperSpaceEffect>();
						hyperEffect.StartEffectToHyper( true );
						FreeSpacePlayer.disableShipPoint( false );
						VisualShip.HyperInSound();
					} )
					.Wait( () => hyperEffect == null && !WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress ).
					Do( () =>
					{
						// Reached once the effect component is gone and no windows or transitions
						// remain; Unity's == null also holds for a destroyed component, which the
						// wait relies on.
						Log.Debug( Log.Subsystems.Effects, "Hyper, step 6" );

						// deactivate cinemactics if it's currently active
						if( CinematicsController.Instance )
						{
							isCinematicMode = true;
							CinematicsController.Deactivate( true );
						}
					} )
					.Wait( () => !CinematicsController.Instance )
					.Do( () =>
					{
						Log.Debug( Log.Subsystems.Effects, "Hyper, step 7" );
						fly( freeSpaceID, spawn, fuelCost, false );
					} )
					.Run();
			}
			else
			{
				// Without a free space player there is no ship to animate: the screen switches to
				// Transition and fly runs at once with onGameLoad true, which skips its save.
				CurrentScreen = GameScreen.Transition;
				fly( freeSpaceID, spawn, fuelCost, true );
			}
		} ).Run();
	}

	/// <summary>
	/// Tears down the current area and starts loading the target. The save comes before CantSaveNow
	/// is set, because a non-forced SaveToDisk returns early while that flag is on, and before
	/// CurrentFreeSpaceID changes, so it records the area being left. CantSaveNow stays on until
	/// StopLoading.
	/// </summary>
	private void fly( int freeSpaceID, bool spawn, float fuelCost, bool onGameLoad )
	{
		if( SoundManager.instance != null )
			SoundManager.instance.stopMusic( );
		bSpawn = spawn;

		if( FreeSpaceLevel.S != null )
			FreeSpaceLevel.S.SaveFlyingOutState();

		if( FreeSpaceModeController.Instance != null )
		{
			FreeSpaceModeController.Instance.DockingButton.NewNotifications = false;
			FreeSpaceModeController.Instance.MiniMapButton.NewNotifications = false;
		}

		if( !onGameLoad )
			S.SaveToDisk();

		S.CantSaveNow = true;
		if( spawn )
		{
			// A spawn deletes the saved "freespaceplayer" entry; a non-spawn jump keeps it.
			SaveManager.S.Delete( "freespaceplayer" );
		}
		S.IsLoading = true;
		S.IsPaused = true;
		IsPrepareHyper = false;
		IsPerformingHyperSteps = false;

		if( FreeSpacePlayer != null )
			FreeSpacePlayer.ClearTarget();

		AreaStaticInfo fsInfo = Data.EditorParsedData.S.Areas[ freeSpaceID ];
		StarInfo starInfo = fsInfo.Star;
		CurrentFreeSpaceID = freeSpaceID;

		// The fuel cost is truncated, so 2.7 spends 2.
		SpendFuel( (int)fuelCost );
		StarSystemTitle = starInfo != null ? starInfo.Name : string.Empty;
		FreeSpaceTitle = fsInfo.Name;
		NextSceneName = fsInfo.Code;
		NextSceneTitle = fsInfo.Name;
		NextSceneDescription = fsInfo.Description;
		// Splash image path: the quality folder plus the area's FacebookIcon name.
		NextSceneImagePath = "Textures/" + UIQuality.GetPath( true ) + "/Splash/";
		NextSceneImagePath += fsInfo.FacebookIcon;


		if( FreeSpaceLevel.S != null )
		{
			foreach( NewFreeSpaceFleet fleet in FreeSpaceLevel.S.Fleets )
			{
				fleet.Dispose();
			}
			foreach( FreeSpaceAsteroid asteroid in FreeSpaceLevel.S.Asteroids )
			{
				asteroid.Dispose();
			}
			foreach( FreeSpaceStaticObject staticObject in FreeSpaceLevel.S.SpaceObjects )
			{
				staticObject.Dispose();
			}

			foreach (FreeSpaceContainer container in FreeSpaceLevel.S.Containers)
			{
				container.Dispose();
			}
		}



		// Only an existing level brings up the transition progress bar, restarting it at 0 with
		// the usual step.
		if( FreeSpaceLevel.S != null && FreeSpaceLevel.S.gameObject != null )
		{
            deltaLoadProgress = 9.090909f;
			curLoadProgress = 0;
			TransitionProgressController.AddToScene();
			UnityEngine.Object.DestroyImmediate( FreeSpaceLevel.S.gameObject );
		}

		Resources.UnloadUnusedAssets();
		GC.Collect();
		new Async().Wait( 1 ).Do( delegate
		{
			Application.LoadLevel( "loading" );

		} ).Run();
	}

	/// <summary>
	/// Level is the number of table entries at or below experience, which relies on the table being
	/// ascending. With [0, 100, 300, 600] and experience 150, BinarySearch returns the complement
	/// of 2, giving Level 2, a band of 300 - 100 = 200 and 50 earned in it; experience 300 is found
	/// at index 2 and gives Level 3. A lower result sets Level with no rewards, and a higher one
	/// runs LevelUp once per level gained.
	/// </summary>
	private void CheckExpAndLevel()
	{
		var l = expForLevel.BinarySearch( experience );
		if( l < 0 )
			l = ~l;
		else
			++l;

		if( l < Level )
			Level = l;
		else
		{
			for( int i = Level; i < l; ++i )
				LevelUp( i + 1 );
		}

		if( Level == expForLevel.Count )
		{
			ExperienceToNextLevel = int.MaxValue;
			ExperienceOnLevel = 0;
		}
		else
		{
			ExperienceToNextLevel = expForLevel[ Level ] - expForLevel[ Level - 1 ];
			ExperienceOnLevel = experience - expForLevel[ Level - 1 ];
		}

		if( UIStatusBar.Instance != null )
			UIStatusBar.Instance.RefreshExperience();
	}

	/// <summary>
	/// Makes the local PvP reputation match the server record: local 120 against server 150 gains
	/// 30, and against server 100 resets to 100. Without a PvP manager or record, the points are
	/// left alone and only the honor display refreshes; without a local PvP reputation, nothing
	/// runs.
	/// </summary>
	public void CheckAndSyncHonor( )
	{
		if( Reputation == null || Reputation.Reputations == null || Reputation.Reputations[ Races.pvp ] == null )
		{
			return;
		}

		// Take info from server
		bool isRealOpen = true;
		if( Pvp == null || Pvp.Record == null )
		{
			isRealOpen = false;
		}

		var info = Reputation.Reputations[ Races.pvp ];


		if( isRealOpen )
		{
			int current = info.ReputationPoints;
			int serverPoints = Pvp.Record.Points;

			if( serverPoints > current)
			{
				Reputation.GainReputation( Races.pvp, serverPoints - current ); // add
			}
			else if( serverPoints < current)
			{
				Reputation.ResetReputation( Races.pvp, serverPoints );          // subtract (this automatically level-downs)
			}

            CachedPvpRating = Pvp.Record.Rating;
        }
        if (UIStatusBar.Instance != null)
			UIStatusBar.Instance.RefreshHonor();
	}

	/// <summary>
	/// extend expirience threshold
	/// </summary>
	/// <param name="level"></param>
	private void LevelUp( int level )
	{
		// level is the level being reached, used to read its table entry and tag the reward claim,
		// while Level itself goes up by one. CheckExpAndLevel calls this once per level in
		// ascending order, so the two stay equal.
		Log.Info( Log.Subsystems.Interface, "PlayerContext.LevelUp" );
		Level++;

		JObject data = (JObject)Data.EditorParsedData.S.Levels[ level.ToString() ];

		var openItemsRewards = new Rewards.MultipleRewards( (JArray)data[ "openItems" ] );
		List<Rewards.Reward> openItems = openItemsRewards.Rewards;
		var newAvailableItems = openItems.Select(a => ItemUtility.ExtractItemTemplateId(a)).ToList();

		var rewards = new Rewards.MultipleRewards();
		if( data[ "rewards" ] != null )
		{
			rewards = new Rewards.MultipleRewards( (JArray)data[ "rewards" ] );
		}
		// The reward claim is launched now through SavedAsyncOpsManager; the window shown later
		// only carries the op.
		var rasyncOp = new SavedAsyncOps.ClaimObjectReward( global::SavedAsyncOps.ClaimObjectReward.Type.Level, level );
		SavedAsyncOpsManager.S.LaunchOp( rasyncOp );

		// After the "delayNewLevel" delay and the events' windows lock, the level-up window opens,
		// first removing a trading window or station fitting screen that is on top.
		new Async().Wait( ( (JValue)Data.EditorParsedData.S.Settings[ "delayNewLevel" ] ).Value<float>() ).
			WaitOne( EventsManager.S.WindowsLock, EventsManager.S.CanAwardsWindowBeShown ).Do( delegate
			{
				Log.Info( Log.Subsystems.Interface, "PlayerContext.LevelUp.Async" );

				LevelUpWindow.Level = level;
				LevelUpWindow.LevelUpUnlockedItems = newAvailableItems;

				BaseEventWindow.Rewards = rewards;
		BaseEventWindow.Rewards.Source = "level";
				BaseEventWindow.ClaimRewardAsyncOp = rasyncOp;

				if( WindowManager.IsOnTop<TradingWindow>() )
				{
					TradingWindow.RemoveFromScene();
					openLevelUpWindow( );
				}
				else if( WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.Station != null ) // visit station
				{
					FittingModeControler.RemoveFromScene();
					openLevelUpWindow( );
				}
				else
				{
					openLevelUpWindow( );
				}
			} ).Run();

		// Refill fuel
		if( FuelLevel < Ship.FuelCapacity && !FuelRegenDisabled )
			FuelLevel = Ship.FuelCapacity;

		// The fuel refill (skipped when regeneration is disabled) and this save happen
		// immediately, before the delayed window appears.
		SaveToDisk();
	}

	/// <summary>
	/// Releases the windows lock when the opening animation ends; the reputation windows release it
	/// on close instead.
	/// </summary>
	private void openLevelUpWindow()
	{
		UITransitionManager.Instance.AnimationEndAction = () =>
		{
			EventsManager.S.WindowsLock.Release();
		};
		UITransitionManager.Instance.StartTransition<LevelUpWindow>( true, null, null );
	}

	/// <summary>
	/// Same delay and lock as LevelUp plus one extra frame. Rewards and unlocked items come from
	/// the reputation level, and the lock is released when ReputationLevelWindow closes.
	/// </summary>
	public void ReputationLevelUp( ReputationInfo rep )
	{
		var rasyncOp = new SavedAsyncOps.ClaimObjectReward( global::SavedAsyncOps.ClaimObjectReward.Type.ReputationLevel, rep.ID );
		SavedAsyncOpsManager.S.LaunchOp( rasyncOp );

		new Async().Wait( ( (JValue)Data.EditorParsedData.S.Settings[ "delayNewLevel" ] ).Value<float>() ).
			WaitOne( EventsManager.S.WindowsLock, EventsManager.S.CanAwardsWindowBeShown ).WaitFrames( 1 ).Do( delegate
			{
				ReputationLevelWindow.ReputationInfo = rep;
				BaseEventWindow.Rewards = rep.Rewards;

				// Unlocked items
				List<Rewards.Reward> openItems = rep.OpenedItems.Rewards;
				var newAvailableItems = openItems.Select(a => ItemUtility.ExtractItemTemplateId(a)).ToList();
				BaseEventWindow.LevelUpUnlockedItems = newAvailableItems;
				BaseEventWindow.ClaimRewardAsyncOp = rasyncOp;

				if( WindowManager.IsOnTop<TradingWindow>() )
				{
					TradingWindow.RemoveFromScene();
					openReputationLevelUpWindow();
				}
				else if( WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.Station != null ) // visit station
				{
					FittingModeControler.RemoveFromScene();
					openReputationLevelUpWindow();
				}
				else
				{
					openReputationLevelUpWindow();
				}
			} ).Run();
	}

	/// <summary>
	/// Only a recognized prize code whose prize has a PvP rank shows a window. Its rewards are the
	/// prize's item rewards plus its ship reward, and no reward claim is attached.
	/// </summary>
	public void ReputationSpecialPrize(string code)
	{
        if (! PrizeInfo.IsPrizeRecognized(code))
            return;

		var prizeInfo = Data.EditorParsedData.S.Prizes[code];

		if( prizeInfo.PvpRank == null )
		{
			return;
		}

		var rep = prizeInfo.PvpRank;
		var rew = new Rewards.MultipleRewards();
		rew.Rewards.AddRange( prizeInfo.ItemRewards.Rewards );
		rew.Rewards.Add( prizeInfo.ShipReward as Rewards.ShipReward );

        // The Closed handler removes itself on the first close, so each window releases the lock
        // once.
        Action openActual = () =>
        {
            UITransitionManager.Instance.StartTransition<ReputationSpecialWindow>(true, null, null);
            Action closed = null;
            closed = delegate
            {
                EventsManager.S.WindowsLock.Release();
                ReputationSpecialWindow.Closed -= closed;
            };

            ReputationSpecialWindow.Closed += closed;
        };

        new Async().Wait( ( (JValue)Data.EditorParsedData.S.Settings[ "delayNewLevel" ] ).Value<float>() ).
			WaitOne( EventsManager.S.WindowsLock, EventsManager.S.CanAwardsWindowBeShown ).WaitFrames( 1 ).Do( delegate
			{
				ReputationSpecialWindow.ReputationInfo = rep;
				ReputationSpecialWindow.SpecialRewards = rew;
				BaseEventWindow.ClaimRewardAsyncOp = null;

				if( WindowManager.IsOnTop<TradingWindow>() )
				{
					TradingWindow.RemoveFromScene();
					openActual();
				}
				else if( WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.Station != null ) // visit station
				{
					FittingModeControler.RemoveFromScene();
					openActual();
				}
				else
				{
					openActual();
				}
			} ).Run();
	}



	/// <summary>
	/// Subscribes a self-removing Closed handler, so the windows lock is released once, when the
	/// window closes.
	/// </summary>
	private void openReputationLevelUpWindow()
	{
		UITransitionManager.Instance.StartTransition<ReputationLevelWindow>( true, null, null );
        Action closed = null;
        closed = delegate
        {
            EventsManager.S.WindowsLock.Release();

            ReputationLevelWindow.Closed -= closed;
        };

        ReputationLevelWindow.Closed += closed;
    }

	/// <summary>
	/// Swaps the active ship while keeping equipment. Each installed item is unequipped into the
	/// inventory, the new ship is loaded, and items go back into slot indices the new ship offers;
	/// the rest stay in the inventory. The attack belt config is saved before and reloaded after,
	/// and the defence belt is capped to the new capacity.
	/// </summary>
	public void LoadShip( int id, bool isFromHangar )
	{
		AttackBelt.SaveConfig();

		Dictionary<int, IItemStack> moveList = new Dictionary<int, IItemStack>();

		if( Ship != null )
		{
			foreach( int i in ShipSlots.InstalledItemIndices )
			{
				moveList.Add( i, RemoveItemFromShip( i ) );
			}

			HangarShip hs = HangarShips.Single( a => a.ShipTemplateID == Ship.TemplateID );
		}

		try
		{
			Ship = Data.EditorParsedData.S.LoadEntry<Ship>( Data.EditorParsedData.S.Ships, id.ToString(), new Ship( this ) );
            HangarShip hs = HangarShips.Single(a => a.ShipTemplateID == id);
        }
        catch( KeyNotFoundException )
		{
			Log.Print( "No such Player Ship ID" );
		}
		Ship.ResetPools();

		foreach( KeyValuePair<int, IItemStack> i in moveList )
		{
			if( ShipSlots.IsSlotAvailable[ i.Key ] )
			{
				InstallItemToShip( i.Key, i.Value );
			}
		}

		AttackBelt.LoadConfig();
		DefenceBelt.CapToCapacity();

		if( CurrentScreen == GameScreen.FreeSpace )
		{
			RecreateVisualShip( S.FreeSpacePlayer );
			S.FreeSpacePlayer.ShipParametersChanged();
		}

		if( isFromHangar )
			Ship.ResetLastUpdated();
	}

	/// <summary>
	/// Replaces the ship and inventory with the ship's default loadout. The ship joins the hangar
	/// without metrics, the inventory is cleared, non-equipment is added to the inventory, and each
	/// equipment item goes into the first allowed slot that is available and empty. Belts are then
	/// auto-set once per distinct template left in the inventory.
	/// </summary>
	public void TutorialChangeShipTo( int id )
	{
		AddShipToHangar( id, false, false );

		Inventory.ClearItems();
		FixInventoryBagsAndReferences();

		Ship = Data.EditorParsedData.S.LoadEntry<Ship>( Data.EditorParsedData.S.Ships, id.ToString(), new Ship( this ) );

		var list = global::Ship.GetEquipFromShip( Data.EditorParsedData.S.Ships[ id.ToString() ] );

		foreach( var itemIdAndAmount in list )
		{
			var item = ItemUtility.ItemReferences[ itemIdAndAmount.ID ];
			if( !item.IsEquipment )
			{
				Inventory.AddItem( ItemUtility.CreateItemsForPlayer( itemIdAndAmount.ID, itemIdAndAmount.Amount ), true);
			}
			else
			{
				var itemInBag = ItemUtility.CreateItemsForPlayer( itemIdAndAmount.ID );
				int[] indices = ItemUtility.GetEquipmentInvIds( itemInBag.BaseItem );
				foreach( int index in indices )
				{
					if( ShipSlots.IsSlotAvailable[ index ] && ShipSlots[ index ] == null )
					{
						InstallItemToShip( index, itemInBag );
						break;
					}
				}
			}
		}

		foreach( var itemId in Inventory.Bags.Select(a => a.BaseItem.TemplateID).Distinct() )
		{
			AutoSetToBelt( itemId );
		}

		Ship.ResetPools();
		if( CurrentScreen == GameScreen.FreeSpace )
		{
			RecreateVisualShip( S.FreeSpacePlayer );
			S.FreeSpacePlayer.ShipParametersChanged();
		}

		Ship.ResetLastUpdated();
	}

	/// <summary>
	/// Returns null and changes nothing when the item refuses OnPreUnequip; otherwise the removed
	/// stack goes to the inventory through AddUniqueItem.
	/// </summary>
	public IItemStack RemoveItemFromShip( int invid )
	{
		if( !ShipSlots[ invid ].OnPreUnequip() )
		{
			Log.Print( "Cant unequip item" );
			return null;
		}

		var ret = ShipSlots.RemoveItem( invid );
		Inventory.AddUniqueItem( ret );

		Log.Info( Log.Subsystems.Items, "Item unequipped: " + ret.BaseItem );

		return ret;
	}

	/// <summary>
	/// Equips only when OnPreEquip accepts the slot. After the item is set, CleanEmptyBags drops
	/// empty inventory bags, and then OnPostEquip runs on the installed item.
	/// </summary>
	public bool InstallItemToShip( int invid, IItemBag bag )
	{
		if( !bag.BaseItem.OnPreEquip( invid ) )
		{
			Log.Print( "Cant equip item" );
			return false;
		}

		ShipSlots.SetItem( invid, bag );
		Inventory.CleanEmptyBags();
		ShipSlots[ invid ].OnPostEquip( invid );

		S.Events.CheckInstallItemsTasks();

		Log.Info( Log.Subsystems.Items, "Item equipped: " + ShipSlots[ invid ].ToString() );

		return true;
	}

	public void InstallItemToShipWithReport( int invid, IItemBag bag )
	{
		if( !InstallItemToShip( invid, bag ) )
			return;

		S.Events.CheckInstallItemsTasks();
	}

	public void FixInventoryBagsAndReferences()
	{
		S.AttackBelt.FixReferences();
		S.DefenceBelt.FixReferences();
		S.Inventory.CleanEmptyBags();
	}

    /// <summary>
    /// The Async queue advances every frame, even while loading. Ship, input, gifts, afterburner,
    /// arrows, PvP and the base update wait until loading ends.
    /// </summary>
    protected override void Update()
	{
		FrameNumber++;
        // Publishes realtime for other threads under a lock on the instance.
        lock (S)
        {
            Useful.ThreadSafeRealtimeSinceStartup = SpaceTime.realtimeSinceStartup;
        }

		Asyncs.Filter( asyncUpdateFunc );
		Log.LogThrottled( "async count", Log.LogLevel.Info, Log.Subsystems.General, 5f, "Active asyncs: " + Asyncs.Items.size );

		if( IsLoading )
			return;

		Ship.Update();

		// Debug keys: backquote toggles the console, S forces a save past the usual gates, and H
		// logs heap sizes.
		if( CustomInput.GetKeyDown( KeyCode.BackQuote ) )
			DebugConsole.IsOpen = !DebugConsole.IsOpen;
		if( Input.GetKeyDown( KeyCode.S ) )
			S.SaveToDisk( isForced: true );
		if( Input.GetKeyDown( KeyCode.H ) )
			LogHeapSizes( "H" );

		SocialStats.S.CheckGifts();

		UpdateAfterburnerState();

		ArrowGuide.Update();

        Pvp.Update();

        base.Update();

		// Unloading is skipped in battle and mining and during UI or battle animations; when it
		// runs, the next unload is scheduled 600 seconds later.
		if (this.CurrentScreen != GameScreen.Battle && this.CurrentScreen != GameScreen.Mining &&
			NextResourcesUnloadTime > 0 && SpaceTime.time >= NextResourcesUnloadTime && !UITransitionManager.IsAnimationInProgress)
		{
			if(BattleModeController.Instance == null || !BattleModeController.Instance.IsAnimationInProgress)
			{
				Resources.UnloadUnusedAssets();
				OnResourcesUnload();
			}
		}

		// Play time grows by the realtime elapsed since the previous frame, but only while the
		// last interface click is under 60 seconds old.
		if (SpaceTime.realtimeSinceStartup - LastTimeInterfaceClicked < 60f)
		{
			ActivePlayTime += SpaceTime.realtimeSinceStartup - lastTimeSinceStartup;
		}

		lastTimeSinceStartup = SpaceTime.realtimeSinceStartup;

        CheckCanSpamOffers();
    }

	private void OnApplicationQuit()
	{
		if (Pvp != null )
		{
			Pvp.StopClient();
		}
		if (!DontSaveOnExit)
			SaveToDisk();
	}

	/// <summary>
	/// On resume, the stats-connection and time flags are cleared until OnReconnectToStatServer
	/// sets them again, a PvP battle is unpaused, and Tapjoy gifts are fetched when enabled. On
	/// pause the game saves unless DontSaveOnExit is set. PvP is told in both cases, and a resume
	/// records today's UTC date.
	/// </summary>
	public void OnApplicationPause( bool isPaused )
	{
        if (isPaused == false)
        {
            IsConnectedToStatsServer = false;
            IsWrongTimeOnDevice = false;
            WasMinimapLegendOpen = false;
            if (BattleInstance.S != null && this.IsPvpCondition)
            {
                this.IsPaused = false;
            }

            if (SocialStats.S.UseTapjoy)
            {
                TapjoyImplPlugin.Instance.FetchGifts();
            }
        }

        if(Pvp != null)
        {
            Pvp.OnApplicationPause(isPaused);
        }

		if( isPaused )
		{
			if (!DontSaveOnExit)
				SaveToDisk();
		}
		else
		{
			LastAltTabIntoGameDate = DateTime.UtcNow.Date;
		}
	}

	/// <summary>
	/// Writes a timestamped copy under AutoSaves, named YYYY-MM-DD_hh-mm-ss_name.txt in local time.
	/// PlayerContext goes through reflection Save rather than FastSave here, so only [JsonProperty]
	/// members are written.
	/// </summary>
	public void AutoSaveToDisk( string name )
	{
		if( !AutoSave )
			return;

		string time = DateTime.Now.Year + "-" + DateTime.Now.Month.ToString( "00" ) + "-" + DateTime.Now.Day.ToString( "00" ) + "_" + DateTime.Now.Hour.ToString( "00" ) + "-" + DateTime.Now.Minute.ToString( "00" ) + "-" + DateTime.Now.Second.ToString( "00" ) + "_" + name;
		string path = Useful.GetSavePath() + "AutoSaves/";

		SaveManager.S.initDir( path );

		if( FreeSpaceLevel.S != null )
			FreeSpaceLevel.S.SaveState();

		LastSaveTime = DateTime.UtcNow;
		SaveManager.S.Save( "playercontext", this, new ItemBagJsonConverter() );
		SaveManager.S.Save( "socialstats", SocialStats.S );

		SaveManager.S.SaveToDisk( path + time + ".txt" );
	}

	/// <summary>
	/// A non-forced save is skipped in any of these cases: the tutorial locks the interface,
	/// autosave is off, CantSaveNow is set, no player is chosen, a dialog contract is active, or a
	/// first-visit location tutorial runs. A save stores the free space level state and fills
	/// SavedUserID when empty (always for testers) and DeviceCID when empty. It then writes
	/// playercontext through FastSave, followed by the social stats.
	/// </summary>
	public void SaveToDisk( bool isForced = false )
	{
		if( EventsManager.S == null )
			return;
		if( !isForced )
		{
			if( ( S.TutorialInterfaceState != null && S.TutorialInterfaceState.IsInterfaceLocked ) || //tutorial
				IsAutoSaveDisabled || CantSaveNow || !S.IsPlayerChosen || // PlayerSelectionWindow
				// contract
				EventsManager.S.ActiveEvents.Any( a => a.I.Type == GameEventType.DialogContract ) ||
				EventsManager.S.ActiveEvents.OfType<TutorialGameEvent>().Any( a => a.IsLocationFirstVisitEvent))   // GOTO LOCATION
				return;
		}

		if( SaveManager.S == null )
			return;

		if( FreeSpaceLevel.S != null )
			FreeSpaceLevel.S.SaveState();

		LastSaveTime = DateTime.UtcNow;
        if (String.IsNullOrEmpty(SavedUserID) || WServerThread.IsTesterAccount == "1")
		    SavedUserID = WServerThread.GetUserID();

        if (String.IsNullOrEmpty(DeviceCID))
            DeviceCID = WServerThread.GetCID();

        // A save made in the PvP area records the area visited before PvP, so Start does not fly
        // back into PvP; the live ID is switched back right after writing.
        var isPvp = this.IsPvpLocation;
        if (isPvp && S.Pvp.BeforePvpFreeSpaceID != 0)
        {
            S.CurrentFreeSpaceID = S.Pvp.BeforePvpFreeSpaceID;
        }
		SaveManager.S.ExperimentalSave("playercontext", FastSave, new ItemBagJsonConverter());
        if (isPvp && S.Pvp.BeforePvpFreeSpaceID != 0)
        {
            S.CurrentFreeSpaceID = PvpManager.PvpAreaID;
        }
		SaveManager.S.Save( "socialstats", SocialStats.S );

		SaveManager.S.SaveToDisk();

		// When the social stats ask for it, the level, the area name and the active main chronicle
		// event (or "null") are sent with the save.
		if( SocialStats.S.IsNeedSendSave() )
		{
			var activeMainEvent = EventsManager.S.ActiveEvents.FirstOrDefault( a => a.I.ChronicleID.HasValue && Data.EditorParsedData.S.Chronicles[ a.I.ChronicleID.Value ].IsMain );

			SocialStats.S.SendSaveGame( S.Level, Data.EditorParsedData.S.Areas[ S.CurrentFreeSpaceID ].Name, activeMainEvent == null ? "null" : activeMainEvent.ToString() );
		}
	}

	/// <summary>
	/// Ignores a ship already in the hangar. A nonzero "lifeTime" in the ship stats gives a limited
	/// ship expiring that many minutes from now, so 30 means now plus 30 minutes. Reports use the
	/// first price: a Reals price reports as "ship_real", any other as "ship", with a "pvp_" prefix
	/// in PvP mode.
	/// </summary>
	public void AddShipToHangar( int id, bool report = true, bool isPvPMode = false )
	{
		if( HangarShips.Any( a => a.ShipTemplateID == id ) )
		{
			return;
		}
		int availTime = Data.EditorParsedData.S.Ships[ id.ToString() ][ "stats" ][ "lifeTime" ].ValueDefaultIfNull<int>(0);
		HangarShip hs;
		if (availTime != 0)
		{
			// Limited availability ship
			hs = new HangarShip(id, DateTime.UtcNow.AddMinutes(availTime));
		}
		else 
		{
			hs = new HangarShip(id);
		}
		HangarShips.Add( hs );

		if( report )
		{
			var ship = ItemUtility.PackagedShipReferences[ id ];
			int priceCount = ship.Price[ 0 ].Value;
			bool isCommerce = ship.Price[ 0 ].Currency == Currency.Reals;
			string mode = isPvPMode ? "pvp_" : string.Empty;
			SocialStats.S.ReportDataGeneralMetric(mode + ( isCommerce ? "ship_real" : "ship" ), id, 1, S.Level, priceCount, string.Empty, string.Empty );
			SocialStats.S.ReportBuyShip(id, Data.EditorParsedData.S.Ships[id.ToString()]["shortname"].Value<string>());
		}
	}

	public void RemoveShipFromHangar( int id )
	{
		HangarShip hs = HangarShips.FirstOrDefault( a => a.ShipTemplateID == id );
		if( hs != null )
			HangarShips.Remove( hs );
	}

	/// <summary>
	/// Destroys the old model and component, then adds a new VisualShip to S.FreeSpacePlayer's game
	/// object whatever navBase is; navBase only goes to Init.
	/// </summary>
	public void RecreateVisualShip( NavigationBase navBase, bool isMining = false )
	{
		if( VisualShip != null )
		{
			DestroyImmediate( VisualShip.Model );
			DestroyImmediate( VisualShip );
		}

		VisualShip = S.FreeSpacePlayer.gameObject.AddComponent<VisualShip>();
		VisualShip.Init( S, navBase, isMining );
	}

	/// <summary>
	/// Picks the usable battle orb stack with the highest Awesomeness, and only when no orb is
	/// chosen yet.
	/// </summary>
	public void AutoSetBattleOrb()
	{
		if (!ChosenBattleOrbID.HasValue)
		{
			var bestOrb = Useful.MaxBy(Inventory.GetStacksOfType<Items.BattleOrb>().Where(a => ItemUtility.CanUseItemStatus(a.BaseItem)), a => a.BaseItem.Awesomeness);

			if (bestOrb != null)
				S.ChosenBattleOrbID = bestOrb.Item.TemplateID;
		}
	}

	/// <summary>
	/// Only a belt whose references are all empty is filled: accepted inventory items go in by
	/// descending Awesomeness until the used volume reaches capacity.
	/// </summary>
	public void CheckAutoFillEmptyBelt(BeltInventory belt)
	{
		if (belt.References.All(a => a == null))
		{
			foreach (var item in S.Inventory.Items.Where(a => belt.IsAcceptedItem(a)).OrderByDescending(a => a.Awesomeness))
			{
				belt.TryAutoSet(item.TemplateID);
				if (belt.VolumeUsed == belt.Capacity)
					break;
			}
		}
	}

	/// <summary>
	/// Autoset to belt
	/// </summary>
	/// <param name="itemId"></param>
	public void AutoSetToBelt(int itemId)
	{
		if (S.DefenceBelt != null)
			S.DefenceBelt.TryAutoSet(itemId);

		// The attack belt is used only on ships with a launcher, and a Module item also becomes
		// the chosen battle orb.
		if (S.AttackBelt != null && S.Ship.HasLauncher)
			S.AttackBelt.TryAutoSet(itemId);

		if (ItemUtility.ItemReferences[itemId].Type == ItemType.Module)
			S.ChosenBattleOrbID = itemId;
	}

	/// <summary>
	/// Autoset to belt with a maximum amount
	/// </summary>
	/// <param name="itemId"></param>
	/// <param name="maxAmount"></param>
	public void ForceAutoSetToBelt(int itemId, int maxAmount = int.MaxValue)
	{
		// maxAmount limits what each belt takes; the launcher rule matches AutoSetToBelt, but the
		// battle orb is left alone.
		if (S.DefenceBelt != null)
			S.DefenceBelt.ForceAutoSet(itemId, maxAmount);

		if (S.AttackBelt != null && S.Ship.HasLauncher)
			S.AttackBelt.ForceAutoSet(itemId, maxAmount);
	}

	/// <summary>
	/// Only the first price counts, and an empty list means free in credits.
	/// </summary>
	private CommonPrice GetCommonPrice(List<Price> priceList)
	{
		CommonPrice commonPrice = new CommonPrice();

		if (priceList.Count == 0) // no pricelist means that it's always free
		{
			commonPrice.IsCredits = true;
			commonPrice.Amount = 0;
		}
		else
		{
			Price price = priceList.First();
			commonPrice.IsCredits = price.Currency == Currency.Credits;
			commonPrice.Amount = price.Value;
		}

		return commonPrice;
	}

	/// <summary>
	/// Plays the buy sound and charges without checking funds; the money setters clamp at 0, and
	/// CanPayPrice is the matching check.
	/// </summary>
	public void PayPrice( List<Price> priceList )
	{
		SoundManager.instance.PlayAudioUI( UISoundPreset.S.Buy );

		CommonPrice commonPrice = GetCommonPrice(priceList);

		if (commonPrice.IsCredits)
			S.GameMoney -= commonPrice.Amount;
		else
			S.RealMoney -= commonPrice.Amount;
	}

	public bool CanPayPrice(List<Price> priceList)
	{
		CommonPrice commonPrice = GetCommonPrice(priceList);

		// Credits are checked against GameMoney and every other currency against RealMoney.
		return commonPrice.IsCredits && commonPrice.Amount <= S.GameMoney || !commonPrice.IsCredits && commonPrice.Amount <= S.RealMoney;
	}

	/// <summary>
	/// Grants abilities outside the Attack and Combos groups whose activation condition holds and
	/// whose level requirement is met, skipping ones already owned or already unlocked. Free ones
	/// (PriceCrystalAmount 0) are gained at once; priced ones go only to
	/// ExplicitlyUnlockedAbilities, which keeps them out of later passes.
	/// </summary>
	public void CheckReceiveAbilitiesByCondition()
	{
		var abilitiesByCondition = Data.EditorParsedData.S.Abilities.Values.Where(
			a => a.Group != AbilityGroups.Attack && 
			a.Group != AbilityGroups.Combos && 
			 ! Abilities.Any( b => b.I.Type == a.Type && b.I.SubLevel == a.SubLevel) &&
			 ! ExplicitlyUnlockedAbilities.Contains(new AbilityTypeAndSubLevel(a.Type, a.SubLevel)) &&
			 a.ActivationCondition &&
			 Level >= a.NeededPlayerLevel
		).ToArray();
		foreach (AbilityStaticInfo i in abilitiesByCondition)
		{
			if (i.PriceCrystalAmount == 0)
			{
				GainedAbilities.Add( new AbilityTypeAndSubLevel(i.Type, i.SubLevel) );
				Abilities.Add( Ability.Create( this, i.Type, i.SubLevel ) );
			}
			else
			{
				ExplicitlyUnlockedAbilities.Add(new AbilityTypeAndSubLevel(i.Type, i.SubLevel));
			}
		}
	}

	public void GainAbility( AbilityTypes type, int subLevel )
	{
		var ab = Ability.Create( this, type, subLevel);
		Abilities.Add( ab );
		GainedAbilities.Add( new AbilityTypeAndSubLevel(type, subLevel) ); // Only for server

		SocialStats.S.ReportLearnAbility( ab.I.ID, ab.I.Name );
		SocialStats.S.ReportDataGeneralMetric( "ability", ab.I.ID, 1, S.Level, 0, string.Empty, string.Empty );
	}

	/// <summary>
	/// Adds without capping at the ship's fuel capacity.
	/// </summary>
	public void RestoreFuel( int restoreAmount )
	{
		FuelLevel = FuelLevel + restoreAmount;
	}

	/// <summary>
	/// Floors at 0, so spending 5 with 3 left leaves 0.
	/// </summary>
	public void SpendFuel( int amount )
	{
		FuelLevel = Math.Max(FuelLevel - amount, 0);
	}

	/// <summary>
	/// Disables the warehouse tab of whichever station window is on top while the storage condition
	/// fails. The click handler naming the blocking condition is set only when the state flips to
	/// disabled.
	/// </summary>
	private void CheckStationStorageTabLock( )
	{
		UICheckedImageButton tradingWindowTab = null;
		if( WindowManager.IsOnTop<TradingWindow>() )
		{
			tradingWindowTab = TradingWindow.Instance.WarehouseCategoryButton;
		}
		else if( WindowManager.IsOnTop<FittingModeControler>() )
		{
			tradingWindowTab = FittingModeControler.Instance.SpaceStationWarehouseCategoryButton;
		}
		if( tradingWindowTab == null )
		{
			return;
		}

		bool disabled = !(bool)AllowAccessToStorageCondition;

		if( tradingWindowTab.Disabled != disabled )
		{
			tradingWindowTab.Disabled = disabled;
			if( tradingWindowTab.Disabled )
			{
				tradingWindowTab.onDisabledClick = ( b ) =>
				{
					UIGlobal.ShowUnavailableYetWindowMessageBox( AllowAccessToStorageCondition );
				};
			}
		}
	}

	/// <summary>
	/// Same pattern for the hangar tab, skipping an invisible tab and using DenyHangarCondition to
	/// name the block.
	/// </summary>
	private void CheckStationHangarTabLock()
	{
		UICheckedImageButton tradingWindowTab = null;
		if( WindowManager.IsOnTop<TradingWindow>() )
		{
			tradingWindowTab = TradingWindow.Instance.HangarCategoryButton;
		}
		else if( WindowManager.IsOnTop<FittingModeControler>() )
		{
			tradingWindowTab = FittingModeControler.Instance.SpaceStationHangarCategoryButton;
		}
		if( tradingWindowTab == null || !tradingWindowTab.Visible)
		{
			return;
		}

		bool disabled = !IsAllowedToAccessHangar;

		if( tradingWindowTab.Disabled != disabled )
		{
			tradingWindowTab.Disabled = disabled;
			if( tradingWindowTab.Disabled )
			{
				tradingWindowTab.onDisabledClick = (b) =>
				{
					UIGlobal.ShowUnavailableYetWindowMessageBox( DenyHangarCondition);
				};
			}
		}
	}

	/// <summary>
	/// Shows an overload warning whose action depends on three cases: no slot for a capacity
	/// subsystem, no cargo extender in the inventory (offered for purchase), or an extender in the
	/// inventory waiting to be installed.
	/// </summary>
	public void WarnCargoOverload()
	{
		var buyOptSubsystem = Inventory.Items.FirstOrDefault( a => a.Type == ItemType.CargoExtender );
		int? subsystemSlotId = FittingModeControler.SelectInvIdForAddCapacitySubsystemToInstall();

		WarningMessageBox.IconType = WarningMessageBox.IconTypes.NO_CARGO;
		WarningMessageBox.TitleText = Localization.Instance.Get( "Global.Warning" );
		WarningMessageBox.OkButtonText = Localization.Instance.Get( "Global.OK" );
		WarningMessageBox.CancelButtonText = Localization.Instance.Get( "Global.No" );
		WarningMessageBox.AllowCancelButton = true;
		WarningMessageBox.AllowActionButton = true;

		if (subsystemSlotId == null)
		{
			// All available slots occupied    
			
			// no capacity subsystems
			WarningMessageBox.DescriptionText = Localization.Instance.Get( "Global.CargoOverloadedUsePhoenixWarehouse" );

			// isPvp mode - make special button hyperjump
			if (IsPvpLocation)
			{
				WarningMessageBox.ActionButtonText = Localization.Instance.Get( "Global.Hyperjump" );
				WarningMessageBox.ActionButtonPhase = WarningMessageBox.ActionButtonPhases.CENTERED_TEXT;
				WarningMessageBox.ActionButtonClick = () =>
				{
					// The Phoenix station's area is the first free space listing that station.
					int phoenixFSID = Useful.GetFreeSpaceIdsForObject( ObjectTypes.Station, GameConst.PhoenixStationID )[ 0 ];

					UITransitionManager.Instance.AnimationEndAction = () =>
					{
						S.FlyIntoFreeSpace( phoenixFSID, true, 0 );
					};
					if( WindowManager.IsOnTop<FittingModeControler>() )
					{
						UITransitionManager.Instance.StartTransition<FittingModeControler>( false );
					}
					else
					{
						UITransitionManager.Instance.AnimationEndAction = null;
						S.FlyIntoFreeSpace( phoenixFSID, true, 0 );
					}
				};
			}
			else
			{
				WarningMessageBox.ActionButtonText = Localization.Instance.Get( "QuestWindow.ShowQuest" );
				WarningMessageBox.ActionButtonPhase = WarningMessageBox.ActionButtonPhases.CENTERED_TEXT;
				WarningMessageBox.ActionButtonClick = () =>
				{
					int phoenixFSID = Useful.GetFreeSpaceIdsForObject(ObjectTypes.Station, GameConst.PhoenixStationID)[0];

					// On the station screen of the Phoenix area with a fitting screen for no
					// station, fitting closes into the warehouse. A fitting screen or trading
					// window already at the Phoenix station switches to the warehouse. Anywhere
					// else, the player is pointed at the docking button in that area or at the
					// station in the galaxy view.
					if (S.CurrentScreen == GameScreen.Station && S.CurrentFreeSpaceID == phoenixFSID && WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.Station == null)
					{
						UITransitionManager.Instance.AnimationEndAction = () =>
						{
							TradingWindow.Instance.RequestedMode = TradingWindow.StationModes.WAREHOUSE;
							TradingWindow.Instance.SetTrackedTasksListsVisibility(false);
						};
						FittingModeControler.Instance.OpenGalaxyOnClose = false;
						UITransitionManager.Instance.StartTransition<FittingModeControler>(false);
					}
					else if (WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.Station != null && FittingModeControler.Instance.Station.TemplateID == GameConst.PhoenixStationID)
					{
						FittingModeControler.RemoveFromScene();
						TradingWindow.Instance.RequestedMode = TradingWindow.StationModes.WAREHOUSE;
						TradingWindow.Instance.SetTrackedTasksListsVisibility(false);
					}
					else if (WindowManager.IsOnTop<TradingWindow>() && TradingWindow.Instance.Station != null && TradingWindow.Instance.Station.TemplateID == GameConst.PhoenixStationID)
					{
						TradingWindow.Instance.RequestedMode = TradingWindow.StationModes.WAREHOUSE;
						TradingWindow.Instance.SetTrackedTasksListsVisibility(false);
					}
					else
					{
						Action showPhoenixAction = () =>
						{
							if (S.CurrentFreeSpaceID == phoenixFSID)
							{
								ArrowController.ShowArrow(FreeSpaceModeController.Instance.DockingButton.gameObject, TutorialArrowDirections.Top);
								Useful.WaitClickOnButton(null, isClicked =>
								{
									ArrowController.HideArrow();
								});
							}
							else
							{
								GalaxyView.S.RequestedSelection = GalaxyView.S.FindObject(phoenixFSID);
								if (S != null && !WindowManager.IsOnTop<GalaxyWindow>())
									FreeSpaceLevel.S.ExitToGalaxy();

								var phoenix = GalaxyView.S.FindObject(phoenixFSID);
								if (phoenix != null)
									GalaxyView.S.ArrowedObject = phoenix;
							}
						};

						// A fuel window on top is closed first and the rest runs after its
						// transition; a fitting screen on top is closed before that in the same
						// way.
						Action hideFuelWindow = () =>
						{
							if (WindowManager.IsOnTop<FuelWindow>())
							{
								UITransitionManager.Instance.StartTransition<FuelWindow>(false);
								UITransitionManager.Instance.AnimationEndAction = showPhoenixAction;
							}
							else
							{
								showPhoenixAction();
								UITransitionManager.Instance.AnimationEndAction = null;
							}
						};

						if (WindowManager.IsOnTop<FittingModeControler>())
						{
							UITransitionManager.Instance.StartTransition<FittingModeControler>(false);
							UITransitionManager.Instance.AnimationEndAction = hideFuelWindow;
						}
						else
						{
							hideFuelWindow();
						}
					}
				};
			}
		}
		else if( buyOptSubsystem == null )
		{
			// Slots not occupied, no subsystems
			var buyOptItem = TradeManager.S.MainShop.Entries.Keys.Select( a => ItemUtility.ItemReferences[ a ] ).First( a => a.Type == ItemType.CargoExtender && a.Price[ 0 ].Currency == Currency.Reals );
			int price = buyOptItem.Price[ 0 ].Value;

			WarningMessageBox.DescriptionText = Localization.Instance.Get( "Global.CargoOverloadedBuyOptimizer" );
			WarningMessageBox.ActionButtonText = Localization.Instance.Get( "Store.PurchaseButton" );
			WarningMessageBox.ActionButtonPrice = price;
			WarningMessageBox.ActionButtonPhase = WarningMessageBox.ActionButtonPhases.CRYSTALS;

			WarningMessageBox.ActionButtonClick = () =>                                // button clicked
			{
				// With too few Reals the bank opens instead. Otherwise the extender is bought, any
				// item in the chosen slot is unequipped and the new bag installed, and then open
				// station windows refresh their weights and lists.
				if( S.RealMoney < price )
				{
					UIGlobal.ShowGoToBankWindow();
					return;
				}

				S.RealMoney -= price;
				S.Inventory.AddItem( ItemUtility.CreateItemsForPlayer( buyOptItem.TemplateID, 1 ), true );
				if( S.ShipSlots[ subsystemSlotId.Value ] != null )
				{
					S.RemoveItemFromShip( subsystemSlotId.Value );
				}
				S.InstallItemToShipWithReport( subsystemSlotId.Value, S.Inventory.Bags.First( a => a.BaseItem.TemplateID == buyOptItem.TemplateID ) );

				if( WindowManager.IsOnTop<TradingWindow>() && TradingWindow.Instance.RequestedMode == TradingWindow.StationModes.WAREHOUSE )
				{
					TradingWindow.Instance.updateWeights();
					TradingWindow.Instance.updateWarehouseList();
				}
				if( WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.RequestedMode == FittingModeControler.FittingModes.STORE )
				{
					FittingModeControler.Instance.updateWeights();
				}
				if( WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.RequestedMode == FittingModeControler.FittingModes.NONE )
				{
					FittingModeControler.Instance.updateWeights();
					FittingModeControler.Instance.updateCells();
					FittingModeControler.Instance.updateEquipmentList( FittingModeControler.Instance.Filters.SelectedFilterType );
				}
			};
		}
		else
		{
			// buyoptimizer subsystem is present in inventory but not installed            
			WarningMessageBox.DescriptionText = Localization.Instance.Get( "Global.CargoOverloadedInstallOptimizer" );
			WarningMessageBox.ActionButtonText = Localization.Instance.Get( "Fitting.Install" );
			WarningMessageBox.ActionButtonPhase = WarningMessageBox.ActionButtonPhases.CENTERED_TEXT;
			WarningMessageBox.ActionButtonClick = () =>                                // button clicked
			{
				// Frees the chosen slot if occupied, installs the extender's bag from the
				// inventory, and refreshes open windows as in the purchase case.
				if( S.ShipSlots[ subsystemSlotId.Value ] != null )
				{
					S.RemoveItemFromShip( subsystemSlotId.Value );
				}
				S.InstallItemToShipWithReport( subsystemSlotId.Value, buyOptSubsystem.Bag );

				if( WindowManager.IsOnTop<TradingWindow>() && TradingWindow.Instance.RequestedMode == TradingWindow.StationModes.WAREHOUSE )
				{
					TradingWindow.Instance.updateWeights();
					TradingWindow.Instance.updateWarehouseList();
				}
				if( WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.RequestedMode == FittingModeControler.FittingModes.STORE )
				{
					FittingModeControler.Instance.updateWeights();
				}
				if( WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.RequestedMode == FittingModeControler.FittingModes.NONE )
				{
					FittingModeControler.Instance.updateWeights();
					FittingModeControler.Instance.updateCells();
					FittingModeControler.Instance.updateEquipmentList( FittingModeControler.Instance.Filters.SelectedFilterType );
				}
			};
		}

		UITransitionManager.Instance.StartTransition<WarningMessageBox>( true );
	}

	/// <summary>
	/// Mobile only. Pauses the game and blocks input while the popup is open, keeping the prior
	/// pause state for OnDaltariaEvent to restore. The support ID is passed only when the user ID
	/// is neither empty nor "0". On iOS, ClearSomeAtlasTexture runs with true on the listed atlases
	/// and again with false when the popup closes.
	/// </summary>
	public void ShowDaltaria(int page)
	{
		if (NativePlugin.IsIOS() || NativePlugin.IsAndroid())
		{
			S.daltariaSavePauseMode = S.IsPaused;

			S.IsDaltariaActive = true;
			S.IsPaused = true;

			DaltariaPlugin.SetPlayerLevel(Level);

			var muid = WServerThread.GetUserID();
			if (muid != string.Empty && muid != "0")
				DaltariaPlugin.SetSupportID(muid);

			DaltariaPlugin.Show(page);

			TutorialController.TutorialMode = true;
			UIGlobal.BlockInput = true;

			if (NativePlugin.IsIOS())
				UITools.ClearSomeAtlasTexture(atlasesForUnload, true);
		}
	}

	private static string[] atlasesForUnload = new string[] { "FittingAtlas" };

	/// <summary>
	/// Undoes ShowDaltaria on PopupClosed and ignores every other event type.
	/// </summary>
	private void OnDaltariaEvent(DaltariaPlugin.Event ev)
	{
		if (ev.type == DaltariaPlugin.Event.Type.PopupClosed)
		{
			TutorialController.TutorialMode = false;
			UIGlobal.BlockInput = false;

			S.IsDaltariaActive = false;
			S.IsPaused = S.daltariaSavePauseMode;

			if (NativePlugin.IsIOS())
				UITools.ClearSomeAtlasTexture(atlasesForUnload, false);
		}
	}

	/// <summary>
	/// Adds one step, shown on the transition progress for spawn loads and on the loading screen
	/// otherwise; only Start and fly reset curLoadProgress.
	/// </summary>
	public void IncStatusLoad()
	{
		curLoadProgress += deltaLoadProgress;

		if (bSpawn)
		{
			TransitionProgressController.Progress = curLoadProgress;
		}
		else
		{
			LoadingProgressController.Progress = curLoadProgress;
		}
	}

	/// <summary>
	/// Ends an area load. On the first start without spawn, the status bar and menu are hidden; the
	/// screen then becomes FreeSpace. Once the mode controller exists, the game unpauses and
	/// removes the matching progress screen. A spawn load reactivates cinematics that hyper step 6
	/// switched off, and the first plain start opens the player selection window.
	/// </summary>
	public void StopLoading()
	{
		if (!S.bSpawn && isFirstTime)
		{
			UIStatusBar.Instance.Visible = false;
			UIGlobalMenu.Instance.Visible = false;
			UIGlobalMenu.Instance.SkipAnimation();
		}

		IsGameStartFreeSpaceLoaded = true;
		CurrentScreen = GameScreen.FreeSpace;
		// The level is in place: saves are allowed again (fly stops them while the old scene is torn down).
		CantSaveNow = false;

		Log.Info((object)("*** StopLoading: " + Time.realtimeSinceStartup + " ms"), false, false);

		new Async().Wait( () => FreeSpaceModeController.IsInitialized).Do(() =>
		{
			IsPaused = false;

			Log.Info((object)("*** StopLoading.inAsync: " + Time.realtimeSinceStartup + " ms"), false, false);

			if (S.bSpawn)
			{
				TransitionProgressController.RemoveFromScene();

				if (isCinematicMode)
				{
					new Async().Wait( ( ) => !WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress).Do(() =>
					{
						CinematicsController.Activate(true);
					}).Run();
					isCinematicMode = false;
				}
			}
			else
			{
				LoadingProgressController.RemoveFromScene();
				if (isFirstTime)
				{
					UITransitionManager.Instance.StartTransition<PlayerSelectionWindow>(true);
				}
				isFirstTime = false;
			}
		}).Run();
	}

	/// <summary>
	/// Repeats n jumps, alternating between the two listed area IDs; each jump waits for loading to
	/// end plus half a second of game time, and spawns in the target.
	/// </summary>
	public void DebugFlyBetweenSystems( int n )
	{
		int[] ids = { 130, 632 };
		int index = 0;

		new Async().Repeat( () => new Async().Wait( () => !S.IsLoading ).WaitGameTime( .5f ).Do( () => FlyIntoFreeSpace( ids[ index++ % ids.Length ], true, 0 ) ), n ).Run();
	}

	/// <summary>
	/// Runs only while free space is idle on screen. When the afterburner time runs out, it renews
	/// if auto speed-up is on and enough MWD fuel is on board (the drive's FuelConsumption), and
	/// otherwise turns off. The label refreshes at most once per game second as minutes:seconds, so
	/// 95 seconds left shows "01:35"; the Minutes component leaves out whole hours.
	/// </summary>
	private void UpdateAfterburnerState()
	{
		if (!IsLoading && FreeSpaceModeController.IsInitialized && FreeSpaceModeController.Instance != null &&
			CinematicsController.Instance == null && CurrentScreen == GameScreen.FreeSpace && !WindowManager.HasWindows &&
			!UITransitionManager.IsAnimationInProgress)
		{
			if (IsAfterburnerEnabled && DateTime.UtcNow >= AfterburnerEndTime)
			{
				if (GameSettings.S.isAutoSpeedUp)
				{
					int cost = S.Ship.MicroWarpDrive.FuelConsumption;
					if (ItemUtility.CountItems(ItemUtility.MWDFuelID, ItemUtility.CountItemsLocation.AllOnBoard) < cost)
					{
						IsAfterburnerEnabled = false;
						FreeSpaceModeController.Instance.SpeedUpButton.Checked = false;
					}
					else
					{
						ItemUtility.RemoveItems(ItemUtility.MWDFuelID, cost);
						S.AfterburnerEndTime = DateTime.UtcNow + TimeSpan.FromSeconds(S.Ship.MicroWarpDrive.Duration);
						FreeSpaceModeController.Instance.UpdateSpeedupButton();
					}
				}
				else
				{
					IsAfterburnerEnabled = false;
					FreeSpaceModeController.Instance.SpeedUpButton.Checked = false;
				}
			}

			if (!IsAfterburnerEnabled)
			{
				const string emptyTime = "";
				FreeSpaceModeController.Instance.SpeedUpButton.SetText(1, emptyTime);
			}
			else if (SpaceTime.time > afterBurnerLabelLastUpdate + 1)
			{
				var timeLeft = AfterburnerEndTime - DateTime.UtcNow;
				afterBurnerLabelLastUpdate = SpaceTime.time;
				string text = string.Format("{0:00}:{1:00}", timeLeft.Minutes, timeLeft.Seconds);
				FreeSpaceModeController.Instance.SpeedUpButton.SetText(1, text);
			}
		}
	}

	/// <summary>
	/// Counter kept in loading.flag: a 4-byte file is read, incremented and rewritten in place, and
	/// any other length starts the count at 1. Two calls on a fresh file leave 2, and
	/// RemoveFileSystemLoadingMarker resets it to 0.
	/// </summary>
	public void SetFileSystemLoadingMarker()
	{
		using (var stream = File.Open(Useful.GetSavePath() + "loading.flag", FileMode.OpenOrCreate, FileAccess.ReadWrite))
		{
			int loadCount = 1;

			if (stream.Length == 4)
			{
				var reader = new BinaryReader(stream);

				loadCount = reader.ReadInt32() + 1;

				stream.Seek(0, SeekOrigin.Begin);
			}

			var writer = new BinaryWriter(stream);
			writer.Write(loadCount);
			writer.Flush();
		}
	}

	public void RemoveFileSystemLoadingMarker()
	{
		using (var stream = File.Open(Useful.GetSavePath() + "loading.flag", FileMode.Create, FileAccess.Write))
		{
			var writer = new BinaryWriter(stream);
			writer.Write(0);
			writer.Flush();
		}
	}

	/// <summary>
	/// Returns the counter, or 0 when the file is missing or shorter than 4 bytes.
	/// </summary>
	public int CheckFileSystemLoadingMarker()
	{
		if (!File.Exists(Useful.GetSavePath() + "loading.flag"))
			return 0;

		using (var stream = File.Open(Useful.GetSavePath() + "loading.flag", FileMode.Open, FileAccess.Read))
		{
			if (stream.Length < 4)
				return 0;

			var reader = new BinaryReader(stream);
			int loadCount = reader.ReadInt32();

			return loadCount;
		}
	}

    /// <summary>
    /// Runs once loading has ended plus one frame. Device time more than 6 hours away from server
    /// time in either direction is flagged: a device 8 hours ahead counts, 5 hours does not. The
    /// daily bonus login runs only for non-cheaters, judged with the connection and time flags just
    /// set.
    /// </summary>
    public void OnReconnectToStatServer()
    {
        new Async().Wait(() => !S.IsLoading).WaitFrames(1).Do(() =>
        {
            this.IsConnectedToStatsServer = true;

            var timeOnDevice = DateTime.UtcNow;
            var timeOnServer = WServerThread.S.GetServerTime();
            var maxDifferenceTolerance = TimeSpan.FromHours(6);

            this.IsWrongTimeOnDevice = (timeOnDevice - timeOnServer > maxDifferenceTolerance || timeOnDevice - timeOnServer < -maxDifferenceTolerance);

            if(!this.IsCommonCheater)
                DailyBonus.Login();

            DateTime dayTime = DateTime.UtcNow.Date;

            LastAltTabIntoGameDate = dayTime;

            // Sessions are counted per UTC day: a same-day login adds one, and any other day
            // starts the count at 1.
            int daysFromLastLogin = (dayTime - LastLoginDate).Days;
            if (daysFromLastLogin == 0)
            {
                DailySessionsCount++;
            }
            else
            {
                LastLoginDate = dayTime;
                DailySessionsCount = 1;
            }

            // The warning and time-cheat report happen once per run, since
            // UserWasNotifiedAboutWrongTime is not saved, and only once the better-equip condition
            // is met.
            if (!this.IsTesterAccount && this.IsWrongTimeOnDevice && !this.UserWasNotifiedAboutWrongTime &&
                AllowAccessToBetterEquipWindowCondition)
            {
                this.UserWasNotifiedAboutWrongTime = true;
                WServerThread.S.ReportTimeCheat();

                new Async().Wait(() => EventsManager.S != null && EventsManager.S.CanDialogBeShown(false)).Do(() =>
                {
                    UIGlobal.ShowWarningMessageBoxWithOkButton("Global.Warning", "Global.TimeOnDeviceIsWrong");
                }).Run();
            }
        }).RunImmediate();
    }

    public void RecordCheater()
    {
    }

	#region Cheater dialog

	/// <summary>
	/// True when the loaded save's playercontext data holds a non-null CheaterInfo token.
	/// </summary>
	bool IsGG()
	{
        if (SaveManager.S.SavedState["playercontext"] == null)
            return false;

        var cheaterToken = SaveManager.S.SavedState["playercontext"]["data"]["CheaterInfo"];
		if (cheaterToken == null || cheaterToken.Type == Newtonsoft.Json.Linq.JTokenType.Null)
			return false;
		return true;
	}

    /// <summary>
    /// Coroutine that replaces the save with a fresh one while keeping identity and purchases. The
    /// name and player info ID come from the saved state, falling back to the first isMan entries
    /// when the name is empty or the ID unknown. Server purchases add credits and crystals for bank
    /// products, or the crystals and items of an enabled direct-buy action with the same product
    /// ID.
    /// </summary>
    IEnumerator GGReset()
    {
        var playerName = SaveManager.S.SavedState["playercontext"] != null && 
            SaveManager.S.SavedState["playercontext"]["data"] != null ? Newtonsoft.Json.Linq.Extensions.Value<string>(SaveManager.S.SavedState["playercontext"]["data"][ "PlayerName" ]) : null;
        var playerInfoId = SaveManager.S.SavedState["playercontext"] != null && 
            SaveManager.S.SavedState["playercontext"]["data"] != null ? Newtonsoft.Json.Linq.Extensions.Value<int>(SaveManager.S.SavedState["playercontext"]["data"]["PlayerInfoID"]) : 0;

        var playerIdCorrect = Data.EditorParsedData.S.PlayersInfo.ContainsKey(playerInfoId);
        var playerNameEmpty = playerName == null || playerName == string.Empty;

        if (playerNameEmpty || ! playerIdCorrect)
        {
            // no name, fix save
            playerName = Data.EditorParsedData.S.PlayerName.Values.OfType<PlayerNameInfo>().FirstOrDefault(a => a.isMan).Title;
        }
        else
        {
            playerName = Newtonsoft.Json.Linq.Extensions.Value<string>(SaveManager.S.SavedState["playercontext"]["data"]["PlayerName"]);
        }

        Log.Print("Resetting player " + playerName);



        restoreCheaterInfo = new CheaterInfo();

        yield return WServerThread.S.StartCoroutine("GetRealBuys");

        var tList = WServerThread.S.RealBuyTransactions;
        if (tList != null)
        {
            foreach (var tr in tList)
            {
                var bankEntry = Data.EditorParsedData.S.BankEntries.Values.FirstOrDefault(a => a.AppleID == tr.productID);
                if (bankEntry == null)
                {
                    // maybe direct buy
                    var directBuyInfo = Data.EditorParsedData.S.SaleActions.Values.OfType<DirectItemBuyAction>().Where(a => a.IsEnabled)
                        .FirstOrDefault(a => a.ProductID == tr.productID);

                    if (directBuyInfo != null)
                    {
                        restoreCheaterInfo.CrystalsToRestore += RewardUtility.GetCrystals(directBuyInfo.Reward);

                        restoreCheaterInfo.ItemsToRestore.AddRange(RewardUtility.GetItems(directBuyInfo.Reward).Select(item => item.ItemTemplateID));
                    }
                }
                else
                {
                    restoreCheaterInfo.CreditsToRestore += tr.credits_x;
                    restoreCheaterInfo.CrystalsToRestore += tr.diamonds_x;
                }
            }
        }

        restoreCheaterInfo.PlayerName = playerName;
        restoreCheaterInfo.PlayerInfoID = playerNameEmpty || !playerIdCorrect ? Data.EditorParsedData.S.PlayersInfo.Values.OfType<PlayerStaticInfo>().FirstOrDefault(a => a.isMan).ID : Newtonsoft.Json.Linq.Extensions.Value<int>(SaveManager.S.SavedState["playercontext"]["data"]["PlayerInfoID"]);
        restoreCheaterInfo.PlayerSaveGuid = WServerThread.LastServerGuid;
        // One past the server's revision, so once applied and bumped by FastSave the local counter
        // is ahead and the revision check in IsBasicCheater passes.
        restoreCheaterInfo.PlayerSaveIncrement = WServerThread.LastServerGameRevision + 1;
        restoreCheaterInfo.PlayerUserId = WServerThread.GetUserID();

        // The gg_save asset replaces the state, the server player is reset, and the local save and
        // backup are deleted; the gathered data waits in restoreCheaterInfo.
        SaveManager.S.LoadFromAsset("Data/gg_save");
        WServerThread.S.ResetPlayer(true);
        
        SaveManager.S.DeleteSaveAndBackupFromDisk();
    }

    /// <summary>
    /// Applies what GGReset gathered: currency is added back, the name, player info and save
    /// identity are restored, the items go into station storage, and the game saves. It needs
    /// restoreCheaterInfo filled first.
    /// </summary>
    private void GGRestorePurchasesAfterReset()
    {
        GameMoney += restoreCheaterInfo.CreditsToRestore;
        RealMoney += restoreCheaterInfo.CrystalsToRestore;

        PlayerName = restoreCheaterInfo.PlayerName;
        PlayerInfoID = restoreCheaterInfo.PlayerInfoID;
        saveGuid = restoreCheaterInfo.PlayerSaveGuid;
        saveIncrement = restoreCheaterInfo.PlayerSaveIncrement;
        SavedUserID = restoreCheaterInfo.PlayerUserId;

        for (int i = 0; i < restoreCheaterInfo.ItemsToRestore.Count; i++)
        {
            StationStorage.AddItem(ItemUtility.CreateItemsForPlayer(restoreCheaterInfo.ItemsToRestore[i]), true);
        }

        S.SaveToDisk();
    }

    bool canSpamOffers;
    /// <summary>
    /// Offer messages are allowed only in idle free space, meaning not loading, no windows, no
    /// tutorial and no ship action; the plugin is called only when the value changes.
    /// </summary>
    private void CheckCanSpamOffers()
    {
        var value = !isLoading && CurrentScreen == GameScreen.FreeSpace && !WindowManager.HasWindows && !TutorialController.TutorialMode && !FreeSpacePlayer.ActionActivated;
        if( value != canSpamOffers )
        {
            canSpamOffers = value;
            DaltariaPlugin.SetAllowMessages(canSpamOffers);
        }
    }
    #endregion

	public void OnAuthorized()
	{
        if (Pvp != null)
        {
            Pvp.StartIfNotStarted();
        }
    }

	public void SaveSentToServer()
	{
		SavedOnServer = true;
	}

	#region FastSaveLoad

	/// <summary>
	/// Writes the save by hand, so each property name here must match a case in FastLoad. The
	/// counter is bumped before writing: the first save with experience 1200 stores 1200 and the
	/// next 1201, and the GUID is created only once. Ship, Inventory and StationStorage write
	/// through their own FastSave; everything else goes through the serializer.
	/// </summary>
	public void FastSave(JsonWriter writer, JsonSerializer serializer)
	{
		PlayerContext o = this;
		if (String.IsNullOrEmpty(saveGuid))
			saveGuid = Guid.NewGuid().ToString();
		if (saveIncrement == 0)
		{
			saveIncrement = experience;
		}
		else
		{
			saveIncrement += 1;
		}

		writer.WriteStartObject();
		{
			writer.WritePropertyName("ActivePlayTime");
			writer.WriteValue(o.ActivePlayTime);

			writer.WritePropertyName("AutoSave");
			writer.WriteValue(o.AutoSave);

			writer.WritePropertyName("CameraFreeMoveEnabled");
			writer.WriteValue(o.CameraFreeMoveEnabled);

			writer.WritePropertyName("DefaultDestIDOnGalaxyOpen");
			serializer.Serialize(writer, o.DefaultDestIDOnGalaxyOpen);

            writer.WritePropertyName("FreeSpaceNextObjectId");
            writer.WriteValue(o.FreeSpaceNextObjectId);

			writer.WritePropertyName("FuelRegenDisabled");
			writer.WriteValue(o.FuelRegenDisabled);

			writer.WritePropertyName("isAutoSaveDisabled");
			writer.WriteValue(o.isAutoSaveDisabled);

			writer.WritePropertyName("isBattleOrbEnabled");
			writer.WriteValue(o.isBattleOrbEnabled);

			writer.WritePropertyName("IsCameraLocked");
			writer.WriteValue(o.IsCameraLocked);

			writer.WritePropertyName("IsCargoOverloadingAllowed");
			writer.WriteValue(o.IsCargoOverloadingAllowed);

			writer.WritePropertyName("IsPlayerCannotMiss");
			writer.WriteValue(o.IsPlayerCannotMiss);

			writer.WritePropertyName("LastAltTabIntoGameDate");
			serializer.Serialize(writer, o.LastAltTabIntoGameDate);

			writer.WritePropertyName("LostPreviousBattle");
			writer.WriteValue(o.LostPreviousBattle);

		    writer.WritePropertyName( "MailMessagesProcessedButNotConfirmedReadOnServer" );
		    serializer.Serialize( writer, o.MailMessagesProcessedButNotConfirmedReadOnServer );

		    writer.WritePropertyName( "SavedUserID" );
		    writer.WriteValue( o.SavedUserID );

			writer.WritePropertyName("experience");
			writer.WriteValue(o.experience);

            writer.WritePropertyName("CachedPvpRating");
            writer.WriteValue(o.CachedPvpRating);

            writer.WritePropertyName("realMoney");
			writer.WriteValue(o.realMoney);

			writer.WritePropertyName("gameMoney");
			writer.WriteValue(o.gameMoney);

			writer.WritePropertyName("level");
			writer.WriteValue(o.level);

            writer.WritePropertyName("IsMusicEnable");
            writer.WriteValue(o.IsMusicEnable);

            writer.WritePropertyName("tutorialInterfaceState");
			serializer.Serialize(writer, o.tutorialInterfaceState);

			writer.WritePropertyName("itemNextBagID");
			writer.WriteValue(o.itemNextBagID);

			writer.WritePropertyName("PlayerName");
			writer.WriteValue(o.PlayerName);

			writer.WritePropertyName("StationStorage");
			o.StationStorage.FastSave(writer, serializer);

			writer.WritePropertyName("CurrentFreeSpaceID");
			writer.WriteValue(o.CurrentFreeSpaceID);

			writer.WritePropertyName("Events");
			serializer.Serialize(writer, o.Events);

			writer.WritePropertyName("SaleActions");
			serializer.Serialize(writer, o.SaleActions);

			writer.WritePropertyName("ComplexEvents");
			serializer.Serialize(writer, o.ComplexEvents);

			writer.WritePropertyName("Trade");
			serializer.Serialize(writer, o.Trade);

			writer.WritePropertyName("SavedAsyncOps");
			serializer.Serialize(writer, o.SavedAsyncOps);

			writer.WritePropertyName("DailyBonus");
			serializer.Serialize(writer, o.DailyBonus);

			writer.WritePropertyName("ArrowGuide");
			serializer.Serialize(writer, o.ArrowGuide);

			writer.WritePropertyName("IsInPointFlyMode");
			writer.WriteValue(o.IsInPointFlyMode);

			writer.WritePropertyName("Reputation");
			serializer.Serialize(writer, o.Reputation);

			writer.WritePropertyName("HangarShips");
			serializer.Serialize(writer, o.HangarShips);

			writer.WritePropertyName("CrewMembers");
			serializer.Serialize(writer, o.CrewMembers);

			writer.WritePropertyName("DefenceBelt");
			serializer.Serialize(writer, o.DefenceBelt);

			writer.WritePropertyName("AttackBelt");
			serializer.Serialize(writer, o.AttackBelt);

			writer.WritePropertyName("Stats");
			serializer.Serialize(writer, o.Stats);

			writer.WritePropertyName("Drops");
			serializer.Serialize(writer, o.Drops);

			writer.WritePropertyName("FreeSpaceSpawnsManager");
			serializer.Serialize(writer, o.FreeSpaceSpawnsManager);

			writer.WritePropertyName("ArtifactBuffs");
			serializer.Serialize(writer, o.ArtifactBuffs);

			writer.WritePropertyName("GainedAbilities");
			serializer.Serialize(writer, o.GainedAbilities);

			writer.WritePropertyName("ExplicitlyUnlockedAbilities");
			serializer.Serialize(writer, o.ExplicitlyUnlockedAbilities);

			writer.WritePropertyName("IsContractsActive");
			writer.WriteValue(o.IsContractsActive);

			writer.WritePropertyName("FreeSpaceSpeedMultiplier");
			writer.WriteValue(o.FreeSpaceSpeedMultiplier);


			writer.WritePropertyName("ChosenBattleOrbID");
			serializer.Serialize(writer, o.ChosenBattleOrbID);

			writer.WritePropertyName("LastSaveTime");
			serializer.Serialize(writer, o.LastSaveTime);

			writer.WritePropertyName("FuelLevel");
			writer.WriteValue(o.FuelLevel);

			writer.WritePropertyName("PlayerInfoID");
			writer.WriteValue(o.PlayerInfoID);

			writer.WritePropertyName("LastLoginDate");
			serializer.Serialize(writer, o.LastLoginDate);

			writer.WritePropertyName("DailySessionsCount");
			writer.WriteValue(o.DailySessionsCount);


			writer.WritePropertyName("Ship");
			o.Ship.FastSave(writer, serializer);

			writer.WritePropertyName("Inventory");
			o.Inventory.FastSave(writer, serializer);

			writer.WritePropertyName("Pvp");
			serializer.Serialize(writer, o.Pvp);

			writer.WritePropertyName("CheaterInfo");
			serializer.Serialize(writer, o.CheaterInfo);

            writer.WritePropertyName("DeviceCID");
            writer.WriteValue(o.DeviceCID);

			writer.WritePropertyName("SaveGuid");
			writer.WriteValue(o.saveGuid);

			writer.WritePropertyName("SaveIncrement");
			writer.WriteValue(o.saveIncrement);

			writer.WritePropertyName("sos");
            writer.WriteValue(o.SavedOnServer);

			writer.WritePropertyName("IsThresholdingCheater");
			writer.WriteValue(o.IsThresholdingCheater);
		}
		writer.WriteEndObject();
	}

	/// <summary>
	/// Reads name/value pairs until the closing brace. experience, level and money are assigned to
	/// their fields directly, so no level recompute or label refresh happens. Json.NET reads
	/// integers as long, hence Convert.ToInt32; bools and doubles are cast and throw on a
	/// mismatched token type.
	/// </summary>
	public void FastLoad(JsonReader reader, JsonSerializer ser)
	{
		while (true)
		{
			reader.Read();
			if (reader.TokenType == JsonToken.EndObject) break;

			string propertyName = (string)reader.Value;
			reader.Read();
			switch (propertyName)
			{
				case "ActivePlayTime":
					ActivePlayTime = (double)reader.Value;
					break;
				case "AutoSave":
					AutoSave = (bool)reader.Value;
					break;
				case "CameraFreeMoveEnabled":
					CameraFreeMoveEnabled = (bool)reader.Value;
					break;
				case "DefaultDestIDOnGalaxyOpen":
					DefaultDestIDOnGalaxyOpen = ser.Deserialize<int?>(reader);
					break;
                case "FreeSpaceNextObjectId":
                    FreeSpaceNextObjectId = Convert.ToInt32(reader.Value);
                    break;
				case "FuelRegenDisabled":
					FuelRegenDisabled = (bool)reader.Value;
					break;
				case "isAutoSaveDisabled":
					isAutoSaveDisabled = (bool)reader.Value;
					break;
				case "isBattleOrbEnabled":
					isBattleOrbEnabled = (bool)reader.Value;
					break;
				case "IsCameraLocked":
					IsCameraLocked = (bool)reader.Value;
					break;
				case "IsCargoOverloadingAllowed":
					IsCargoOverloadingAllowed = (bool)reader.Value;
					break;
				case "IsPlayerCannotMiss":
					IsPlayerCannotMiss = (bool)reader.Value;
					break;
				case "LastAltTabIntoGameDate":
					LastAltTabIntoGameDate = ser.Deserialize<DateTime>(reader);
					break;
				case "LostPreviousBattle":
					LostPreviousBattle = (bool)reader.Value;
					break;
			    case "MailMessagesProcessedButNotConfirmedReadOnServer":
			        MailMessagesProcessedButNotConfirmedReadOnServer = ser.Deserialize<List<long>>(reader);
			        break;
                case "SavedUserID":
                    SavedUserID = (string)reader.Value;
                    break;
				case "experience":
					experience = Convert.ToInt32(reader.Value);
					break;
                case "CachedPvpRating":
					CachedPvpRating = Convert.ToInt32(reader.Value);
					break;
				case "realMoney":
					realMoney = Convert.ToInt32(reader.Value);
					break;
				case "gameMoney":
					gameMoney = Convert.ToInt32(reader.Value);
					break;
				case "level":
					level = Convert.ToInt32(reader.Value);
					break;
                case "IsMusicEnable":
                    IsMusicEnable = (bool) reader.Value;
                    break;
				case "tutorialInterfaceState":
					tutorialInterfaceState = ser.Deserialize<TutorialInterfaceState>(reader);
					break;
				case "itemNextBagID":
					itemNextBagID = Convert.ToInt32(reader.Value);
					break;
				case "PlayerName":
					PlayerName = (string)reader.Value;
					// A loaded name marks the player as chosen, which non-forced saves in
					// SaveToDisk require.
					IsPlayerChosen = !string.IsNullOrEmpty( PlayerName );
					break;
				case "StationStorage":
					StationStorage = new ListInventory();
					StationStorage.FastLoad(reader, ser);
					break;
				case "CurrentFreeSpaceID":
					CurrentFreeSpaceID = Convert.ToInt32(reader.Value);
					break;
				case "Events":
					Events = ser.Deserialize<EventsManager>(reader);
					break;
				case "SaleActions":
					SaleActions = ser.Deserialize<SaleActionsManager>(reader);
					break;
				case "ComplexEvents":
					ComplexEvents = ser.Deserialize<ComplexEventManager>(reader);
					break;
				case "Trade":
					Trade = ser.Deserialize<TradeManager>(reader);
					break;
				case "SavedAsyncOps":
					SavedAsyncOps = ser.Deserialize<SavedAsyncOpsManager>(reader);
					break;
				case "DailyBonus":
					DailyBonus = ser.Deserialize<DailyBonusManager>(reader);
					break;
				case "ArrowGuide":
					ArrowGuide = ser.Deserialize<ArrowGuide>(reader);
					break;
				case "IsInPointFlyMode":
					IsInPointFlyMode = (bool)reader.Value;
					break;
				case "Reputation":
					Reputation = ser.Deserialize<ReputationManager>(reader);
					break;
				case "HangarShips":
					HangarShips = ser.Deserialize<List<HangarShip>>(reader);
					break;
				case "CrewMembers":
					CrewMembers = ser.Deserialize<List<int>>(reader);
					break;
				case "DefenceBelt":
					DefenceBelt = ser.Deserialize<BeltInventory>(reader);
					// The belts' item filters are delegates that are not saved, so they are
					// rebuilt here: equipment for the defence belt, ammunition for the attack
					// belt.
					if (DefenceBelt != null)
						DefenceBelt.IsAcceptedItem = a => a.Group == ItemGroup.Equipment;
					break;
				case "AttackBelt":
					AttackBelt = ser.Deserialize<BeltInventory>(reader);
					if (AttackBelt != null)
						AttackBelt.IsAcceptedItem = a => a.Group == ItemGroup.Ammunition;
					break;
				case "Stats":
					Stats = ser.Deserialize<PlayerStatistics>(reader);
					break;
				case "Drops":
					Drops = ser.Deserialize<DropsManager>(reader);
					break;
				case "FreeSpaceSpawnsManager":
					FreeSpaceSpawnsManager = ser.Deserialize<FreeSpaceSpawnsManager>(reader);
					break;
				case "ArtifactBuffs":
					ArtifactBuffs = ser.Deserialize<ArtifactBuffManager>(reader);
					break;
				case "GainedAbilities":
					GainedAbilities = ser.Deserialize<List<AbilityTypeAndSubLevel>>(reader);
					break;
				case "ExplicitlyUnlockedAbilities":
					ExplicitlyUnlockedAbilities = ser.Deserialize<List<AbilityTypeAndSubLevel>>(reader);
					break;
				case "IsContractsActive":
					IsContractsActive = (bool)reader.Value;
					break;
				case "FreeSpaceSpeedMultiplier":
					FreeSpaceSpeedMultiplier = Convert.ToSingle(reader.Value);
					break;
				case "ChosenBattleOrbID":
					ChosenBattleOrbID = ser.Deserialize<int?>(reader);
					break;
				case "LastSaveTime":
					LastSaveTime = ser.Deserialize<DateTime>(reader);
					break;
				case "FuelLevel":
					FuelLevel = Convert.ToSingle(reader.Value);
					break;
				case "PlayerInfoID":
					PlayerInfoID = Convert.ToInt32(reader.Value);
					break;
				case "LastLoginDate":
					LastLoginDate = ser.Deserialize<DateTime>(reader);
					break;
				case "DailySessionsCount":
					DailySessionsCount = Convert.ToInt32(reader.Value);
					break;
				case "Ship":
					Ship = ser.Deserialize<Ship>(reader);
					break;
				case "Inventory":
					Inventory = new ListInventory();
					Inventory.FastLoad(reader, ser);
					break;
				case "Pvp":
					Pvp = ser.Deserialize<PvpManager>(reader);
					break;
				case "CheaterInfo":
					CheaterInfo = ser.Deserialize<CheaterInfo>(reader);
					break;
                case "DeviceCID":
                    DeviceCID = (string)reader.Value;
					break;
				case "SaveGuid":
					saveGuid = (string)reader.Value;
                    break;
				case "SaveIncrement":
					saveIncrement = Convert.ToInt32(reader.Value);
                    break;
				case "sos":
					this.SavedOnServer = Convert.ToBoolean(reader.Value);
                    break;
				case "IsThresholdingCheater":
					this.IsThresholdingCheater = Convert.ToBoolean(reader.Value);
                    break;
				// An unknown property is logged and its whole value, nested or not, is read and
				// discarded, so the loop stays aligned on the next name.
				default:
					Debug.LogWarning("Strange {" + propertyName + "} in PlayerContext save");
					var t = Newtonsoft.Json.Linq.JToken.ReadFrom(reader);
					break;
			}
		}
		// After loading, a positive PvP reputation is passed back through ResetReputation with its
		// own points; this needs a Reputation entry in the save.
		if (Reputation.Reputations[Races.pvp] != null && Reputation.Reputations[Races.pvp].ReputationPoints > 0)
			Reputation.ResetReputation(Races.pvp, Reputation.Reputations[Races.pvp].ReputationPoints);
	}
	#endregion

	/// <summary>
	/// Currency kind and amount of a price list's first entry, as reduced by GetCommonPrice.
	/// </summary>
	private class CommonPrice
	{
		public bool IsCredits;
		public int Amount;
	}
}
