/*
 * Drives a searching / opponent-found screen from the opponent field. Awake subscribes to
 * OpponentFound, shows the searching layout and only then registers, so a pairing reported during
 * registration is not overwritten. Found opponents fill the labels and reveal fight and next.
 * Fight closes this window and then the arena window before the battle starts, and cancelling
 * refuses or withdraws depending on whether an opponent is paired. OnDestroy unsubscribes and
 * clears Instance.
 */
using netshared;
using UnityEngine;

/// <summary>
/// Opponent search: opening it registers the player in the arena queue. When the server pairs an
/// opponent, its name, level and rank are shown and the player can fight, ask for the next
/// opponent or cancel the search.
/// </summary>
public class PVPMatchMakingWindow : MonoBehaviour
{
	public UIComplexImageButton CloseButton;
	public UIComplexImageButton FightButton;
	public UIComplexImageButton NextButton;
	public UILabel HeaderLabel;
	public UILabel OpponentNameLabel;
	public UILabel OpponentLevelLabel;
	public UILabel OpponentRankLabel;
	public GameObject EffectPlaceholder;
	public UITexture Shade;

	/// <summary>
	/// Null while searching, and set while a paired opponent awaits a decision; it picks the cancel
	/// request and gates fighting.
	/// </summary>
	private PvpArenaBattlePlayer opponent;

	public static PVPMatchMakingWindow Instance { get; private set; }

	public static UITexture WindowShade
	{
		get { return Instance != null ? Instance.Shade : null; }
	}

	public static void AddToScene()
	{
		if (Instance != null)
		{
			return;
		}

		Instance = WindowManager.PushWindow<PVPMatchMakingWindow>(UIPaths.PVPWindowPrefabs + "PVPMatchMakingWindow", WindowManager.ShowFlags.Modal);
	}

	public static void RemoveFromScene()
	{
		if (!WindowManager.IsOnTop<PVPMatchMakingWindow>())
		{
			return;
		}

		WindowManager.PopWindow<PVPMatchMakingWindow>();
	}

	/// <summary>
	/// Requires an open window; it behaves like the close button.
	/// </summary>
	public static void ProcessBackButton()
	{
		Instance.cancelSearch();
	}

	private void Awake()
	{
		CloseButton.onClick = onCloseButtonClick;
		FightButton.onClick = onFightButtonClick;
		NextButton.onClick = onNextButtonClick;

		FightButton.SetText(Localization.Instance.Get("PVPWindow.Fight"));
		NextButton.SetText(Localization.Instance.Get("PVPWindow.NextOpponent"));

		if (EffectPlaceholder != null)
		{
			UITools.SpawnUIEffect("Prefabs/FX/Interface/FX_PVP_SearchIndicator", EffectPlaceholder);
		}

		PlayerContext.S.Pvp.OpponentFound += onOpponentFound;
		showSearching();
		PlayerContext.S.Pvp.Register();

		UIAnchor anchor = GetComponentInChildren<UIAnchor>();
		anchor.UpdateAndDeactivate();
		UITools.ScaleShade(Shade);
	}

	private void OnDestroy()
	{
		// Guarded because the player context or its PvP part may already be gone during teardown.
		if (PlayerContext.S != null && PlayerContext.S.Pvp != null)
		{
			PlayerContext.S.Pvp.OpponentFound -= onOpponentFound;
		}
		Instance = null;
	}

	private void showSearching()
	{
		// Clearing the opponent here makes a later cancel withdraw the search instead of refusing.
		opponent = null;
		HeaderLabel.text = Localization.Instance.Get("PVPWindow.SearchingOpponent");
		OpponentNameLabel.text = string.Empty;
		OpponentLevelLabel.text = string.Empty;
		OpponentRankLabel.text = string.Empty;
		FightButton.Visible = false;
		NextButton.Visible = false;
		if (EffectPlaceholder != null)
		{
			EffectPlaceholder.SetActiveRecursively(true);
		}
	}

	private void onOpponentFound(PvpArenaBattlePlayer battlePlayer)
	{
		opponent = battlePlayer;
		HeaderLabel.text = Localization.Instance.Get("PVPWindow.OpponentFound");
		OpponentNameLabel.text = battlePlayer.Record.Name;
		OpponentLevelLabel.text = battlePlayer.Record.Level.ToString();
		OpponentRankLabel.text = ReputationManager.DeterminePvpRank(battlePlayer.Record.Points);
		FightButton.Visible = true;
		NextButton.Visible = true;
		if (EffectPlaceholder != null)
		{
			EffectPlaceholder.SetActiveRecursively(false);
		}
	}

	private void onFightButtonClick(UIComplexImageButton button)
	{
		if (opponent == null)
		{
			return;
		}

		// Copied into a local so the callbacks keep the opponent even if the field is cleared
		// before they run.
		PvpArenaBattlePlayer battlePlayer = opponent;
		// The arena window under this one closes too; the battle starts in free space once it has gone.
		UITransitionManager.Instance.AnimationEndAction = () =>
		{
			// Replaces the outer action before the arena window's close starts, so the battle
			// starts only after that second animation ends.
			UITransitionManager.Instance.AnimationEndAction = () => PlayerContext.S.Pvp.StartBattle(battlePlayer);
			UITransitionManager.Instance.StartTransition<PVPWindow>(false);
		};
		UITransitionManager.Instance.StartTransition<PVPMatchMakingWindow>(false);
	}

	private void onNextButtonClick(UIComplexImageButton button)
	{
		// The opponent is dropped before asking for the next one; the next OpponentFound fills the
		// labels again.
		showSearching();
		PlayerContext.S.Pvp.SearchNextOpponnent();
	}

	private void onCloseButtonClick(UIComplexImageButton button)
	{
		cancelSearch();
	}

	/// <summary>
	/// A paired opponent is refused, otherwise the queue registration is withdrawn.
	/// </summary>
	private void cancelSearch()
	{
		if (opponent != null)
		{
			PlayerContext.S.Pvp.RefuseToFightWithOpponent();
		}
		else
		{
			PlayerContext.S.Pvp.CancelOpponentSearch();
		}
		opponent = null;
		UITransitionManager.Instance.StartTransition<PVPMatchMakingWindow>(false);
	}
}
