/*
 * Runs one mining encounter against a free-space asteroid as a timing minigame. Init swaps the
 * free-space asteroid and player for mining components, picks one mineral for the whole encounter
 * and locks input. OnMiningUIActivated then calls SetupNewPhase, which builds a ScannerBar and
 * unlocks taps once the intro animation ends. Each tap in OnAsteroidClick either hits, which
 * raises scansCompleted and drops a growing batch of fragments, or misses and ends the run; a zone
 * that shrinks to 0.1 also ends it. StopMining waits until the fragments are gone, caps quest
 * rewards and gives control back to free space, while the static S holds the live instance between
 * Init and OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Array = System.Array;
using UnityEngine;

public class MiningInstance : MonoBehaviour
{
    /// <summary>
    /// Seconds of wait after each fragment is spawned in DropGatheredMinerals, so a batch comes out
    /// one by one rather than all at once.
    /// </summary>
    public const float FragmentDropDelay = 0.25f;

	/// <summary>
	/// Per-encounter snapshot of a gather quest that targets this asteroid; AlreadyMined is the
	/// quest count taken at Init, and StopMining uses it to cap the reward to what the quest still
	/// needs.
	/// </summary>
	private class QuestMineralInfo
	{
		public Events.TaskStaticInfos.GatherItemsTrait ItemsTrait;
		public int AlreadyMined;
	}

    /// <summary>
    /// Upper bound on rounds in GetMineralToList before it gives up and returns the default
    /// mineral.
    /// </summary>
    private const int DropMonteCarloMaxTries = 100;

	private Async autoGatherOperation;
	private Async timerBlinking;
	private Async mineralLabelAnimation;
	private List<QuestMineralInfo> questDrops;
	private bool shouldStopOnNoFragments = false;
    private List<MonoBehaviorShimInterface> allCameraObjects;
    private GameObject prefabMineral;
    /// <summary>
    /// Set in Init and cleared in OnDestroy; static callers such as OnMiningUIActivated and
    /// MiningShip reach the live encounter through it.
    /// </summary>
    public static MiningInstance S { get; private set; }

	public MiningAsteroid Asteroid { get; private set; }
	public MiningShip PlayerShip { get; set; }
    public ScannerBar scannerBar;
	public bool IsAsteroidDead { get; private set; }
	/// <summary>
	/// Acts as the tap lock: while it is true OnAsteroidClick ignores input. Init, each tap and a
	/// stop set it, and only the end of the intro or hit animation clears it.
	/// </summary>
	public bool MadePhaseMove { get; set; }
	public bool HasUsedConsumable { get; set; }
	public bool FirstFragmentMined { get; set; }
	public Rewards.MultipleRewards Reward { get; private set; }
	public List<MiningFragment> Fragments { get; private set; }
	public bool TutorialIsScannerInCentralPartOfZone
	{
		get { return scannerBar != null && scannerBar.TutorialIsScannerInCentralPartOfZone; }
	}
	public bool DidMineOnce { get { return scansCompleted > 0; } }
    /// <summary>
    /// Called when the mining UI comes up, and does nothing if no encounter is live. It fires a
    /// cosmetic shot at the asteroid with zero values and an empty action, then starts the first
    /// phase.
    /// </summary>
    public static void OnMiningUIActivated()
    {
        if (S != null)
        {
			BattleModeController.Instance.View.BattleModeLabel.text = string.Empty;
			PlayerContext.S.VisualShip.ShootAsteroid(S.Asteroid, 0, 0, new BattleActions.ManualAction("Mining effect hit", delegate () { }), 0f, 0f);
			S.SetupNewPhase();
		}
	}

	/// <summary>
	/// Must run before OnMiningUIActivated, because it sets S and the mineral that SetupNewPhase
	/// reads. The free-space asteroid and player are disabled rather than destroyed, because
	/// StopMining enables them again and reuses them afterwards.
	/// </summary>
	public void Init(FreeSpaceAsteroid fs_ast)
	{
        S = this;
        isStopMining = false;
		paramAsteroid = fs_ast.Param;
		Fragments = new List<MiningFragment>();
		PlayerContext.S.CurrentMiningAsteroid = fs_ast;

        allCameraObjects = new List<MonoBehaviorShimInterface>();

		GameObject asteroidGameObject = fs_ast.gameObject;
		fs_ast.enabled = false;
		fs_ast.IsClickable = false;
		MiningAsteroid newAsteroid = asteroidGameObject.AddShimComponent<MiningAsteroid>();
		newAsteroid.Init(fs_ast);
        allCameraObjects.Add(newAsteroid);
        Asteroid = newAsteroid;

		GameObject shipGameObject = PlayerContext.S.FreeSpacePlayer.gameObject;
		PlayerContext.S.FreeSpacePlayer.enabled = false;
		PlayerContext.S.FreeSpacePlayer.DisableGestures();
		MiningShip minigShip = shipGameObject.AddShimComponent<MiningShip>();
		PlayerContext.S.MiningShip = minigShip;
		minigShip.Init(PlayerContext.S, PlayerContext.S.FreeSpacePlayer, newAsteroid);
		PlayerContext.S.RecreateVisualShip(minigShip, isMining: true);
		PlayerShip = minigShip;
		
		ActionScreenCamera.S.Target = newAsteroid;
		ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.TargetObject;

		PlayerContext.S.DefenceBelt.WasUsedOnCurrentPhase = false;

		FlyingNumbers.Instance.Preload();
		Reward = new Rewards.MultipleRewards();
		BattleModeController.Instance.View.TimerLabel.text = string.Empty;
		BattleModeController.Instance.View.BattleModeLabel.text = string.Empty;
		// Flattens every drop table ID from the asteroid's DropTableReward entries; these tables
		// are the fallback when no quest mineral wins its roll.
		var possibleMineralDrops = Asteroid.Reward.Rewards.OfType<Rewards.DropTableReward>().SelectMany(a => a.DropTableIDs).ToList();
		questDrops = new List<QuestMineralInfo>();
		foreach (var task in EventsManager.S.GetQuestItemsRelatedTasks)
		{
			// Only tasks whose asteroid list contains this template are kept. The casts below
			// assume such a task also has a GatherItemsTrait and is a CountTaskProgress; otherwise
			// they throw InvalidCastException.
			var a = task.I as IHasTrait<Events.TaskStaticInfos.AsteroidsTrait>;
			if (a == null || !a.Trait.AsteroidTemplateIDs.Contains(Asteroid.TemplateID))
				continue;
			questDrops.Add(new QuestMineralInfo
			{
				ItemsTrait = ((IHasTrait<Events.TaskStaticInfos.GatherItemsTrait>)task.I).Trait,
				AlreadyMined = ((Events.CountTaskProgress)task).Count,
			});
		}
		mineralItemID = GetMineralToList(possibleMineralDrops, questDrops);

		// With auto-gather on, every 0.5 s of game time the first fragment not yet caught starts
		// pulling, until StopMining disposes the operation.
		if (PlayerContext.S.Ship.AutoGatherMining)
			autoGatherOperation = new Async().
				Repeat(() => new Async().WaitGameTime(0.5f).Do(AutoGather), () => true).Run();

		// Keeps taps locked until the intro animation started by SetupNewPhase finishes.
		MadePhaseMove = true;

		BattleModeController.Instance.View.TimerLabel.Visible = false;
		BattleModeController.Instance.View.MiningIndicator.ActivePhaseIndex = 0;
		BattleModeController.Instance.View.MiningIndicator.HideIndicator = true;
		BattleModeController.Instance.View.MiningIndicator.HidePhases = true;
		BattleModeController.Instance.View.MineralLabel.text = string.Empty;
		// Loads the model for the chosen mineral once here; DropGatheredMinerals reuses it for
		// every fragment.
		var mineral = (Items.Minerals)ItemUtility.ItemReferences[mineralItemID];
		prefabMineral = Resources.Load(mineral.GraphicsModel) as GameObject;

		foreach(var phase in BattleModeController.Instance.View.MiningIndicator.PhasesList)
		{
			phase.Icon = mineral.Icon;
		}
		((MiningStats)PlayerContext.S.LastBattleOrMiningStats).MineralID = mineralItemID;
		// The label shows what the next hit yields, ceil((scansCompleted + 1) * MiningPower); at
		// the start with MiningPower 1.5 that is ceil(1.5) = 2, shown as 2x.
		ShowMineralLabelText((Mathf.CeilToInt((scansCompleted + 1) * PlayerContext.S.Ship.MiningPower)) + "x " +
							 ItemUtility.ItemReferences[mineralItemID].Name , false);
		// Counts PlasmaDrill stacks, not items; StopMining compares against this count to see
		// whether the last stack ran out during this encounter.
		cachedLensesVolume = PlayerContext.S.Inventory.GetStacksOfType(ItemType.PlasmaDrill).ToArray().Length;
	}

	void OnDestroy ()
	{
		S = null;
	}

	/// <summary>
	/// Starts at most one fragment pulling per call; fragments already caught are skipped, and an
	/// empty list does nothing.
	/// </summary>
	private void AutoGather()
	{
		var firstNotPulling = Fragments.Where(a => !a.WasCatched).FirstOrDefault();
		if (firstNotPulling != null)
			firstNotPulling.StartPulling();
	}

	private int mineralItemID;

	/// <summary>
	/// Each round, every quest mineral rolls its DropProbability on its own, and if any pass one of
	/// them is picked at random, so quest minerals take precedence over the tables. Otherwise the
	/// drop tables are rolled, and a non-empty result gives a random item's ID. After 100 rounds
	/// with no result it logs an error and returns the default mineral. The questDrops parameter
	/// hides the field of the same name.
	/// </summary>
	int GetMineralToList (List<int> dropTables, List<QuestMineralInfo> questDrops)
	{
		for (int i = 0; i < DropMonteCarloMaxTries; i++)
		{
			var instantDrop = questDrops.Where(a => UnityEngine.Random.value < a.ItemsTrait.DropProbability).Select(a => new ItemIDAndAmount(a.ItemsTrait.ItemTemplateID, 1)).ToArray();
			if (instantDrop.Length > 0)
			{
				return instantDrop.Random().ID;
			}
			var rand = DropsManager.S.DropFromTables(dropTables, this, 0).ToList();
			if (rand.Count > 0)
				return rand.Random().ID;
		}
		Log.PrintError("Can't find minerals for drop in asteroid: " + Asteroid.TemplateID);
		return ItemUtility.DefaultMineralID; //if nothing
	}

    private int scansCompleted;
    private bool isAnimationPlaying;

	/// <summary>
	/// The scanner is frozen while the hit, miss or intro animation plays. The stop check requires
	/// the indicator to be visible, and setting HideIndicator to true stops it from firing again on
	/// the next frame.
	/// </summary>
	void Update()
	{
		if (scannerBar != null && !isAnimationPlaying)
			scannerBar.Update();
		if (scannerBar != null && scannerBar.ZoneWidth <= 0.1f && !BattleModeController.Instance.View.MiningIndicator.HideIndicator)
		{
			MadePhaseMove = true;
			BattleModeController.Instance.View.MiningIndicator.HideIndicator = true;
			BattleModeController.Instance.View.MineralLabel.Visible = false;
			StopMining();
		}
	}

    /// <summary>
    /// Guarded by isStopMining, so repeat calls return at once; a miss, a collapsed zone and the
    /// ship's death all call it. Teardown waits until Fragments is empty and then 1.5 s more of
    /// game time, so dropped fragments can finish before the mining components are destroyed.
    /// </summary>
    public void StopMining()
    {
        if (isStopMining) return;
        isStopMining = true;
        MadePhaseMove = true;
        PlayerContext.S.VisualShip.StopShootingAndClearEffects();

        dieAsteroid();
        PlayerContext.S.CurrentMiningAsteroid.Visual.SetActiveRecursively(false);
        BattleModeController.Instance.View.MiningIndicator.Visible = false;

        new Async().WaitGameTime(2f).Do(() =>
        {
            BattleModeController.Instance.View.BattleModeLabel.text = string.Empty;
        }).Run();

        new Async().Wait(() => Fragments.Count == 0).Do(() =>
        {
            new Async().WaitGameTime(1.5f).Do(() =>
            {
                // Cancels a pending fail-label hide so it does not run after this instance is
                // gone.
                if(failMessageHideAsync != null){
                    failMessageHideAsync.Dispose();
                    failMessageHideAsync = null;
                }
                PlayerContext.S.FreeSpacePlayer.enabled = true;
                PlayerContext.S.FreeSpacePlayer.EnableGestures();
                PlayerContext.S.RecreateVisualShip(PlayerContext.S.FreeSpacePlayer);
                PlayerContext.S.FreeSpacePlayer.SyncNavigationAfterBattle(PlayerContext.S.MiningShip);

                // Destroys only the mining shim behaviours; the shared GameObjects stay, and the
                // re-enabled free-space components take over.
                Destroy(Asteroid.ShimMonoBehavior);
                Destroy(PlayerShip.ShimMonoBehavior);
                ActionScreenCamera.S.TrackObjects.Clear();
                ActionScreenCamera.S.Target = PlayerContext.S.FreeSpacePlayer;
                ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.TargetObjectForward;
                PlayerContext.S.CurrentMiningAsteroid.Hide();
				if (SoundManager.instance)
					SoundManager.instance.stopMusic();
                PlayerContext.S.MiningShip = null;
				// Caps each quest item's reward to what the quest still needs: with quest Amount
				// 10, AlreadyMined 7 and 5 mined, the reward becomes 3. SingleOrDefault expects at
				// most one reward per template ID.
				IEnumerable<Rewards.ItemReward> rewards = RewardUtility.GetItems(Reward);
				foreach (var qinfo in questDrops)
				{
					var rew = rewards.SingleOrDefault(a => a.ItemTemplateID == qinfo.ItemsTrait.ItemTemplateID);
					if (rew != null)
					{
						rew.Amount = Math.Min(rew.Amount, qinfo.ItemsTrait.Amount - qinfo.AlreadyMined);
					}
				}
				foreach (var itemReward in rewards)
					PlayerContext.S.Events.ExtractMinerals(MiningInstance.S.Asteroid.TemplateID, itemReward.ItemTemplateID, itemReward.Amount);//extract minerals notify other Events

                FreeSpaceLevel.S.TransitionOutOfMining(Reward);
				if (autoGatherOperation != null)
					autoGatherOperation.Dispose();
				// Destroying this component triggers OnDestroy, which clears S.
				Destroy(this);
            }).Run();
        }).Run();

        // The minishop is flagged only when the stack count is zero now and was not zero at Init,
        // that is, when it ran out during this encounter.
        var lensesVolume = PlayerContext.S.Inventory.GetStacksOfType(ItemType.PlasmaDrill).ToArray().Length;

        if (lensesVolume == 0 && lensesVolume != cachedLensesVolume)
        {
            //if drill finished show Minishop with lenses
            PlayerContext.S.IsNeedLensMinishop = true;
        }
    }

    /// <summary>
    /// Starts a phase with a new ScannerBar and the scan count back at zero. UpdateAll takes one
    /// width step and places the zone at random before the intro animation starts. The new bar
    /// starts with both multipliers at 1, and ship values reach it only when ShipParametersChanged
    /// is called.
    /// </summary>
    private void SetupNewPhase()
    {
        BattleModeController.Instance.View.MiningIndicator.HideIndicator = false;
        BattleModeController.Instance.View.MiningIndicator.ActivePhaseIndex = 0;

        MiningSettings.Range zone = MiningSettings.S.GetZoneWidth(mineralItemID);
        MiningSettings.Range scanSpeed = MiningSettings.S.GetScannerSpeed(mineralItemID);
        scannerBar = new ScannerBar(zone.Initial, zone.Step, 1, scanSpeed.Initial, scanSpeed.Step);
        scansCompleted = 0;
        timeLeft = MiningSettings.S.TurnDuration;

        BattleModeController.Instance.View.MiningIndicator.HideIndicatorDash = true;
        scannerBar.UpdateAll();
        isAnimationPlaying = true;
        BattleModeController.Instance.View.MiningIndicator.PlayMineralAnimation( onMineralAnimationEnd , true);

    }

    float timeLeft;
    private bool isStopMining;
    private AsteroidParam paramAsteroid;

    /// <summary>
    /// Returns false when the tap is ignored: a move is already made or an animation is pending, or
    /// the game is paused outside tutorial mode. Otherwise it locks input and decides hit or miss
    /// from the HUD's intersection test.
    /// </summary>
    public bool OnAsteroidClick()
    {
        if (MadePhaseMove || (PlayerContext.S.IsPaused && !TutorialController.TutorialMode)) 
            return false;

        MadePhaseMove = true;
        isAnimationPlaying = true;
        SoundManager.instance.PlayAudioUI(UISoundPreset.S.MineralTap);

        if (!scannerBar.IsScannerInZone)
        {
            ShowMineralLabelText(Localization.Instance.Get("Mining.FailAtHit"), true);
            failMessageHideAsync = new Async().Wait(2f).Do(() =>
            {
                HideMineralLabelText();
            }).Run();

            BattleModeController.Instance.View.MiningIndicator.HideIndicatorDash = true;
            // A miss costs drill durability only when it is the first tap of the phase, before any
            // hit.
            if (scansCompleted == 0)
                PlayerContext.S.Ship.MiningMissesLeftTillDrillBreaks--;
            BattleModeController.Instance.View.MiningIndicator.PlayMissAnimation(onMissAnimationEnd);
            SoundManager.instance.PlayAudioUI(UISoundPreset.S.DrilFail);
        }
        else
        {
            BattleModeController.Instance.View.MiningIndicator.HideIndicatorDash = true;
            // Incremented before the label update, so the label now shows the yield of the
            // following hit.
            scansCompleted++;
            ShowMineralLabelText((Mathf.CeilToInt((scansCompleted + 1) * PlayerContext.S.Ship.MiningPower)) + "x " +
                                 ItemUtility.ItemReferences[mineralItemID].Name , false);
            BattleModeController.Instance.View.MiningIndicator.PlayHitAnimation(onHitAnimationEnd);
            SoundManager.instance.PlayAudioUI(UISoundPreset.S.DrilWin);
        }

        return true;
    }

    void onMineralAnimationEnd()
    {
        isAnimationPlaying = false;
        MadePhaseMove = false;
        BattleModeController.Instance.View.MiningIndicator.HideIndicatorDash = false;
    }

    /// <summary>
    /// A miss always ends the run.
    /// </summary>
    void onMissAnimationEnd()
    {
        isAnimationPlaying = false;
        BattleModeController.Instance.View.MiningIndicator.HideIndicator = true;
        StopMining();
    }

    /// <summary>
    /// Unlocks taps, narrows and re-randomises the zone, and spawns this hit's fragments using
    /// scansCompleted as already raised in OnAsteroidClick; defence belt use is reset for the next
    /// tap.
    /// </summary>
    void onHitAnimationEnd()
    {
        MadePhaseMove = false;
        isAnimationPlaying = false;
        BattleModeController.Instance.View.MiningIndicator.HideIndicatorDash = false;
        scannerBar.Shrink();
        DropGatheredMinerals();
        PlayerContext.S.DefenceBelt.WasUsedOnCurrentPhase = false;
    }

    void HideMineralLabelText()
    {
        BattleModeController.Instance.View.MineralLabel.Visible = false;
    }

    void ShowMineralLabelText(string text, bool isRed)
    {
        BattleModeController.Instance.View.MineralLabel.Visible = true;
        // Phase 1 is the red fail style and 0 the normal one; alpha is forced back to 1 each time
        // the label is shown.
        BattleModeController.Instance.View.MineralLabel.Phase = isRed ? 1 : 0;
        BattleModeController.Instance.View.MineralLabel.SetColorAlpha(1);
        BattleModeController.Instance.View.MineralLabel.text = text;
    }

    private Async failMessageHideAsync;
    private int cachedLensesVolume;

    /// <summary>
    /// Spawns ceil(scansCompleted * MiningPower) fragments, one every FragmentDropDelay seconds;
    /// after the second hit with MiningPower 1.5 that is 3 fragments over about 0.75 s. The ID is
    /// copied to a local before the closures capture it.
    /// </summary>
    private void DropGatheredMinerals()
    {
        int id = mineralItemID;
        new Async().Repeat(() => new Async()
        .Do(() =>
        {
            GameObject go = new GameObject("Ore asteroid fragment");
			MiningFragment fragment = go.AddShimComponent<MiningFragment>();
			fragment.Init(new ItemIDAndAmount(id,1), true, prefabMineral, MiningSettings.S.GetFragmentSpeed(id).Value * 0.1f);

            // Instantiate effect
            GameObject effectPrefab = Instantiate(paramAsteroid.EffectSpawnMineral) as GameObject;
            effectPrefab.transform.position = go.transform.position;
            // Points the spawn effect along the fragment's 2D course mapped onto the XZ plane,
            // then turns it -90 degrees about Y.
            effectPrefab.transform.rotation = Quaternion.LookRotation(
                new Vector3(fragment.Course.x, 0, fragment.Course.y),
                new Vector3(0, 1, 0)) * Quaternion.AngleAxis(-90, new Vector3(0,1,0));
            effectPrefab.AddComponent<EffectDestroyer>().DestroyTime = SpaceTime.time + 2f; // 2 sec - existance time for effectPref

            SoundManager.instance.PlayAudioUI(UISoundPreset.S.MineralDrop);
        })
        .Wait(FragmentDropDelay), Mathf.CeilToInt(scansCompleted * PlayerContext.S.Ship.MiningPower)).Run();
    }

    /// <summary>
    /// Gives the free-space asteroid back its enabled and clickable state, then plays the break
    /// sound, both wreck models and the death effect at the asteroid's position.
    /// </summary>
    private void dieAsteroid()
    {
		PlayerContext.S.CurrentMiningAsteroid.enabled = true;
		PlayerContext.S.CurrentMiningAsteroid.IsClickable = true;

        SoundManager.instance.PlayAudioUI(UISoundPreset.S.AsteroidBreak);
        playAsteroidExplode(paramAsteroid.ModelWreck);
        playAsteroidExplode(paramAsteroid.ModelWreckAdd);

        // Instantiate effect
        GameObject go = Instantiate(paramAsteroid.EffectDie) as GameObject;
        go.transform.position = Asteroid.gameObject.transform.position;
        go.transform.rotation = Quaternion.identity;
        go.AddComponent<EffectDestroyer>().DestroyTime = SpaceTime.time + paramAsteroid.EffectDieTime; // waiting for the effect to completely end

    }

    /// <summary>
    /// Does nothing for a prefab without AsteroidWreckParam. Otherwise it spawns the prefab at the
    /// asteroid's position and rotation and copies the wreck's motion and lifetime settings into a
    /// new ExplodedShip, with zero explosion delay and lifetime.
    /// </summary>
    void playAsteroidExplode(GameObject astExplPrefab)
    {
        AsteroidWreckParam par = astExplPrefab.GetComponent<AsteroidWreckParam>();
        if (par != null)
        {
            GameObject go = Instantiate(astExplPrefab) as GameObject;

            go.transform.position = Asteroid.gameObject.transform.position;
            go.transform.rotation = Asteroid.gameObject.transform.rotation;

            ExplodedShip script = go.AddComponent<ExplodedShip>();
            script.ExplodeSpeedK = par.ExplodeSpeedK;
            script.MoveSpeed = par.MoveSpeed;
            script.RotateSpeed = par.RotateSpeed;
            script.RotateSpeedMax = par.RotateSpeedMax;
            script.TotalLifeTime = par.TotalTime;
            script.TotalLifeTimeMin = par.TotalTimeMin;
            script.MoveSpeedMax = par.MoveSpeedMax;

            script.ExplosionDelay = 0;
            script.ExplosionLifeTime = 0;

            script.Play(null, 0, new Vector3(0, 0, 0));

        }
    }

	/// <summary>
	/// Does nothing before SetupNewPhase has created the bar. Otherwise it pushes the ship's
	/// current multipliers into the bar and refreshes the yield label, which also depends on
	/// MiningPower.
	/// </summary>
	internal void ShipParametersChanged()
	{
        if (scannerBar == null)
            return;
		scannerBar.MiningAreaMultiplier = PlayerContext.S.Ship.MiningAreaMultiplier;
		scannerBar.MiningSpeedMultiplier = PlayerContext.S.Ship.MiningSpeedMultiplier;
		ShowMineralLabelText((Mathf.CeilToInt((scansCompleted + 1) * PlayerContext.S.Ship.MiningPower)) + "x " +
							 ItemUtility.ItemReferences[mineralItemID].Name, false);
	}
}
