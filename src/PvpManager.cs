/*
 * Keeps the player's PvP arena state and runs a network client to the PvP server.
 * StartIfNotStarted builds that client, subscribes the private handlers to server events and
 * packets, and starts it. Those handlers fill the rating and tournament tables, the player record,
 * the current opponent and battle ID. Register or Revenge sends a ship snapshot; the server's
 * battle-started event raises OpponentFound; StartBattle moves into combat; BattleIsFinished
 * reports the result and OnBattleFinished claims rewards. Update must be called regularly to pump
 * the client and the grace period ticker, and most UI steps wait in Async chains for animations
 * and windows to settle.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Data;
using Newtonsoft.Json;
using netshared;
using System.Text;
using System.IO;
using Pvp;

/// <summary>
/// Player's PVP model.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class PvpManager
{
	/// <summary>
	/// Default server host, used only when PlayerPrefs holds no "PvpServer" value.
	/// </summary>
	private const string ServerIP = "pvp.game.example";
	
	public const int PvpAreaID = 7211;

	public const bool NeedLocationChange = false;

	/// <summary>
	/// Set once the disconnect routine has stopped a running PvP battle. While it is set, a
	/// repeated disconnect only closes windows and returns. It is cleared after the lost-connection
	/// warning appears, or when no PvP context remains.
	/// </summary>
	private bool _disconnectRoutineFlag;

	/// <summary>
	/// Null until StartIfNotStarted creates it with a user ID present. Register, Revenge,
	/// StartBattle, BattleIsFinished and the update requests use it without a null check, so they
	/// need that call first.
	/// </summary>
	private MyNetClient NetClient;

	// World
	[JsonProperty]
	public int NumStartedBattles { get; private set; }
	/// <summary>
	/// Set by the server's actually-started event and cleared on disconnect and on a handled
	/// finish. OnBattleFinished ignores results while it is false.
	/// </summary>
	private bool battleActuallyStarted;

	public bool ForcedLocationChange { get; set; }
	
	/// Number of free space where player initialy was
	public int BeforePvpFreeSpaceID { get; private set; }

	/// Current pvp records table
	public List<PvpArenaRatingTableEntry> RatingTable { get; private set; }

	/// Place of player at pvp records table, 0 means does not have place
	public int RatingPlayerPlace { get; set; }
	
	/// Tournament table entries
	public List<PvpArenaRatingTableEntry> TournamentTable { get; private set; }
	
	/// Earned place in previous tournament
	public int PastTournamentPlayerPlace { get; set; }
	
	/// Place of player in tournament table, 0 means has no place
	public int TournamentPlayerPlace { get; set; }

	/// Player's last battles results, max
	public PvpArenaPlayerRecord Record { get; private set; }
	/// Player's last pvp battles results
	public List<PvpArenaBattleRecord> LastBattles { get; private set; }
	
	/// Current time tournament awards
	public int[] TournamentAwards { get; private set; }
	
	/// Current found opponent
	public PvpArenaBattlePlayer CurrentOpponent { get; private set; }
	
	/// <summary>
	/// Raw avatar bytes of the opponent, stored by OnPlayerAvatarPacket after the battle-started
	/// handler asks for them.
	/// </summary>
	public byte[] CurrentOpponentAvatar { get; private set; }

	/// Flag that we are now searching for the opponent.
	public bool IsOpponentSearchNotAvailable { get; private set; }
	
	/// Checks if all necessary for starting pvp battle is already downloaded
	public bool IsInitialDataAvailable {get { return (ratingTableUpdated && tournamentTableUpdated && playerInfoUpdated); }}
	/// <summary>
	/// Each flag is set by its own handler and all three are cleared by
	/// FullPlayerInfoAndLadderUpdate. The two table flags are set only when the update carries
	/// entries.
	/// </summary>
	private bool ratingTableUpdated = false, tournamentTableUpdated = false, playerInfoUpdated = false;
	
	/// Stats of damage, healing, etc
	public PvpBattleStats BattleStatsPlayer { get; private set; }
	/// <summary>
	/// Both stats objects are replaced with fresh ones inside StartBattle's start action, and
	/// BattleIsFinished reads damage and healing from them.
	/// </summary>
	public PvpBattleStats BattleStatsEnemy { get; private set; }

	/// Public tournament status
	public bool IsTournamentActive { get; private set; }

	/// Tournament finish time (UTC), null if no active tournaments
	public DateTime? TournamentFinishTime { get; private set; }

	/// Battle log
	public PvpLog PvpLog { get; private set; }
	/// Battle id
	public long CurrentBattleId { get; private set; }

	/// <summary>
	/// Snapshot of the player's own ship taken by Register or Revenge; StartBattle copies it into
	/// the battle log.
	/// </summary>
	public PvpShipInfo MyCurrentPvpShipInfo { get; private set; }

	/// <summary>
	/// False before StartIfNotStarted has created the client.
	/// </summary>
	public bool Connected { get { return NetClient != null && NetClient.Connected; } }

	// Running PVP time is temporary used to avoid potential actions
	private GracePeriodTicker gracePeriodTicker;

	/// <summary>
	/// Raised by OnOpponentFound after CurrentOpponent is stored, so handlers can read either.
	/// </summary>
	public event Action<PvpArenaBattlePlayer> OpponentFound;

	/// <summary>
	/// If player's own record is good enough to use the stronger AI
	/// </summary>
	public bool ShouldUseStrongAI { get {
		// Without a record the answer is false and an error is logged.
		if (Record == null)
		{
			Log.Error("ShouldUseStrongAI was called without a Record reference");
			return false;
		}
		// With losses, wins per loss are scaled to a percentage and must exceed 100. For example,
		// 6 won and 4 lost gives 150 and passes, while 5 won and 5 lost gives exactly 100 and
		// fails.
		bool isRatioCloseEnough = false;
		if (Record.LostCount > 0) {
			double curRatio = Record.WonCount * 100 / Record.LostCount;
			isRatioCloseEnough = curRatio > 100;
		} else if (Record.WonCount > 0){
			isRatioCloseEnough = true;
		}
		// More than five battles in total are also required, so 4 won and 0 lost still returns
		// false.
		return (Record.WonCount + Record.LostCount > 5) && isRatioCloseEnough;
	} }

	#region Grace period
	/// <summary>
	/// Called through PVPWindow's animation end after a finished battle, putting the ticker back to
	/// its starting state.
	/// </summary>
	public void GracefulExit()
	{
		gracePeriodTicker.reset();
	}

	/// Time after which PVP start should work normally
	public bool GracePeriodFlag { get; set; }
	#endregion

	/// <summary>
	/// PastTournamentPlayerPlace starts at -1 until player info arrives. The ticker receives a 200
	/// second period, two callbacks that set and clear GracePeriodFlag, and a condition. That
	/// condition holds only with no transition animation, no battle, no cinematics, and either the
	/// free space screen with no windows or the trading window on top in station mode.
	/// </summary>
	public PvpManager()
	{
		PastTournamentPlayerPlace = -1;
		
		// Warning! The server has 20 sec sensitivity!
		const int gracePeriodTickSeconds = 200;
		gracePeriodTicker = new GracePeriodTicker(gracePeriodTickSeconds,
			() => GracePeriodFlag = true,
			() => GracePeriodFlag = false,
			() => !UITransitionManager.IsAnimationInProgress &&
				BattleInstance.S == null &&
				CinematicsController.Instance == null &&
				((PlayerContext.S.CurrentScreen == GameScreen.FreeSpace &&
				!WindowManager.HasWindows) ||
				(WindowManager.IsOnTop<TradingWindow>() &&
					TradingWindow.Instance.RequestedMode ==
					TradingWindow.StationModes.STATION)));
	}
	
	/// <summary>
	/// Reads NetClient directly, so it needs a created client.
	/// </summary>
	public bool IsErrorWrongClientVersion
	{
		get { return NetClient.IsWrongClientVersion; }
	}
	
	/// <summary>
	/// Without a user ID this does nothing at all. The first call with an ID builds, configures and
	/// starts the client. Later calls only refresh StatsId. Both paths then request the tournament
	/// table.
	/// </summary>
	public void StartIfNotStarted()
	{
		if (string.IsNullOrEmpty(WServerThread.GetUserID()))
		{
			return;
		}
		if (NetClient == null)
		{
			NetClient = new MyNetClient();
			// Common
			NetClient.NetReceiveEvent<ServerShutdownEvent>(OnServerShutdown);
			NetClient.NetReceiveEvent<PvpArenaTournamentStartedEvent>(OnTournamentStart);
			// Tournament end arrives through mail, and the battle finish through either packets or
			// mail, unlike the plain events around them.
			NetClient.NetReceiveEventFromMail<PvpArenaRatingPlaceEvent>(OnTournamentEnd);
			NetClient.NetReceiveEvent<PvpArenaPlayerRegisteredEvent>(OnPvpRegistered);
			NetClient.NetReceiveEvent<PvpArenaPlayerUnregisteredEvent>(OnPvpUnregistered);
			NetClient.NetReceiveEvent<PvpArenaBattleStartedEvent>(OnPvpBattleStartedEvent);
			NetClient.NetReceiveEventFromPacketsOrMail<PvpArenaBattleFinishedEvent>(OnBattleFinished);
			NetClient.NetReceiveEvent<PvpArenaBattleActuallyStartedEvent>(OnBattleActuallyStartedEvent);
			NetClient.NetReceivePacket<PvpArenaTournamentTableUpdate>(OnTournamentUpdate);
			NetClient.NetReceivePacket<PvpArenaRatingTableUpdate>(OnRatingTableUpdate);
			NetClient.NetReceivePacket<PvpArenaPlayerInfoPacket>(OnPlayerInfoUpdate);
			NetClient.NetReceivePacket<PvpArenaPlayerAvatarPacket>(OnPlayerAvatarPacket);
			NetClient.NetReceivePacket<PvpArenaHistBattleEnemyDetailsPacket>(OnHistBattleEnemyDetailsPacket);

			//Remote reset
			NetClient.Disconnect += GeneralDisconnectHandler;
			NetClient.ConnectedEvent += GeneralConnectHandler;
			NetClient.Error += ShowErrorMessageAndDisconnect;
			NetClient.HandlePrize += OnPvpPrize;

			// Main
			NetClient.ServerHostIp = UnityEngine.PlayerPrefs.GetString("PvpServer", ServerIP);
			NetClient.Port = UnityEngine.PlayerPrefs.GetInt("PvpPort", 4443);
			NetClient.Name = "client";
			NetClient.Password = string.Empty;
			NetClient.Version = SaveManager.ClientVersion;
			NetClient.StatsId = WServerThread.GetUserID();
			NetClient.PlayerKey = WServerThread.GetCID();
			NetClient.ClientVersion = SaveManager.ClientVersion;
			
			NetClient.ClientType = (byte)NativePlugin.GetPlatformID();
			NetClient.OsVersion = NativePlugin.GetVersion();
			
			// Awake runs only after every field above is set, and StartClient follows it.
			NetClient.Awake();
			NetClient.StartClient();
		}
		else
		{
			NetClient.StatsId = WServerThread.GetUserID();
		}
		UpdateTournamentInfo();
	}

	/// <summary>
	/// Open Pvp window.
	/// </summary>
	public bool OpenPvpWindow()
	{
		// Return if player does not loged in
		if (string.IsNullOrEmpty(WServerThread.GetUserID()))
		{
			// Without a user ID the window does not open. A player standing in the PvP location is
			// sent back to free space, and the call returns false.
			Log.Warn("PVP>>> No ID, can't open PVP!");
			Log.Print("PVP>>> No ID, can't open PVP!");
			WaitForPvpWindowCloseLeavePvpArea();
			return false;
		}
		// Clears the three ready flags and requests fresh data before the window transition. The
		// first-time wait then hides the window's wait overlay once all replies are in.
		FullPlayerInfoAndLadderUpdate(true);
		UpdateFbAvatar();
		UITransitionManager.Instance.StartTransition<PVPWindow>(true, PVPWindow.Modes.PLAYER_STATS, null);
		return true;
	}

	/// Requests update tournament info if actual outdated
	private void UpdateTournamentInfo()
	{
		// Sent without MaxCount, unlike the full refresh in FullPlayerInfoAndLadderUpdate.
		NetClient.NetSendPacket(new PvpArenaTournamentTableRequest(), null, null, null);
	}

	private void OnTournamentUpdate(PvpArenaTournamentTableUpdate p)
	{
		// Any table update marks the tournament active. The finish time is the current UTC time
		// plus the server's remaining span.
		IsTournamentActive = true;
		TournamentFinishTime = DateTime.UtcNow + p.TimeTillEnd;
		// One award count per place, taken from the first award element of each place. A place
		// whose award list is empty makes First throw.
		TournamentAwards = p.Places.Select(u => u.Award.First().Count).ToArray();
		if (p.Entries != null) {
			TournamentTable = p.Entries;
			// Each entry is paired with its list index and matched to the player by PlayerId. With
			// no Record yet, nothing matches.
			var thisPlayerEntryPair = p.Entries
				.Select((e, i) => new rx<int, PvpArenaPlayerRecord>(i, e.PlayerRecord))
				.FirstOrDefault(ep => Record != null && ep.PlayerRecord.PlayerId.Equals(Record.PlayerId));
			if (thisPlayerEntryPair != null)
			{
				// The list index is zero-based, so the first entry becomes place 1. The server's
				// PlayerPlace is used only when the player is not among the listed entries, or
				// when the player's own info has not arrived yet.
				TournamentPlayerPlace = thisPlayerEntryPair.Index + 1;
			}
			else
			{
				TournamentPlayerPlace = p.PlayerPlace;
			}
			if (PVPWindow.Instance != null)
			{
				PVPWindow.Instance.UpdatePlayersList();
			}
			// The ready flag is set only when entries were present, so an entry-less update leaves
			// IsInitialDataAvailable false.
			tournamentTableUpdated = true;
		}
	}

	private void OnRatingTableUpdate(PvpArenaRatingTableUpdate p)
	{
		if (p.Entries != null) {
			RatingTable = p.Entries;
			var thisPlayerEntryPair = p.Entries
				.Select((e, i) => new rx<int, PvpArenaPlayerRecord>(i, e.PlayerRecord))
				.FirstOrDefault(ep => Record != null && ep.PlayerRecord.PlayerId.Equals(Record.PlayerId));
			if (thisPlayerEntryPair != null)
			{
				// Index 0 becomes place 1. Per the field's note, the server's place of 0 in the
				// else branch means no place.
				RatingPlayerPlace = thisPlayerEntryPair.Index + 1;
			}
			else
			{
				RatingPlayerPlace = p.PlayerPlace;
			}
			if (PVPWindow.Instance != null)
			{
				PVPWindow.Instance.UpdatePlayersList();
			}
			ratingTableUpdated = true;
		}
	}

	private void OnPlayerAvatarPacket(PvpArenaPlayerAvatarPacket p)
	{
		CurrentOpponentAvatar = p.Avatar;
	}

	private void OnHistBattleEnemyDetailsPacket(PvpArenaHistBattleEnemyDetailsPacket p)
	{
		var pvpShipInfo = p.PlayerInfo.Ship;
		// A missing ship, or a template ID of zero or less, is replaced by the stub ship.
		if (pvpShipInfo == null || pvpShipInfo.ShipTemplateID <= 0) {
			pvpShipInfo = GetStubShipInfo();
		}
		// Assumes the PVP window is open, because its instance is used without a null check.
		PVPWindow.Instance.HideGeneralWaitWindow(true);
		// A bare GameObject hosts the NPCContext that the Ship constructor needs.
		var go = new UnityEngine.GameObject();
		NPCContext dummyNPCContext = go.AddComponent<NPCContext>();
		Ship ship = new Ship(dummyNPCContext);
		ship.LoadFromEditorData( EditorParsedData.S.Ships[pvpShipInfo.ShipTemplateID.ToString()] );
		ship.ModifyByPvpShipInfo(pvpShipInfo);
		Items.PackagedShip pship = ItemUtility.PackagedShipReferences[pvpShipInfo.ShipTemplateID];
		PlayerShipSlotInventory shipInventory = new PlayerShipSlotInventory();
		shipInventory.InitBlockedSlots(pship);
		shipInventory.FillFromPvpShipInfo(pvpShipInfo);
		// The fitting screen opens only after the closing PVP window transition ends.
		// RestorePVPWindow is set so that screen knows to return to PvP.
		UITransitionManager.Instance.AnimationEndAction = () => {
			FittingModeControler.Instance.PVPData = 
				new FittingModeControler.PVPPlayerData {
					PlayerName = p.PlayerInfo.Name,
					Ship = ship,
					PackagedShip = pship,
					ShipSlots = shipInventory,
					PvpShipInfo = pvpShipInfo
				};
			FittingModeControler.Instance.RestorePVPWindow = true;
			UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.EQUIPMENT);
		};
		UITransitionManager.Instance.StartTransition<PVPWindow>(false);
	}

	private void OnPlayerInfoUpdate(PvpArenaPlayerInfoPacket p)
	{
		var pesOp = p.MyEntry;
		// When the server has no entry for the player, a zeroed record is built from the local
		// ship template, level and name.
		if (pesOp == null) {
			Record = new PvpArenaPlayerRecord();
			Record.AvatarId = PlayerContext.S.Ship.TemplateID;
			Record.Level = (short)PlayerContext.S.Level;
			Record.LostCount = 0;
			Record.Points = 0;
			Record.WonCount = 0;
			Record.Name = PlayerContext.S.PlayerName;
		}
		else
		{
			Record = pesOp.PlayerRecord;
		}
		LastBattles = p.LastBattles;
		PastTournamentPlayerPlace = p.PastTournamentPlace;
		if (PVPWindow.Instance != null)
		{
			PVPWindow.Instance.UpdatePlayerInfo();
		}
		// Runs after the record is stored, and the ready flag is set last.
		PlayerContext.S.CheckAndSyncHonor();
		playerInfoUpdated = true;
	}

	// Requests update all info about pvp
	private void FullPlayerInfoAndLadderUpdate(bool isFirstTime = false)
	{
		// All three flags are reset so IsInitialDataAvailable stays false until every reply below
		// arrives.
		ratingTableUpdated = tournamentTableUpdated = playerInfoUpdated = false;
		// Asks for the last 20 battles. int.MaxValue in the two table requests asks for every
		// entry.
		NetClient.NetSendPacket(
			new PvpArenaPlayerInfoRequest
			{
				BattleHistorySize = 20
			}, null, null);
		NetClient.NetSendPacket(
			new PvpArenaRatingTopRequest
			{
				MaxCount = int.MaxValue
			}, null, null);
		NetClient.NetSendPacket(
			new PvpArenaTournamentTableRequest
			{
				MaxCount = int.MaxValue
			}, null, null);
		// Waits for all three replies and no transition animation. On the first open it also waits
		// until WaitWindow is on top, then hides the window's wait overlay.
		new Async().Wait(() => IsInitialDataAvailable && !UITransitionManager.IsAnimationInProgress && (!isFirstTime || WindowManager.IsOnTop<WaitWindow>())).Do(() => {
			if (WindowManager.IsOnTop<WaitWindow>() || isFirstTime)
			{
				if (PVPWindow.Instance != null) // NOTA: may become null here if 'back' is clicked
				{
					PVPWindow.Instance.HideGeneralWaitWindow();
				}
			}
		}).Run();
	}

	/// <summary>
	/// Needs StartBattle to have run, because PvpLog and CurrentOpponent are used without checks.
	/// </summary>
	public void BattleIsFinished(bool isWon, int numTurns)
	{
		// Block input in order to prevent button Back while PVP Results window is appearing
		UIGlobal.BlockInput = true;		

		// The log stores the outcome as 1 for a win and 0 for a loss.
		PvpLog.IsWon = isWon ? 1 : 0;
		PvpLog.BattleId = CurrentBattleId;
		PvpLog.GameEnemyId = CurrentOpponent.Record.PlayerId.GetId();
		PvpLog.StatsEnemyId = CurrentOpponent.Record.StatsId;
		
		var statsPlayer = PlayerContext.S.Pvp.BattleStatsPlayer;
		var statsEnemy = PlayerContext.S.Pvp.BattleStatsEnemy;
		// Float stats are cast to int and the fraction is cut off, so 1234.9 damage is sent as
		// 1234.
		NetClient.NetSendPacket(
			new PvpArenaPlayerBattleFinishedPacket(new PvpArenaBattleResult(
				(isWon ? PvpArenaBattleResultStatus.WON : PvpArenaBattleResultStatus.LOST),
				new PvpArenaBattlePlayerStats
				{
					GivenDamage = (int)statsPlayer.DamageDone,
					RestoredHP = (int)statsPlayer.HealingDone
				},
				new PvpArenaBattlePlayerStats
				{
					GivenDamage = (int)statsEnemy.DamageDone,
					RestoredHP = (int)statsEnemy.HealingDone
				}
				){TurnCount = numTurns}), null, null);

		// Engagement counts for every result. Kills and per-item and per-ability damage are
		// recorded only on a win.
		EventsManager.S.EngagedInPvp();
		if (isWon)
		{
			EventsManager.S.WonInPvp();
			EventsManager.S.KilledShipInPvp(CurrentOpponent.Player.Ship.ShipTemplateID);

			// Each damage total is passed as a truncated int, keyed by item or by ability.
			foreach (var item in BattleStatsPlayer.DamageDoneByItems)
			{
				EventsManager.S.InflictedDamageInPvpUsingItem(item.Key, (int)item.Value);
			}

			foreach (var item in BattleStatsPlayer.DamageDoneByAbilities)
			{
				EventsManager.S.InflictedDamageInPvpUsingAbility(item.Key, (int)item.Value);
			}
		}
		else
		{
			EventsManager.S.LostInPvp();
		}
	}

	/// <summary>
	/// The message is shown before the reset, so it waits for the screen while the connection
	/// restarts.
	/// </summary>
	private void ShowErrorMessageAndDisconnect(SystemMessage msg)
	{
		ShowSystemMessageBox(msg);
		ResetConnection();
	}

	/// <summary>
	/// Does nothing before the client exists.
	/// </summary>
	public void OnApplicationPause(bool isPaused)
	{
		if (NetClient != null)
		{
			NetClient.OnApplicationPause(isPaused);
		}
	}
	
	public void StopClient()
	{
		if (NetClient != null)
		{
			NetClient.Shutdown();
		}
	}

	/// <summary>
	/// Registers in pvp arena
	/// </summary>
	public void Register()
	{
		// Keeps the snapshot so StartBattle can log the ship this registration used.
		MyCurrentPvpShipInfo = CreatePvpShipInfo();
		NetClient.NetSendPacket(new PvpArenaPlayerRegisterRequest(new PvpArenaPlayer(PlayerContext.S.PlayerName,
		                                                                             (int) PlayerContext.S.Level,
		                                                                             MyCurrentPvpShipInfo)), null, null);
	}

	/// <summary>
	/// Revenge the specified enemyId.
	/// </summary>
	/// <param name="enemyId">Enemy identifier.</param>
	/// <param name="battleId">Battle identifier.</param>
	public void Revenge(long battleId, PlayerId enemyId)
	{
		var shipInfo = CreatePvpShipInfo();
		MyCurrentPvpShipInfo = shipInfo;
		NetClient.NetSendPacket(new PvpArenaRevangeRequest
			{
				Player = new PvpArenaPlayer(PlayerContext.S.PlayerName, (int)PlayerContext.S.Level, shipInfo),
				BattleId = battleId,
				EnemyId = enemyId
			}, null, null);
	}

	/// <summary>
	/// Refuses to fight with opponent
	/// </summary>
	public void RefuseToFightWithOpponent()
	{
		// Reports a canceled result with empty stats for both sides.
		NetClient.NetSendPacket(new PvpArenaPlayerBattleFinishedPacket(new PvpArenaBattleResult(
			PvpArenaBattleResultStatus.CANCELED, new PvpArenaBattlePlayerStats(), new PvpArenaBattlePlayerStats())), null, null);
		WaitUnregisterEventToUnblockRegisterButton();
	}

	/// Cancels current opponent and starts searching again
	public void SearchNextOpponnent()
	{
		// Cancels first, then registers again with a fresh ship snapshot.
		RefuseToFightWithOpponent();
		Register();
	}

	/// Cancels opponent search
	public void CancelOpponentSearch()
	{
		NetClient.NetSendPacket(new PvpArenaPlayerUnregisterRequest(), null, null);
		WaitUnregisterEventToUnblockRegisterButton();
	}

	private void WaitUnregisterEventToUnblockRegisterButton()
	{
	}
	private void OnOpponentFound(PvpArenaBattlePlayer opponent)
	{
		CurrentOpponent = opponent;
		if (OpponentFound != null)
		{
			OpponentFound(opponent);
		}
	}

	/// <summary>
	/// Starts the battle.
	/// </summary>
	/// <param name="opponent">Opponent.</param>
	public void StartBattle(PvpArenaBattlePlayer opponent)
	{
		// Returns silently when disconnected; no log is made and the battle count does not change.
		if (!NetClient.Connected)
		{
			return;
		}
		NetClient.NetSendPacket(new PvpArenaBattleStartedByClientPacket(), null, null);

		// A fresh log per battle. BattleCount takes the count before the increment, so the first
		// battle logs 0.
		PvpLog = new PvpLog();
		PvpLog.CID = PlayerContext.S.DeviceCID;
		PvpLog.Exp = PlayerContext.S.Experience;
		PvpLog.RealMoney = PlayerContext.S.RealMoney;
		PvpLog.GameMoney = PlayerContext.S.GameMoney;
		PvpLog.Ship = MyCurrentPvpShipInfo;
		PvpLog.BattleCount = NumStartedBattles;
		NumStartedBattles++;

		// An opponent without a ship gets the stub ship, and the rebuilt player keeps its name and
		// level.
		if (opponent.Player.Ship == null)
		{
			opponent.Player = new PvpArenaPlayer(opponent.Player.Name, opponent.Player.Level, GetStubShipInfo());
		}
		Action start;
		// Deferred through PrepareForFreespaceAction. Stats reset, fleet creation and the ticker
		// start happen only when it runs.
		start = () => {
			PlayerContext.S.Ship.ResetPools();

			BattleStatsPlayer = new PvpBattleStats();
			BattleStatsEnemy = new PvpBattleStats();

			NewFreeSpaceFleet enemyFleet = CreateFleetFromPvpArenaPlayer(opponent.Player);
			// Random.Range(0, 2) on ints yields 0 or 1, so the flag is true in about half of the
			// battles.
			FreeSpaceLevel.S.TransitionIntoBattle(enemyFleet,
				(UnityEngine.Random.Range(0, 2) == 1), true);

			gracePeriodTicker.start();
		};
		//if player allready disconnected allow him to exit battle to main menu
		if (NetClient.Connected)
		{
			PlayerContext.S.PrepareForFreespaceAction(start);
		}
	}
	
	/// <summary>
	/// On each connect the client subscribes to arena notifications, asks the server to sync battle
	/// state, and clears the search flag.
	/// </summary>
	private void GeneralConnectHandler(PlayerId playerId, string sessionId, string msg)
	{
		// get notification after successfully connection
		NetClient.NetSendPacket(new SubscribeToPvpArenaRequest(true));

		// Synchronize battle state
		NetClient.NetSendPacket(new PvpArenaBattleStateSyncPacket());

		IsOpponentSearchNotAvailable = false;
	}

	/// <summary>
	/// Clears the battle state before the disconnect routine, so a late finish event for the old
	/// battle fails the ID check.
	/// </summary>
	private void GeneralDisconnectHandler()
	{
		battleActuallyStarted = false;
		CurrentBattleId = 0L;
		OnDisconnectInsideBattle();
	}

	/// <summary>
	/// Call only in free space.
	/// </summary>
	public void WaitForPvpWindowCloseLeavePvpArea()
	{
		// Only in the PvP location. After transitions end, the player flies to
		// BeforePvpFreeSpaceID and the exit is flagged in the social stats.
		if (PlayerContext.S.IsPvpLocation)
		{
			new Async().Wait(() => !UITransitionManager.IsAnimationInProgress).Do(() =>
			{
				PlayerContext.S.FlyIntoFreeSpace(BeforePvpFreeSpaceID);
				SocialStats.S.JustExitPvP = true;
			}).Run();
		}
	}

	public PvpShipInfo CreatePvpShipInfo()
	{
		var info = new PvpShipInfo();
		// Scales turret damage by shot count and by AttackPower read as a percent, then keeps the
		// upper bound. With no turret MaxDamage is 0.
		if (PlayerContext.S.ShipSlots.Turret != null)
			info.MaxDamage = (int)(PlayerContext.S.ShipSlots.Turret.Damage * PlayerContext.S.ShipSlots.Turret.NumShots * PlayerContext.S.Ship.AttackPower * 0.01f).Max;
		else
			info.MaxDamage = 0;
		info.ShipTemplateID = PlayerContext.S.Ship.TemplateID;
		info.EquipmentIDs = PlayerContext.S.ShipSlots.Items.Select(i => i.TemplateID).ToArray();

		// Belt entries are collected in order: battle orbs from the inventory, then the attack
		// belt, then the defence belt. Null and IsKeepedZero references are skipped.
		var shipBattleOrbAmounts = PlayerContext.S.Inventory.Items.OfType<Items.BattleOrb>().Select(i =>
			new sc<int, int>(i.TemplateID, i.Amount));
		var attackBeltAmounts = PlayerContext.S.AttackBelt.References.Where(r => r != null && !r.IsKeepedZero).Select(r =>
			new sc<int, int>(r.ItemTemplateID, r.Amount));
		var defenceBeltAmounts = PlayerContext.S.DefenceBelt.References.Where(r => r != null && !r.IsKeepedZero).Select(r =>
			new sc<int, int>(r.ItemTemplateID, r.Amount));
		var allAmounts = shipBattleOrbAmounts.Concat(attackBeltAmounts).Concat(defenceBeltAmounts).ToArray();
		// BeltIDs and BeltAmounts are parallel arrays, so index i of each describes the same
		// entry. For example, two orbs and one attack belt item give length 3.
		info.BeltIDs = new int[allAmounts.Length];
		info.BeltAmounts = new int[allAmounts.Length];
		for (int i = 0; i < allAmounts.Length; i++)
		{
			info.BeltIDs[i] = allAmounts[i].i;
			info.BeltAmounts[i] = allAmounts[i].n;
		}

		// Attack abilities are left out. For each other group only the best ability, by
		// AbilityComparer, is kept, so one ID is sent per group.
		var abilities = PlayerContext.S.Abilities
			.Where(a => a.I.Group != AbilityGroups.Attack)
			.GroupBy(a => a.I.Group)
			.Select(a => a.MaxBy(b => b.I, new AbilityComparer()));
		info.AbilityIDs = abilities.Select(a => a.I.ID).ToArray();
		return info;
	}

	public NewFreeSpaceFleet CreateFleetFromPvpArenaPlayer(PvpArenaPlayer opponent)
	{
		// The enemy fleet sits under the free space objects with TemplateID -1. Its AI strength
		// comes from ShouldUseStrongAI, and it is placed 300 units from the player in a random
		// direction.
		var enemyFleetGo = new UnityEngine.GameObject();
		enemyFleetGo.transform.parent = FreeSpaceLevel.S.freeSpaceObjects.transform;
		var enemyFleet = Useful.AddShimComponent<NewFreeSpaceFleet>(enemyFleetGo);
		enemyFleet.TemplateID = -1;
		enemyFleet.InitPvpOpponent(opponent, ShouldUseStrongAI);
		enemyFleet.Position = PlayerContext.S.FreeSpacePlayer.Position + Useful.RandomVector2OnUnitCircle() * 300;
		return enemyFleet;		
	}

	#region System messages on the top of PVP window
	private void OnTournamentStart(PvpArenaTournamentStartedEvent evnt)
	{
		var tevnt = evnt;
		// Only the finish time is refreshed here; IsTournamentActive is changed by table updates.
		TournamentFinishTime = DateTime.UtcNow + tevnt.TimeTillEnd;
		var action = SaleActionsManager.S.ActiveActions.OfType<PvpTournamentAction>().FirstOrDefault();
		// If player has our sale action
		if (action != null)
		{
			// Make big window appear again to show that the tournament is started
			SaleActionsManager.S.ActionWindowLastShown.Remove(action.ID);
		}
	}

	/// <summary>
	/// On tournament end handler.
	/// </summary>
	private void OnTournamentEnd(EventPacket evnt)
	{
		// Each award element becomes a matching reward. An unknown element type throws, which
		// drops the whole reward and skips the table refresh at the end.
		var tevnt = (PvpArenaRatingPlaceEvent)evnt;
		Rewards.MultipleRewards rew = new Rewards.MultipleRewards();
		for (int i = 0; i < tevnt.Award.Length; i++)
		{
			PvpRatingAwardItem reward = tevnt.Award[i];
			switch (reward.ElementType)
			{
				case PvpRatingAwardElementType.Item:
					rew.Rewards.Add(new Rewards.ItemReward(reward.ItemTemplateId, reward.Count));
					break;
				case PvpRatingAwardElementType.Credits:
					rew.Rewards.Add(new Rewards.GameMoneyReward(reward.Count));
					break;
				case PvpRatingAwardElementType.Reals:
					rew.Rewards.Add(new Rewards.RealMoneyReward(reward.Count));
					break;
				case PvpRatingAwardElementType.Exp:
					rew.Rewards.Add(new Rewards.ExperienceReward(reward.Count));
					break;
				default:
					throw new Exception("WTF");
			}
		}

		var pvpAction = SaleActionsManager.S.ActiveActions.OfType<PvpTournamentAction>().FirstOrDefault();
		if (pvpAction == null)
		{
			// With no tournament sale action, the reward is claimed at once.
			rew.Claim(null, false, false, true, false);
		}
		else
		{
			// Only places 0, 1 and 2 get the reward through the sale action window, and the window
			// shows PlaceNumber + 1. Other places, and all without an active action, claim it directly.
			if (tevnt.PlaceNumber < 3)
			{
				// The claim is launched as a saved async op. The action window then waits until a
				// dialog can be shown outside hyper preparation, and receives a place counted from
				// 1.
				pvpAction.ClaimRewardOp = new SavedAsyncOps.GainReward(rew, true, true);
				SavedAsyncOpsManager.S.LaunchOp(pvpAction.ClaimRewardOp);

				new Async().Wait(() => EventsManager.S.CanDialogBeShown() && !PlayerContext.S.IsPrepareHyper).Do(() =>
					SaleActionsManager.S.ShowPvpActionWindow(pvpAction, true, tevnt.PlaceNumber + 1)).Run();
			}
			else
			{
				rew.Claim(null, false, false, true, false);
			}
		}

		// Refreshes the tournament table after every handled end.
		UpdateTournamentInfo();
	}

	private void OnServerShutdown(ServerShutdownEvent evnt)
	{
		ServerShutdownEvent sevnt = evnt;
		TimeSpan tts = sevnt.TimeTillShutdown;
		// Rounds the remaining time to whole seconds, then splits it into minutes and seconds. For
		// example, 125.4 s becomes 125, which is 2 minutes and 5 seconds.
		int secondsLeft = Convert.ToInt32(tts.TotalSeconds);
		int minutesLeft = (int)(UnityEngine.Mathf.Floor(secondsLeft / 60.0f));
		secondsLeft -= minutesLeft * 60;
		// A warning is shown only outside battle with the PVP window in the stack; otherwise the
		// event has no visible effect.
		if (BattleInstance.S == null && WindowManager.IsInStack<PVPWindow>())
		{
			new Async().Wait(() => !WindowManager.IsOnTop<WarningMessageBox>() &&
			                       !WindowManager.IsOnTop<WaitWindow>() &&
			                       !UITransitionManager.IsAnimationInProgress).
				Do(() => {
					// Shade updates are turned on for the box, and the earlier value is restored
					// when its transition ends.
					bool bWasShadeUpdateDisabled = WindowManager.DisableShadeUpdate;
					WindowManager.DisableShadeUpdate = false;
					WarningMessageBox.TitleText = Localization.Instance.Get("Global.Warning");
					WarningMessageBox.DescriptionText =
						string.Format(Localization.Instance.Get("PvpWindow.ServerShutdown"),
							minutesLeft.ToString("N0"),
							secondsLeft.ToString("N0"));
					WarningMessageBox.AllowCancelButton = false;
					WarningMessageBox.OkButtonText = Localization.Instance.Get("Global.OK");
					WarningMessageBox.OkButtonClick = null;
					UITransitionManager.Instance.AnimationEndAction = () => { WindowManager.DisableShadeUpdate = bWasShadeUpdateDisabled; };
					UITransitionManager.Instance.StartTransition<WarningMessageBox>(true);
				}).Run();
		}
	}
	
	/// <summary>
	/// While registered, opponent search is marked unavailable. Unregistering or reconnecting
	/// clears the mark.
	/// </summary>
	private void OnPvpRegistered(PvpArenaPlayerRegisteredEvent ev)
	{
		IsOpponentSearchNotAvailable = true;
	}

	private void OnPvpUnregistered(PvpArenaPlayerUnregisteredEvent ev)
	{
		IsOpponentSearchNotAvailable = false;
	}

	private void OnPvpBattleStartedEvent(PvpArenaBattleStartedEvent ev)
	{
		// The avatar of the first enemy is requested before the battle type is checked, so an
		// empty Enemies list throws here.
		NetClient.NetSendPacket(new PvpArenaAvatarRequest
		{
			PlayertId = ev.Enemies[0].Record.PlayerId
		}, null, null);
		
		var bev = ev;
		CurrentBattleId = bev.BattleId;
		// Only duels are handled. Any other battle type resets the connection after
		// CurrentBattleId has been stored.
		if (bev.BattleType != netshared.BattleType.DUEL)
		{
			ResetConnection();
		}
		else
		{
			OnOpponentFound(bev.Enemies[0]);
		}
	}

	private void OnBattleFinished(PvpArenaBattleFinishedEvent ev)
	{
		// A finish for a different battle ID resets the connection and is otherwise ignored.
		if (CurrentBattleId != ev.BattleId)
		{
			ResetConnection();
			return;
		}
		if (!battleActuallyStarted)
		{
			return;
		}
		battleActuallyStarted = false;
		// Releases the input block set by BattleIsFinished.
		UIGlobal.BlockInput = false;
		ItemIDAndAmount[] itemsAmount = ev.Award;
		// A null award list counts as empty, so experience, honor and rating rewards are still
		// added.
		if (itemsAmount == null)
		{
			itemsAmount = new ItemIDAndAmount[]{};
		}
		var reward = new Rewards.MultipleRewards(itemsAmount.Select(ida => new Rewards.ItemReward(ida.ID, ida.Amount)).ToList<Rewards.Reward>());
		reward.Rewards.Add(new Rewards.ExperienceReward(ev.ExpAdded));
		reward.Rewards.Add(new Rewards.PvpHonorReward(ev.PointsAdded));
		reward.Rewards.Add(new Rewards.PvpRatingReward(ev.RatingAdded));
		reward.Claim(null,false,false,true);
		
		//Report battle log:
		this.PvpLog.ExpAdded = ev.ExpAdded;
		this.PvpLog.PointsAdded = ev.PointsAdded;
		this.PvpLog.RatingAdded = ev.RatingAdded;
		
		var sb = new StringBuilder();
		var sw = new StringWriter(sb);
		var js = new JsonSerializer();
		js.Converters.Add(new PvpLogFloatJsonConverter(2));
		js.Serialize(sw, this.PvpLog);
		
		SocialStats.S.ReportPvPLog(sb.ToString());
		
		//Notification to player
		PVPResultsWindow.FinishedEvent = ev;
		PVPResultsWindow.Reward = reward;

		UITransitionManager.Instance.StartTransition<PVPResultsWindow>(true);

		// After every window has closed, the PVP window reopens unless a hyper jump is being
		// prepared or performed. That reopen resets the grace ticker when its animation ends and
		// reloads all PvP data.
		new Async().Wait(() => !WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress).Do(() => {
			if (!PlayerContext.S.IsPrepareHyper && !PlayerContext.S.IsPerformingHyperSteps)
			{
				UITransitionManager.Instance.StartTransition<PVPWindow>(true, PVPWindow.Modes.PLAYER_STATS);
				UITransitionManager.Instance.AnimationEndAction = () => {
					PlayerContext.S.Pvp.GracefulExit();
				};
				FullPlayerInfoAndLadderUpdate();
			}
		}).Run();
	}

	private void OnBattleActuallyStartedEvent(PvpArenaBattleActuallyStartedEvent ev)
	{
		battleActuallyStarted = true;
	}

	private void ResetConnection()
	{
		if (NetClient != null)
		{
			NetClient.ResetConnection();
		}
	}

	/// <summary>
	/// Pumps the client when it exists, and ticks the grace period ticker every call even without a
	/// client.
	/// </summary>
	public void Update()
	{
		if (NetClient != null) {
			NetClient.Update();
		}
		gracePeriodTicker.tick();
	}

	int beforeAutoPvpWindowShowFramesCount;
#endregion

	// When player does not registered yet
	private PvpShipInfo GetStubShipInfo()
	{
		// Placeholder ship used when a player or opponent has no registered ship.
		return new PvpShipInfo
			{
				AbilityIDs = new int[] { 1702, 1706, 1707 },
				BeltAmounts = new int[] { 38, 31, 10, 2, 4, 4 },
				BeltIDs = new int[] { 2564, 3917, 2565, 5445, 515, 527 },
				EquipmentIDs = new int[] { 80, 395, 148, 144, 1185, 333, 2390, 6249 },
				ShipTemplateID = 2406
			};
	}

	public void GetPlayerRegisteredShip(PlayerId playerId, long battleId, Action<PvpShipInfo> callback)
	{
		// The reply is handled by OnHistBattleEnemyDetailsPacket, which opens the fitting screen
		// with the enemy's ship.
		NetClient.NetSendPacket(new PvpArenaHistBattleEnemyDetailsRequest
		{
			EnemyId = playerId,
			BattleId = -1
		}, null, null);
	}

	private void TimeoutReliableSwitch(float time, Pointer<bool> reliableSwitch, Action onTimedOut)
	{
		// After the delay, onTimedOut runs only if the switch is still false.
		new Async().Wait(time).Do(() =>
			{
				if (!reliableSwitch.Value)
				{
					onTimedOut();
				}
			}).Run();
	}

	#region Editor debug hook
	public void SimulateDisconnect()
	{
		if (NetClient != null)
		{
			// Passes true unless the client reported a wrong client version.
			NetClient.SimulateDisconnect(!IsErrorWrongClientVersion);
		}
	}
	#endregion
	
	#region Editor debug hook
	public void SendDebugCommand(string cmd, Action<string> responseCallback)
	{
		if (NetClient != null && NetClient.Connected)
		{
			// The reply is cast to UserAdminCommandResponsePacket and its text is handed to the
			// callback. Nothing is sent while disconnected.
			NetClient.NetSendPacket(
				new UserAdminCommandPacket
				{
					Command = cmd
				}, null, p => responseCallback(((UserAdminCommandResponsePacket)p).Response), null);
		}
	}
	#endregion

	/// <summary>
	/// This method is called when client loses connection with server inside battle.
	/// Current PVP Battle should be stoped.
	/// </summary>
	protected void OnDisconnectInsideBattle()
	{
		PvpBattleDisconnectRoutine();
	}

	private void OnPvpPrize(MyNetClient client, PrizeUnit e)
	{
		PlayerContext.S.ReputationSpecialPrize(e.PrizeCode);
	}

	Async battleScheduledAsync;
	/// <summary>
	/// Closes wait and matchmaking windows right away. After loading and hyper steps finish and one
	/// more frame passes, a running PvP battle is stopped. Back in free space, input is unblocked
	/// and a lost-connection warning appears if a battle was stopped, the player is still in a PvP
	/// condition, or the PVP window is on top.
	/// </summary>
	private void PvpBattleDisconnectRoutine()
	{
		if (WindowManager.IsOnTop<WaitWindow>())
		{
			WaitWindow.RemoveFromScene();
		}
		if (WindowManager.IsOnTop<PVPMatchMakingWindow>())
		{
			PVPMatchMakingWindow.RemoveFromScene();
		}
		if (battleScheduledAsync != null && battleScheduledAsync.IsRunning && !battleScheduledAsync.IsDisposed)
		{
			battleScheduledAsync.Dispose();
			battleScheduledAsync = null;
		}
		// While an earlier run has stopped a battle and not yet shown its warning, later
		// disconnects skip the chain.
		if (_disconnectRoutineFlag)
		{
			return;
		}
		new Async().
			Wait(() => !PlayerContext.S.IsLoading && !BattleModeController.Instance.IsAnimationInProgress && !PlayerContext.S.IsPerformingHyperSteps && !PlayerContext.S.IsPrepareHyper).
			WaitFrames(1).
			Do(()=> {
				if (BattleInstance.S != null && PlayerContext.S.IsPvpCondition)
				{
					BattleInstance.S.StopBattle(true);
					_disconnectRoutineFlag = true;
				}
			}).
			Wait(() => PlayerContext.S.CurrentScreen == GameScreen.FreeSpace && !BattleModeController.Instance.IsAnimationInProgress && !UITransitionManager.IsAnimationInProgress).
			Do(() => {
				if (UIGlobal.BlockInput)
				{
					UIGlobal.BlockInput = false;
				}

				if (_disconnectRoutineFlag || PlayerContext.S.IsPvpCondition || WindowManager.IsOnTop<PVPWindow>())
				{
					new Async().
						Wait(
						() =>
						!UITransitionManager.IsAnimationInProgress &&
						!BattleModeController.Instance.IsAnimationInProgress &&
						!WindowManager.IsOnTop<PVPResultsWindow>() &&
						(WindowManager.IsOnTop<WarningMessageBox>() || !UIGlobal.IsTopMostWindowOpened)).
						Do(() => {
							UIGlobal.AlterOrShowMessageBoxWithOkButton("Global.Warning", "PvpWindow.LostConnection");
							// Clearing the flag here lets the next disconnect run the full routine
							// again.
							_disconnectRoutineFlag = false;
						}).
						Run();
				}
				else
				{
					_disconnectRoutineFlag = false;
				}
			}).
			Run();
	}

	/// <summary>
	/// Same wait sequence as the disconnect routine, but no battle is stopped and no flag is used.
	/// The warning text comes from the system message key.
	/// </summary>
	private void ShowSystemMessageBox(SystemMessage sm)
	{
		if (WindowManager.IsOnTop<WaitWindow>())
		{
			WaitWindow.RemoveFromScene();
		}
		if (WindowManager.IsOnTop<PVPMatchMakingWindow>())
		{
			PVPMatchMakingWindow.RemoveFromScene();
		}
		new Async().
			Wait(() => !PlayerContext.S.IsLoading && !BattleModeController.Instance.IsAnimationInProgress && !PlayerContext.S.IsPerformingHyperSteps && !PlayerContext.S.IsPrepareHyper).
			WaitFrames(1).
			Wait(() => PlayerContext.S.CurrentScreen == GameScreen.FreeSpace && !BattleModeController.Instance.IsAnimationInProgress && !UITransitionManager.IsAnimationInProgress).
			Do(() => {
				if (UIGlobal.BlockInput)
				{
					UIGlobal.BlockInput = false;
				}

				if (PlayerContext.S.IsPvpCondition || WindowManager.IsOnTop<PVPWindow>())
				{
					new Async().
						Wait(
						() =>
						!UITransitionManager.IsAnimationInProgress &&
						!BattleModeController.Instance.IsAnimationInProgress &&
						!WindowManager.IsOnTop<PVPResultsWindow>() &&
						(WindowManager.IsOnTop<WarningMessageBox>() || !UIGlobal.IsTopMostWindowOpened)).
						Do(() => {
							UIGlobal.AlterOrShowMessageBoxWithOkButton("Global.Warning", GetSysMessageStringKey(sm));
						}).
						Run();
				}
			}).
			Run();
	}

	private string GetSysMessageStringKey(SystemMessage sm)
	{
		// Every system message maps to the same internal error key.
		return "PvpWindow.InternalError";
	}
	
	public void UpdateFbAvatar()
	{
		// The photo callback ignores null or empty bytes, and also returns when the player
		// context, record or client is missing. Otherwise it stores the photo locally and uploads
		// it only when its MurmurHash2 differs from the record's AvatarCrc.
		FacebookPlugin.S.RequestPhoto(bytes =>
		{
			if (bytes == null || PlayerContext.S == null || Record == null || NetClient == null)
			{
				return;
			}
			if (bytes.Length == 0)
			{
				return;
			}
			PlayerContext.S.FbAvatar = bytes;
			var crc = Useful.MurmurHash2(bytes, bytes.Length);
			if (crc != Record.AvatarCrc)
			{
				NetClient.NetSendPacket(new PvpArenaAvatarUpdate
				{
					AvatarCrc = crc,
					Avatar = bytes
				}, null, null);
			}
		});
	}
}
