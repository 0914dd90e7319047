using System;
using System.Collections.Generic;
using netshared;
using UnityEngine;

/// <summary>
/// The PvP arena screen: the player's arena record, and a list that shows either the last battles,
/// the tournament table or the top players. The store and hangar tabs open the fitting window in
/// PvP mode. The action button starts the opponent search.
/// </summary>
public class PVPWindow : MonoBehaviour
{
	public enum Modes
	{
		PLAYER_STATS,
		TOURNAMENT,
		TOP_PLAYERS,
		STORE,
		HANGAR
	}

	public UIComplexImageButton CloseButton;
	public UIComplexImageButton ActionButton;
	public UICheckedImageButton PlayerStatsCategoryButton;
	public UICheckedImageButton TournamentCategoryButton;
	public UICheckedImageButton TopPlayersCategoryButton;
	public UICheckedImageButton StoreCategoryButton;
	public UICheckedImageButton HangarCategoryButton;
	public UIVirtualList PlayersList;
	public UILabel HeaderLabel;
	public UILabel PlayerNameLabel;
	public UILabel PlayerLevelLabel;
	public UILabel PlayerRankLabel;
	public UILabel HonorLabel;
	public UILabel RatingLabel;
	public UILabel BattlesLabel;
	public UILabel PlaceLabel;
	public UILabel TournamentTimerLabel;
	public UITexture Shade;

	private static Modes requestedMode = Modes.PLAYER_STATS;
	private bool bModeUpdate;

	public static PVPWindow Instance { get; private set; }

	public static UITexture WindowShade
	{
		get { return Instance != null ? Instance.Shade : null; }
	}

	/// <summary>
	/// Setting a list mode brings the window up (it is added when it is not on top) and shows that
	/// list; the store and hangar modes close it and open the fitting window in PvP mode instead.
	/// </summary>
	public static Modes RequestedMode
	{
		get { return requestedMode; }
		set
		{
			requestedMode = value;
			if (value == Modes.STORE || value == Modes.HANGAR)
			{
				if (WindowManager.IsOnTop<PVPWindow>())
				{
					RemoveFromScene();
				}
				FittingModeControler.AddToScene(false);
				FittingModeControler.Instance.PVPMode = true;
				FittingModeControler.Instance.RequestedMode = value == Modes.STORE ? FittingModeControler.FittingModes.STORE : FittingModeControler.FittingModes.HANGAR;
				return;
			}

			if (!WindowManager.IsOnTop<PVPWindow>())
			{
				AddToScene();
			}
			Instance.updateMode();
			UIGlobalMenu.Instance.UpdateMenu(null);
			UIGlobal.OnWindowOpened(Instance);
		}
	}

	public static void AddToScene()
	{
		if (Instance != null)
		{
			return;
		}

		Instance = WindowManager.PushWindow<PVPWindow>(UIPaths.PVPWindowPrefabs + "PVPWindow", WindowManager.ShowFlags.Fullscreen);
	}

	public static void RemoveFromScene()
	{
		if (!WindowManager.IsOnTop<PVPWindow>())
		{
			return;
		}

		WindowManager.PopWindow<PVPWindow>();
	}

	public static void ProcessBackButton()
	{
		Instance.closeWindow();
	}

	private void Awake()
	{
		CloseButton.onClick = onCloseButtonClick;
		ActionButton.onClick = onActionButtonClick;
		PlayerStatsCategoryButton.onCheck = onCategoryButtonCheck;
		TournamentCategoryButton.onCheck = onCategoryButtonCheck;
		TopPlayersCategoryButton.onCheck = onCategoryButtonCheck;
		StoreCategoryButton.onCheck = onCategoryButtonCheck;
		HangarCategoryButton.onCheck = onCategoryButtonCheck;

		HeaderLabel.text = Localization.Instance.Get("PVPWindow.Title");
		ActionButton.SetText(Localization.Instance.Get("PVPWindow.FindOpponent"));
		PlayerStatsCategoryButton.SetText(Localization.Instance.Get("PVPWindow.PlayerStats"));
		TournamentCategoryButton.SetText(Localization.Instance.Get("PVPWindow.Tournament"));
		TopPlayersCategoryButton.SetText(Localization.Instance.Get("PVPWindow.TopPlayers"));
		Shop pvpShop = TradeManager.S.PVPShop;
		StoreCategoryButton.SetText(pvpShop != null ? pvpShop.I.Name : Localization.Instance.Get("Store.Title"));
		HangarStaticInfo pvpHangar = Data.EditorParsedData.S.Hangars[TradeSettings.S.PVPHangarID];
		HangarCategoryButton.SetText(pvpHangar != null ? pvpHangar.Name : string.Empty);

		GameObject listItemPrefab = (GameObject)Resources.Load(UIPaths.PVPWindowPrefabs + "PVPListItem", typeof(GameObject));
		PlayersList.Initialize(listItemPrefab, 8);

		UIAnchor anchor = GetComponentInChildren<UIAnchor>();
		anchor.UpdateAndDeactivate();
		UITools.ScaleShade(Shade);

		UpdatePlayerInfo();

		// Until the player info and both tables have arrived the wait window covers this one;
		// PvpManager hides it again through HideGeneralWaitWindow.
		if (PlayerContext.S.Pvp != null && !PlayerContext.S.Pvp.IsInitialDataAvailable)
		{
			UITransitionManager.Instance.StartTransition<WaitWindow>(true);
		}
	}

	private void Update()
	{
		updateTournamentTimer();
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	/// <summary>
	/// Closes the wait window that covers this one while data is loading; bInstant removes it
	/// without the closing transition.
	/// </summary>
	public void HideGeneralWaitWindow(bool bInstant = false)
	{
		if (WindowManager.IsOnTop<WaitWindow>())
		{
			if (bInstant)
			{
				WaitWindow.RemoveFromScene();
			}
			else
			{
				UITransitionManager.Instance.StartTransition<WaitWindow>(false);
			}
		}
		UpdatePlayerInfo();
		UpdatePlayersList();
	}

	/// <summary>
	/// The player's arena record: rank from the honor points, honor, rating, wins and losses, and
	/// the place in the current list.
	/// </summary>
	public void UpdatePlayerInfo()
	{
		PvpManager pvp = PlayerContext.S.Pvp;
		PvpArenaPlayerRecord record = pvp != null ? pvp.Record : null;

		PlayerNameLabel.text = record != null ? record.Name : PlayerContext.S.PlayerName;
		PlayerLevelLabel.text = record != null ? record.Level.ToString() : PlayerContext.S.Level.ToString();
		PlayerRankLabel.text = ReputationManager.DeterminePvpRank(record != null ? record.Points : 0);
		HonorLabel.text = record != null ? record.Points.ToString() : "0";
		RatingLabel.text = record != null ? record.Rating.ToString() : "0";
		BattlesLabel.text = record != null ? record.WonCount + "/" + record.LostCount : "0/0";

		int place = 0;
		if (pvp != null)
		{
			place = requestedMode == Modes.TOURNAMENT ? pvp.TournamentPlayerPlace : pvp.RatingPlayerPlace;
		}
		PlaceLabel.text = place > 0 ? place.ToString() : "-";

		ActionButton.Clickable = pvp != null && pvp.Connected && !pvp.IsOpponentSearchNotAvailable;
		updateTournamentTimer();
	}

	/// <summary>
	/// Refills the list for the current mode: the last battles with their result, or the
	/// tournament or rating table with places counted from 1.
	/// </summary>
	public void UpdatePlayersList()
	{
		PvpManager pvp = PlayerContext.S.Pvp;

		PlayersList.Lock();
		PlayersList.ClearAll();
		PlayersList.ResetScrolling();

		if (pvp != null)
		{
			if (requestedMode == Modes.PLAYER_STATS)
			{
				List<PvpArenaBattleRecord> battles = pvp.LastBattles;
				for (int i = 0; battles != null && i < battles.Count; i++)
				{
					PvpArenaBattleRecord battle = battles[i];
					if (battle.EnemyRecord == null)
					{
						continue;
					}
					UIPVPListItemData data = new UIPVPListItemData();
					data.ID = battle;
					data.Mode = Modes.PLAYER_STATS;
					data.Record = battle.EnemyRecord.PlayerRecord;
					data.BattleId = battle.BattleId;
					data.BattleResult = battle.BattleResult;
					data.IsOddRow = i % 2 == 1;
					PlayersList.Add(data);
				}
			}
			else
			{
				List<PvpArenaRatingTableEntry> table = requestedMode == Modes.TOURNAMENT ? pvp.TournamentTable : pvp.RatingTable;
				for (int i = 0; table != null && i < table.Count; i++)
				{
					UIPVPListItemData data = new UIPVPListItemData();
					data.ID = table[i];
					data.Mode = requestedMode;
					data.Record = table[i].PlayerRecord;
					data.Place = (i + 1).ToString();
					data.IsOddRow = i % 2 == 1;
					PlayersList.Add(data);
				}
			}
		}

		PlayersList.Unlock();
	}

	/// <summary>
	/// Opens the opponent's registered ship in the fitting window; the wait window covers the
	/// request until PvpManager receives the details.
	/// </summary>
	public void OnInfoButtonClick(PvpArenaPlayerRecord record)
	{
		if (record == null || PlayerContext.S.Pvp == null || !PlayerContext.S.Pvp.Connected)
		{
			return;
		}

		UITransitionManager.Instance.StartTransition<WaitWindow>(true);
		PlayerContext.S.Pvp.GetPlayerRegisteredShip(record.PlayerId, -1, null);
	}

	private void updateMode()
	{
		bModeUpdate = true;
		PlayerStatsCategoryButton.Checked = requestedMode == Modes.PLAYER_STATS;
		TournamentCategoryButton.Checked = requestedMode == Modes.TOURNAMENT;
		TopPlayersCategoryButton.Checked = requestedMode == Modes.TOP_PLAYERS;
		StoreCategoryButton.Checked = false;
		HangarCategoryButton.Checked = false;
		PlayerStatsCategoryButton.skipAnimation();
		TournamentCategoryButton.skipAnimation();
		TopPlayersCategoryButton.skipAnimation();
		StoreCategoryButton.skipAnimation();
		HangarCategoryButton.skipAnimation();
		bModeUpdate = false;

		TournamentTimerLabel.Visible = requestedMode == Modes.TOURNAMENT;
		UpdatePlayerInfo();
		UpdatePlayersList();
	}

	private void updateTournamentTimer()
	{
		PvpManager pvp = PlayerContext.S.Pvp;
		if (pvp == null || !pvp.IsTournamentActive || !pvp.TournamentFinishTime.HasValue)
		{
			TournamentTimerLabel.text = string.Empty;
			return;
		}

		TimeSpan timeLeft = pvp.TournamentFinishTime.Value - DateTime.UtcNow;
		if (timeLeft < TimeSpan.Zero)
		{
			timeLeft = TimeSpan.Zero;
		}
		TournamentTimerLabel.text = UITools.BuildRemainingActionTime(timeLeft, false);
	}

	private void onCategoryButtonCheck(UICheckedImageButton button, bool bUserInput)
	{
		if (bModeUpdate || !button.Checked || !bUserInput)
		{
			return;
		}

		if (button == PlayerStatsCategoryButton)
		{
			RequestedMode = Modes.PLAYER_STATS;
		}
		else if (button == TournamentCategoryButton)
		{
			RequestedMode = Modes.TOURNAMENT;
		}
		else if (button == TopPlayersCategoryButton)
		{
			RequestedMode = Modes.TOP_PLAYERS;
		}
		else if (button == StoreCategoryButton)
		{
			RequestedMode = Modes.STORE;
		}
		else if (button == HangarCategoryButton)
		{
			RequestedMode = Modes.HANGAR;
		}
	}

	/// <summary>
	/// Registers for a duel and opens the matchmaking window over this one.
	/// </summary>
	private void onActionButtonClick(UIComplexImageButton button)
	{
		PvpManager pvp = PlayerContext.S.Pvp;
		if (pvp == null || !pvp.Connected || pvp.IsOpponentSearchNotAvailable)
		{
			return;
		}

		UITransitionManager.Instance.StartTransition<PVPMatchMakingWindow>(true);
	}

	private void onCloseButtonClick(UIComplexImageButton button)
	{
		closeWindow();
	}

	/// <summary>
	/// Closes as the global menu's PvP button does.
	/// </summary>
	private void closeWindow()
	{
		UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
		UITransitionManager.Instance.StartTransition<PVPWindow>(false);
	}
}
