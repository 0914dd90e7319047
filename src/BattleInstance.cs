/*
 * Runs one turn-based space battle between the player's ship and an enemy fleet by attaching
 * BattleShip components to the existing free-space objects, then hands those objects back when the
 * battle ends. Init must run first: it sets the static S, builds the player ship, the main enemy,
 * its wingmen and any drones into Ships, PlayerShips and EnemyShips, and enters BattleStart.
 * Update then drives the phases: BattleStart waits out the start delay, and a Player or Enemy
 * phase ends once every living ship on that side has MadePhaseMove. PhaseEnd waits for the Actions
 * queue to drain before the other side moves, and BattleEnd waits for the finalize delay. KillShip
 * removes ships and calls startFinalizeBattle when the last enemy or the player dies; StopBattle
 * restores free-space control, starts the level transition and destroys this component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class BattleInstance : MonoBehaviour
{
    /// <summary>
    /// Static handle to the running battle. Init sets it and OnDestroy clears it;
    /// startFinalizeBattle and StopBattle reach RocketsInSpace through it.
    /// </summary>
    public static BattleInstance S;

    private const float ShipPositionYStep = 2f;
    private const float ShipPositionForwardDist = 50.0f;
    private const float ShipPositionSideDist = 20.0f;
    private const float ShipLowestSpeedMultiplier = 0.6f;
    /// <summary>
    /// Copied from Init's argument; when BattleStart ends it picks whether the Player or the Enemy
    /// phase comes first.
    /// </summary>
    private bool isPlayerFirstMove;
    private Phase currentPhase;
    /// <summary>
    /// Set at the end of Init, not when the start delay runs out, so TimeSinceBattleStart also
    /// counts the countdown.
    /// </summary>
    private float battleStartedTime;
    /// <summary>
    /// Time the current Player, Enemy or PhaseEnd phase began; drives the player timeout, the timer
    /// label and the PhaseEnd wait.
    /// </summary>
    private float currentPhaseStarted = 0.0f;
    /// <summary>
    /// The side phase (Player or Enemy) that ended just before PhaseEnd; it decides who moves next
    /// and which status text shows during PhaseEnd.
    /// </summary>
    private Phase lastSidePhase;

    /// <summary>
    /// Shared by the main enemy's AI and the wingmen's EnemyAI; it stays null in boss fights. Each
    /// Enemy phase start pushes its NextAttack one second ahead.
    /// </summary>
    private EnemyAICommon enemyAICommon;
    /// <summary>
    /// Pending timer that clears the big phase label. It is disposed before a new one is made, so
    /// an older timer cannot blank a newer message.
    /// </summary>
    private Async battleModeLabelReset;
    /// <summary>
    /// Repeating blink-and-tick routine that runs while fewer than five seconds of the player turn
    /// remain; null at all other times.
    /// </summary>
    private Async timerBlinking;

    /// <summary>
    /// Set in Init; the timer blink only changes the label while no window is open or the top
    /// window is of this type.
    /// </summary>
    private Type ModulesControllerType;
    
    /// <summary>
    /// Queue of battle actions. Update calls Update on each UpdatableAction and then drops entries
    /// marked for deletion; PhaseEnd waits until it is empty.
    /// </summary>
    public SwapList<BattleActions.BattleAction> Actions = new SwapList<BattleActions.BattleAction>();
    /// <summary>
    /// Rockets currently flying. They lose their targets when finalizing starts and are detonated
    /// in StopBattle.
    /// </summary>
    public HashSet<AntiShipBattleRocket> RocketsInSpace = new HashSet<AntiShipBattleRocket>();

    /// <summary>
    /// Every battle ship, drones included, in the order their Index values were given; KillShip
    /// removes entries.
    /// </summary>
    public BetterList<BattleShip> Ships = new BetterList<BattleShip>();

    /// <summary>
    /// Player-side ships; drones join this list when their master is the player.
    /// </summary>
    public BetterList<BattleShip> PlayerShips = new BetterList<BattleShip>();

    /// <summary>
    /// Enemy-side ships, including enemy drones; when the main enemy dies, its first entry is
    /// promoted to MainEnemyShip.
    /// </summary>
    public BetterList<BattleShip> EnemyShips = new BetterList<BattleShip>();

    /// <summary>
    /// Set once by startFinalizeBattle or StopBattle; a second call to startFinalizeBattle then
    /// does nothing.
    /// </summary>
    public bool isBattleFinalizing = false;
    /// <summary>
    /// Makes StopBattle run its teardown only once.
    /// </summary>
    private bool isBattleFinalized = false;

    /// <summary>
    /// Effects registered by addEffect; each frame they move by their speed and are destroyed once
    /// their time is up.
    /// </summary>
    private BetterList<EffectTime> effectToDestroy = new BetterList<EffectTime>();

    /// <summary>
    /// Cleared in Init, destroyed in StopBattle and shown or hidden together by
    /// ToggleAllEnergySpheres.
    /// </summary>
    public BetterList<BattleEnergySphere> EnergySpheres = new BetterList<BattleEnergySphere>();

    /// <summary>
    /// Belt snapshots taken at the end of Init; StopBattle compares them with the current belts to
    /// set IsNeedFreespaceMinishop.
    /// </summary>
    private int cachedAttackBeltVolume;
    private int cachedDefenceBeltVolume;
    private int cachedDefenceBeltNanitesVolume;
    /// <summary>
    /// Holds the chosen battle orb ID at battle start, or 0 when none was chosen.
    /// </summary>
    private int cachedBattleOrbVolume;
    
    public NewFreeSpaceFleet BattlingFleet { get; private set; }

    public BattleShip PlayerShip;

    /// <summary>
    /// The enemy the battle revolves around; KillShip replaces it while enemies remain and starts
    /// finalizing when none are left.
    /// </summary>
    public BattleShip MainEnemyShip;

    /// <summary>
    /// Absolute time at which Update calls StopBattle during BattleEnd; set by startFinalizeBattle.
    /// </summary>
    private float timeFinalizeBattle = 0.0f;

    public event Action BattleStarted;

    public event Action BattleEnded;

    public event Action PhaseChanged;

    /// <summary>
    /// True when the player has no turret, in which case GiveWeaponAbilitiesToPlayer adds no attack
    /// abilities.
    /// </summary>
    public bool IsNotWeaponAbility { get; private set; }

    // Кнопки возможных атак игрока
    public GUITexture button_A1, button_A2, button_A3;

    // кнопка ремонта
    public GUITexture button_R;

    // кнопка получения ХП
    public GUITexture button_HP;

    // кнопка получения энергии
    public GUITexture button_Energy;

    // Текст шкалы времени
    public GUIText textTimeScale;

    // текст количество ракет
    public GUIText textRocketCount;

    // текст количество очков здоровья у игрока
    public GUIText textHPCount;

    // текст количество энергии у игрока
    public GUIText textEnergyCount;

    // кнопка выбора панели с информацией про корабли
    public GUITexture button_Player;

    // текст кнопки выхода из экрана боя
    public GUIText textExit;
    public GUITexture button_Pause;

    // точка касания экрана
    Vector3 touchPos;

    /// <summary>
    /// Absolute time when the countdown ends: Init's time plus BattleStartAndEndDelay.
    /// </summary>
    float startBattleTime;
    public AudioClip clipShipExplosion;
    public AudioClip clipShipBigExplosion;
    /// <summary>
    /// Level borderline passed through Useful.Squeeze with 200; set in Init.
    /// </summary>
    public Rect BattleArea;
    public Vector2 BattleStartVector;

    public bool HaveBoughtToBelt { get; set; }
    /// <summary>
    /// Position of the most recent ship passed to KillShip, whichever side it was on; given to
    /// TransitionOutOfBattle.
    /// </summary>
    private Vector2 lastEnemyDiedPosition;

    #region Phases

    /// <summary>
    /// Setting a new phase logs it, raises PhaseChanged and, for Player and Enemy, shows the turn
    /// label for one second and tells every living ship whether its own side or the other side now
    /// moves.
    /// </summary>
    public virtual Phase CurrentPhase
    {
        get { return currentPhase; }
        private set
        {
            // Assigning the current value again does nothing, so events and labels are not
            // refired.
            if(currentPhase != value)
            {
                // Captured by the label-clearing delegates below, so they clear the view that was
                // current when the phase changed.
                var battleView = BattleModeController.Instance.View;

                currentPhase = value;

                Log.Info(Log.Subsystems.Battle, "Phase changed: " + currentPhase);

                // Listeners run before the branch work below, and before Update stores the new
                // currentPhaseStarted.
                if(PhaseChanged != null) 
                    PhaseChanged();

                if(value == Phase.Player)
                {
                    if(battleModeLabelReset != null)
                        battleModeLabelReset.Dispose();

                    // Label phase 0 styles the player turn; the Enemy branch uses 1, and the start
                    // and result texts use 2.
                    battleView.BattleModeLabel.Phase = 0;
                    battleView.BattleModeLabel.text = Localization.Instance.Get("Battle.PlayerTurn");

                    battleModeLabelReset = new Async().Wait(1.0f).Do(delegate ()
                    {
                        battleView.BattleModeLabel.text = string.Empty;
                    }).Run();

                    // Dead or null ships are skipped; living player ships get the my-phase call
                    // and living enemies get the enemy-phase call.
                    foreach (BattleShip ship in PlayerShips)
                        if (!ship.IsNullOrDead())
                            ship.Context.OnBattleMyPhaseStarted();

                    foreach (BattleShip ship in EnemyShips)
                        if (!ship.IsNullOrDead())
                            ship.Context.OnBattleEnemyPhaseStarted();

                    // Each belt may be used once per player phase, so both flags reset here.
                    PlayerContext.S.DefenceBelt.WasUsedOnCurrentPhase = false;
                    PlayerContext.S.AttackBelt.WasUsedOnCurrentPhase = false;
                    
                    CheckTutorialArrows();
                    
                    // A permanent event action can grant extra energy at every player phase start,
                    // but only for the fleet templates it lists.
                    var act = EventsManager.S.PermanentActions.FirstOrDefault(a => a.Action is Actions.ToggleAddEnergyInBattleAction);
                    if(act != null)
                    {
                        var toggle = (Actions.ToggleAddEnergyInBattleAction)act.Action;
                        if(toggle.FleetTemplateIDs.Contains(BattlingFleet.TemplateID))
                            PlayerContext.S.Energy += toggle.Amount;
                    }

                    // Per-phase rocket counter, reset for each new player phase.
                    PlayerRocketsUsedInPhaseCount = 0;
                }
                else if(value == Phase.Enemy)
                {
                    if(battleModeLabelReset != null)
                        battleModeLabelReset.Dispose();

                    battleView.BattleModeLabel.Phase = 1;
                    battleView.BattleModeLabel.text = Localization.Instance.Get("Battle.EnemyTurn");

                    battleModeLabelReset = new Async().Wait(1.0f).Do(delegate ()
                    {
                        battleView.BattleModeLabel.text = string.Empty;
                    }).Run();

                    // Mirror of the Player branch: enemies get the my-phase call and player ships
                    // the enemy-phase call.
                    foreach (BattleShip ship in EnemyShips)
                        if (!ship.IsNullOrDead())
                            ship.Context.OnBattleMyPhaseStarted();

                    foreach (BattleShip ship in PlayerShips)
                        if (!ship.IsNullOrDead())
                            ship.Context.OnBattleEnemyPhaseStarted();

                    // The enemy AI waits one second, the same time the turn label stays up, before
                    // its next attack.
                    if (enemyAICommon != null)
                        enemyAICommon.NextAttack = SpaceTime.time + 1.0f;
                }
            }
        }
    }

    /// <summary>
    /// Computed in Init: true when any player ability costs energy to use.
    /// </summary>
    public bool PlayerHasEnergy { get; private set; }

    public bool CanPlayerAct
    {
        // The player may act only during its own phase and only until its battle ship has made
        // this phase's move.
        get { return CurrentPhase == Phase.Player && !PlayerContext.S.BattleShip.MadePhaseMove; }
    }

    public bool CanEnemyAct
    {
        // Covers the whole enemy side; per-ship turn use is tracked by MadePhaseMove.
        get { return CurrentPhase == Phase.Enemy; }
    }
    #endregion

    public int PlayerRocketsUsedInPhaseCount { get; set; }

    /// <summary>
    /// When true, Update returns before doing anything, UI refresh included.
    /// </summary>
    public bool DisableUpdates { get; set; }

    /// <summary>
    /// Starts at 1 in Init and grows only when PhaseEnd passes from the enemy side back to the
    /// player.
    /// </summary>
    public int CurrentTurn { get; set; }
    public float TimeSinceBattleStart { get { return SpaceTime.time - battleStartedTime; } }

    /// <summary>
    /// Meaningful only during the Player phase. With a 30-second duration and a phase that began 12
    /// seconds ago it gives 18; past the timeout it turns negative.
    /// </summary>
    public float TimeLeftForPlayerTurn
    {
        get
        {
            return BattleSettings.S.BattlePlayerPhaseDuration - (SpaceTime.time - currentPhaseStarted);
        }
    }

    /// <summary>
    /// Set in Init to the lower of the enemy's speed and the player's speed cut by a percentage.
    /// For example, player speed 10 with 20 percent gives 8, so an enemy speed of 9 yields 8.
    /// </summary>
    public float MainShipSpeed { get; private set; }

    /// <summary>
    /// Set in Init from the fastest ship's sustained speed plus RocketSpeedGreaterPercent;
    /// TorpedoSpeed is worked out the same way.
    /// </summary>
    public float RocketSpeed { get; private set; }

    public float TorpedoSpeed { get; private set; }

    public bool IsPvpBattle { get; private set; }

    public bool IsSpecialTutorialEnergySphereSpawned { get; set; }

    public List<ItemIDAndAmount> MiniStoreBeltRemovedItems { get; private set; }

    public BattleShip PlayerFriendlyTarget { get; set; }

    /// <summary>
    /// Builds the battle from the player and the given fleet and must run before Update does any
    /// battle work. Ships get Index 0 for the player, 1 for the main enemy, then the wingmen in
    /// order, then drones.
    /// </summary>
    public void Init(NewFreeSpaceFleet fleet, bool isPlayerFirstMove, bool isPvp)
    {
        // Set first, so code reached during setup can already find this battle through S.
        S = this;

        IsPvpBattle = isPvp;

        MiniStoreBeltRemovedItems = new List<ItemIDAndAmount>();

        BattlingFleet = fleet;

        this.isPlayerFirstMove = isPlayerFirstMove;

        float delay = BattleSettings.S.BattleStartAndEndDelay;
        // The countdown shown in BattleStart runs until this time.
        startBattleTime = SpaceTime.time + delay;

        // Clears actions left over from a previous battle.
        Actions.Items.Clear();
        // Built from the level borderline with Useful.Squeeze and 200.
        BattleArea = Useful.Squeeze(FreeSpaceLevel.S.Borderline,200);

        // Turret attack abilities are added before the ship is initialised;
        // RemoveBattleAbilitiesFromPlayer takes them away again in StopBattle.
        GiveWeaponAbilitiesToPlayer();

        PlayerContext.S.CheckReceiveAbilitiesByCondition();

        // player ship
        var ps = PlayerContext.S.FreeSpacePlayer.gameObject;
        // Free-space control and gestures are turned off for the battle; StopBattle turns them
        // back on.
        PlayerContext.S.FreeSpacePlayer.enabled = false;
        PlayerContext.S.FreeSpacePlayer.DisableGestures();
        int bsIndex = 0;
        {
            // The player's battle ship is attached to the existing free-space player object
            // instead of a new object.
            BattleShip bs = ps.AddShimComponent<BattleShip>();
            PlayerContext.S.BattleShip = bs;

            bs.Init(PlayerContext.S,
                PlayerContext.S.FreeSpacePlayer,
                new PlayerAI(bs),
                false,
                null);

            bs.Index = bsIndex++;
            Ships.Add(bs);
            PlayerShips.Add(bs);
            PlayerShip = bs;

            // Parameters are recalculated and shields forced on for every ship that joins; the
            // enemy and wingman blocks repeat this.
            PlayerShip.Ship.RecalcMainParameters(false, true);
            PlayerShip.Ship.AlphaEnergyAbilityMultiplier = 1;
            var vs = PlayerShip.Context.VisualShip;
            vs.IsShieldFieldEnabled = PlayerShip.Ship.IsShieldEnabled = true;
            PlayerContext.S.VisualShip.NavigationObject = bs;
        }

        // enemy ship
        var es = fleet.gameObject;

        // With FrameManager on, the fleet's free-space entry stops being tracked and the battle
        // ship's entry is tracked below.
        if (FrameManager.Enable)
            FrameManager.Instance.StopTrack(fleet.InteractionEntry);

        // The fleet's free-space behaviour and clicking are turned off until StopBattle turns them
        // back on.
        fleet.enabled = false;
        fleet.IsClickable = false;

        {
            BattleShip mainEnemyShip = es.AddShimComponent<BattleShip>();
            fleet.Context.BattleShip = mainEnemyShip;
            mainEnemyShip.IsEnemy = true;

            // A PvP opponent or a fleet flagged for PvP AI gets PvpEnemyAI, a fleet with a boss ID
            // gets a boss fight AI, and any other fleet gets the plain EnemyAI.
            ShipAI ai;
            if (fleet.IsPvpOpponent || fleet.I.IsUsingPvpAI)
            {
                enemyAICommon = new EnemyAICommon();
                ai = new PvpEnemyAI(mainEnemyShip, enemyAICommon);
            }
            else if (fleet.I.BossAIID.HasValue)
            {
                // A BossAIController is built for the boss ID, and the ship AI, with index 0, is
                // then registered through BossAIController.S.
                new BossAIController(fleet.I.BossAIID.Value);
                ai = new BossFightShipAI(mainEnemyShip, 0);
                BossAIController.S.AddShipAi((BossFightShipAI)ai);
            }
            else
            {
                enemyAICommon = new EnemyAICommon();
                ai = new EnemyAI(mainEnemyShip, enemyAICommon);
            }

            mainEnemyShip.Init(fleet.Context, fleet, ai, true, fleet);

            mainEnemyShip.Index = bsIndex++;
            if (FrameManager.Enable)
                FrameManager.Instance.Track(mainEnemyShip.InteractionEntry, FrameManager.FrameManagerType.Enemy, fleet.Context.VisualShip);

            fleet.Context.VisualShip.NavigationObject = mainEnemyShip;

            // Without FrameManager, the fleet object's frame is hidden, untracked and re-tracked
            // as Hostile against its visual ship.
            if (!FrameManager.Enable)
            {
                FrameSystem.Instance.Hide(es);
                FrameSystem.Instance.StopTracking(es);
                FrameSystem.Instance.Track(es, FramePrefabController.FrameType.Hostile, fleet.Context.VisualShip);
                FrameSystem.Instance.Show(es);
            }

            Ships.Add(mainEnemyShip);
            EnemyShips.Add(mainEnemyShip);
            MainEnemyShip = mainEnemyShip;

            // The lower of the enemy's own speed and a speed a set percentage below the player's.
            MainShipSpeed = Mathf.Min(MainEnemyShip.Ship.Speed,
                PlayerShip.Ship.Speed*(1 - BattleSettings.S.BattleMainEnemySpeedLowerThanOursPercent*0.01f));
            MainEnemyShip.NavigationMode = BattleShip.NavigationModes.RandomCourse;
            // Camera weights are 2.5 for the player, 1.5 for the main enemy and 1.0 for wingmen
            // and drones.
            MainEnemyShip.CameraWeight = 1.5f;

            mainEnemyShip.Ship.RecalcMainParameters(false, true);
            mainEnemyShip.Ship.AlphaEnergyAbilityMultiplier = 1;
            var vs = mainEnemyShip.Context.VisualShip;
            vs.IsShieldFieldEnabled = mainEnemyShip.Ship.IsShieldEnabled = true;
        }

        // Each wingman is set up the same way as the main enemy, but follows it in Wingman
        // navigation mode.
        foreach (FreeSpaceWingman ship in fleet.Wingmans)
        {
            ship.enabled = false;
            
            BattleShip wingman = ship.gameObject.AddShimComponent<BattleShip>();
            ship.Context.BattleShip = wingman;
            wingman.IsEnemy = true;
            ShipAI wingmanAi;
            if (fleet.I.BossAIID.HasValue)
            {
                // Boss wingmen take the current enemy count as their index, so the first wingman
                // gets 1, the next 2, and so on.
                wingmanAi = new BossFightShipAI(wingman, EnemyShips.size);
                BossAIController.S.AddShipAi((BossFightShipAI)wingmanAi);
            }
            else
                wingmanAi = new EnemyAI(wingman, enemyAICommon);
            wingman.Init(ship.Context, ship, wingmanAi, true, fleet);
            
            wingman.Index = bsIndex++;
            ship.Context.VisualShip.NavigationObject = wingman;
            wingman.NavigationMode = BattleShip.NavigationModes.Wingman;
            wingman.CameraWeight = 1.0f;

            if (FrameManager.Enable)
                FrameManager.Instance.Track(ship.Context.BattleShip.InteractionEntry, FrameManager.FrameManagerType.Enemy, ship.Context.VisualShip);
            else
            {
                FrameSystem.Instance.Track(ship.gameObject, FramePrefabController.FrameType.Hostile, ship.Context.VisualShip);
                FrameSystem.Instance.Show(ship.gameObject);
            }

            Ships.Add(wingman);
            EnemyShips.Add(wingman);

            wingman.Ship.RecalcMainParameters(false, true);
            wingman.Ship.AlphaEnergyAbilityMultiplier = 1;
            var vs = wingman.Context.VisualShip;
            vs.IsShieldFieldEnabled = wingman.Ship.IsShieldEnabled = true;
        }

        PlayerShip.CameraWeight = 2.5f;
        PlayerShip.NavigationMode = BattleShip.NavigationModes.Attacker;
        // The player starts aimed at the main enemy and flies in Attacker mode.
        PlayerShip.Target = MainEnemyShip;

        // The loop goes over a copy, so drones that AddDrone appends to Ships are not visited and
        // get no drones of their own.
        foreach (var shipObj in Ships.ToArray())
        {
            var drone = shipObj.Ship.ItemsInSlots.Drone;
            if (drone != null)
                AddDrone(drone, shipObj.IsEnemy, shipObj, drone.DroneShipID, ref bsIndex);
        }

        // В этот момент бой уже начинается и FreeSpacePlayer.SyncNavigationAfterBattle больше не будет вызван
        CurrentPhase = Phase.BattleStart;

        // Every ship starts with zero energy, except that the player starts with the remaining
        // energy of the first aux item that holds some.
        for (int i = 0; i < Ships.size; i++)
        {
            var ship = Ships.buffer[i];

            int JediEnergy = 0;
            if (ship.Context is PlayerContext)
            {
                var energyItem = PlayerContext.S.ShipSlots.AuxEquipmentInSlots.FirstOrDefault(a => a != null && a.JediEnergyMax > 0 && a.JediEnergyLeft > 0);
                if (energyItem != null) 
                    JediEnergy = energyItem.JediEnergyLeft;
            }

            ship.Context.Energy = JediEnergy;
            ship.Context.AccumulatedOnTurnEnergy = 0.0f;
        }
        
        CurrentTurn = 1;

        // The camera starts framing the mass centre of all ships.
        SetCameraToAllShips();

        if(isPlayerFirstMove)
        {
            BattleModeController.Instance.View.BattleModeLabel.Phase = 2;
            BattleModeController.Instance.View.BattleModeLabel.text = Localization.Instance.Get("Battle.StartBattlePlayer");
        }
        else
        {
            BattleModeController.Instance.View.BattleModeLabel.Phase = 1;
            BattleModeController.Instance.View.BattleModeLabel.text = Localization.Instance.Get("Battle.StartBattleEnemy");
        }

        
        // Clears the start label 0.3 seconds before the countdown ends.
        battleModeLabelReset = new Async().Wait(delay - 0.3f).Do(delegate ()
        {
            BattleModeController.Instance.View.BattleModeLabel.text = string.Empty;
        }).Run();

        EnergySpheres.Clear();

        PlayerHasEnergy = PlayerContext.S.Abilities.Any(a => a.I.EnergyCostOnUse > 0);
        // Example: a fastest sustained speed of 12 and a RocketSpeedGreaterPercent of 50 give a
        // RocketSpeed of 18.
        float maxShipSpeed = Ships.ToArray().Max(a => a.SustainedSpeed);
        RocketSpeed = maxShipSpeed * (1 + BattleSettings.S.RocketSpeedGreaterPercent*0.01f);
        TorpedoSpeed = maxShipSpeed * (1 + BattleSettings.S.TorpedoSpeedGreaterPercent*0.01f);

        ModulesControllerType = typeof(ModulesController);

        battleStartedTime = SpaceTime.time;
        
        // Snapshots that StopBattle compares against to set IsNeedFreespaceMinishop.
        cachedAttackBeltVolume = PlayerContext.S.AttackBelt.VolumeUsed;
        cachedDefenceBeltVolume = PlayerContext.S.DefenceBelt.VolumeUsed;
        cachedDefenceBeltNanitesVolume = PlayerContext.S.DefenceBelt.NanitesInInventory.Count();
        cachedBattleOrbVolume = !PlayerContext.S.ChosenBattleOrbID.HasValue ? 0 : PlayerContext.S.ChosenBattleOrbID.Value;
    }

    /// <summary>
    /// Creates a drone ship for a master. It makes a new GameObject with an NPCContext and a Ship
    /// loaded from the editor ship data keyed by the template ID as a string, gives it attack or
    /// logistics AI by DroneType, places it next to the master and adds it to the master's side.
    /// </summary>
    private void AddDrone(Items.Drone drone, bool isEnemy, BattleShip master, int shipTemplateID, ref int bsIndex)
    {
        GameObject droneObject = new GameObject("Drone");
        droneObject.transform.parent = FreeSpaceLevel.S.freeSpaceObjects.transform;
        NPCContext ctx = droneObject.AddComponent<NPCContext>();
        ctx.Ship = new Ship(ctx);
        // The editor ship table is looked up with the template ID turned into a string.
        ctx.Ship.LoadFromEditorData(Data.EditorParsedData.S.Ships[shipTemplateID.ToString()]);

        ctx.Ship.GiveWeaponAbilitiesToNPC(false);
        ctx.AddAbilitiesNPC();

        BattleShip bs = droneObject.AddShimComponent<BattleShip>();
        ctx.BattleShip = bs;

        bs.IsEnemy = isEnemy;
        bs.IsDrone = true;
        bs.DroneType = drone.DroneType;
        bs.DroneMaster = master;

        // Unlike the other ships, a drone has no free-space object behind it, so null is passed.
        bs.Init(ctx,
                    null,
                    drone.DroneType == DroneType.Attack
                        ? new DroneAttackAI(bs)
                        : (ShipAI)new DroneLogisticsAI(bs, (Items.DroneLogistics)drone),
                    true,
                    null);

        bs.Index = bsIndex++;
        bs.NavigationMode = BattleShip.NavigationModes.Wingman;
        bs.CameraWeight = 1.0f;

        // новая позиция немного смещённая от владельца
        bs.PositionY = master.PositionY;
        // Example: a master at (500, 300) puts the drone 100 units away in a random direction,
        // such as (600, 300).
        bs.Position = master.Position + 100 * Useful.RandomVector2OnUnitCircle();
        
        Ships.Add(bs);

        (isEnemy ? EnemyShips : PlayerShips).Add(bs);

        // Drones call RecalcMainParameters with true as the first argument and reset their pools,
        // unlike the ships set up in Init.
        ctx.Ship.RecalcMainParameters(true, true);
        ctx.Ship.ResetPools();
        ctx.Ship.AlphaEnergyAbilityMultiplier = 1;

        // Drones get a VisualShip created here, because the new object had none.
        ctx.VisualShip = droneObject.AddComponent<VisualShip>();
        ctx.VisualShip.Init(ctx, bs);
        
        ctx.VisualShip.IsShieldFieldEnabled = ctx.Ship.IsShieldEnabled = true;
        ctx.VisualShip.NavigationObject = bs;

        // Drones get frames only when FrameManager is on.
        if (FrameManager.Enable)
            FrameManager.Instance.Track(bs.InteractionEntry, isEnemy ? FrameManager.FrameManagerType.Enemy : FrameManager.FrameManagerType.Frendly, ctx.VisualShip);
    }

    /// <summary>
    /// Runs after StopBattle's Destroy(this) and also clears the boss controller's static
    /// reference.
    /// </summary>
    private void OnDestroy()
    {
        S = null;
        BossAIController.S = null;
    }

    /// <summary>
    /// Replaces the camera's tracked set with every ship in Ships and switches to mass-centre mode.
    /// </summary>
    public void SetCameraToAllShips()
    {
        ActionScreenCamera.S.TrackObjects.Clear();
        ActionScreenCamera.S.Target = null;
        foreach (BattleShip bs in Ships)
        {
            ActionScreenCamera.S.TrackObjects.Add(bs);    
        }

        ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.MassCenter;
        ActionScreenCamera.S.OnTargetSwitch();
    }

    /// <summary>
    /// Follows one ship only, emptying the tracked set first.
    /// </summary>
    public void SetCameraToSpecificShip(BattleShip ship)
    {
        ActionScreenCamera.S.TrackObjects.Clear();
        ActionScreenCamera.S.Target = ship;
        ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.TargetObject;
        ActionScreenCamera.S.OnTargetSwitch();
    }

    /// <summary>
    /// Adds a level-0 attack ability for each editor ability in the Attack group that lists the
    /// turret's gun class. With no turret, it sets IsNotWeaponAbility and adds nothing.
    /// </summary>
    private void GiveWeaponAbilitiesToPlayer()
    {
        if (PlayerContext.S.ShipSlots.Turret == null)
        {
            IsNotWeaponAbility = true;
            return;
        }
        IsNotWeaponAbility = false;
        PlayerContext.S.Abilities.AddRange(
            Data.EditorParsedData.S.Abilities.Values
            .Where(a => a.Group == AbilityGroups.Attack && a.BaseAttackApplicableGunsClasses.Contains(PlayerContext.S.ShipSlots.Turret.Class))
            .Select(a => Ability.Create(PlayerContext.S, a.Type, 0))
            );
    }

    private void RemoveBattleAbilitiesFromPlayer()
    {
        // Removes every ability in the Attack group, not only the ones GiveWeaponAbilitiesToPlayer
        // added.
        PlayerContext.S.Abilities.RemoveAll(a => a.I.Group == AbilityGroups.Attack);
    }

    /// <summary>
    /// Per-frame driver. It refreshes the UI, then handles the countdown, the end delay or the side
    /// phases, then updates effects, actions and the turn timer.
    /// </summary>
    private void Update()
    {
        // Returns when neither main ship is set.
        if (PlayerShip == null && MainEnemyShip == null)
            return;
        if (DisableUpdates) return;
        // Runs before the pause check, so the overhead health bar and name follow the ship even
        // while paused.
        UpdatePlayerData();

        if (PlayerContext.S.IsPaused)
            return;

        Starfield starfield = Camera.main.GetComponent<Starfield>();
        // The starfield follows the main enemy while one exists, otherwise the player.
        starfield.Target = MainEnemyShip != null ? MainEnemyShip.transform : PlayerShip.transform;

        updateInfoPanels();
        UpdatePlayerData();

        if (BossAIController.S != null)
            BossAIController.S.Update();

        if (CurrentPhase == Phase.BattleStart)
        {
            // The countdown is over: the player's frame is selected, the first side's phase begins
            // and BattleStarted fires.
            if (startBattleTime <= SpaceTime.time)
            {
                FrameSystem.Instance.Select(PlayerShip.gameObject);
                BattleModeController.Instance.StatusText = null;
                CurrentPhase = isPlayerFirstMove ? Phase.Player : Phase.Enemy;
                currentPhaseStarted = SpaceTime.time;

                if (BattleStarted != null)
                    BattleStarted();
            }
            else
            {
                float time = startBattleTime - SpaceTime.time;
                // The remaining time is rounded to a whole number; for example, 2.7 seconds shows
                // as 3, and under half a second it shows Fight! instead.
                string text = time.ToString("   0");
                if (startBattleTime - SpaceTime.time < 0.5f)
                    text = "Fight!";
                BattleModeController.Instance.StatusText = text;
            }
        }
        else if (CurrentPhase == Phase.BattleEnd)
        {
            // Waits until the finalize delay set by startFinalizeBattle has passed.
            if (SpaceTime.time >= timeFinalizeBattle)
            {
                StopBattle();
            }
        }
        else
        {
            checkTargetSelect();
            
            // Walks backwards because Remove shifts the later entries down.
            for (int i = effectToDestroy.size - 1; i >= 0; i--)
            {
                var e = effectToDestroy.buffer[i];
                if (e.timeToDestroy <= SpaceTime.time)
                {
                    Destroy(e.effect);
                    effectToDestroy.Remove(e);
                }
            }

            // Moves each remaining effect by its speed scaled by the frame time.
            for (int i = 0; i < effectToDestroy.size; i++)
            {
                var e = effectToDestroy.buffer[i];
                e.effect.transform.position = e.effect.transform.position + e.speed * SpaceTime.deltaTime;
            }

            switch (CurrentPhase)
            {
                case Phase.Player:
                {
                    // When the player phase times out, each player ship that has not moved and is
                    // not a drone uses the default attack, or just counts as moved when no default
                    // attack is set.
                    if (SpaceTime.time > currentPhaseStarted + BattleSettings.S.BattlePlayerPhaseDuration)
                    {
                        for (int i = 0; i < PlayerShips.size; ++i)
                        {
                            var ship = PlayerShips.buffer[i];
                            if (!ship.MadePhaseMove && !ship.IsDrone)
                            {
                                AbilityTypes? a = BattleSettings.S.DefaultAttack;
                                if(!a.HasValue)
                                    ship.MadePhaseMove = true;
                                else
                                    ship.Context.Abilities.Single(b => b.I.Type == a.GetValueOrDefault() && a.HasValue).Use();
                            }  
                        }
                    }

                    updatePhasedShips(PlayerShips);
                    break;
                }
                case Phase.Enemy:
                {
                    updatePhasedShips(EnemyShips);
                    break;
                }
                case Phase.PhaseEnd:
                {
                    // Этот костыль позволяет предотвратить случайное окончание фазы при
                    // установке в конец очереди действий новых действий на следующей фразе.
                    // в противном случае список действий был бы пуст, и фаза закончилась бы
                    if (Actions.Items.size > 0 || SpaceTime.time < currentPhaseStarted)
                        break;

                    // After the player side, the enemy moves next; after the enemy side, a new
                    // turn starts with the player.
                    if (lastSidePhase == Phase.Player)
                    {
                        FrameSystem.Instance.Deselect(PlayerShip.gameObject, false);
                        CurrentPhase = Phase.Enemy;
                    }
                    else
                    {
                        CurrentTurn++;
                        FrameSystem.Instance.Select(PlayerShip.gameObject);
                        CurrentPhase = Phase.Player;
                    }
                    // Restarts the phase clock for the side that now moves.
                    currentPhaseStarted = SpaceTime.time;
                    break;
                }
            }

            // Only actions of the UpdatableAction type get per-frame updates; entries marked for
            // deletion are then filtered out.
            for (var i = 0; i < Actions.Items.size; i++)
            {
                var action = Actions.Items.buffer[i];
                if (action is BattleActions.UpdatableAction)
                    ((BattleActions.UpdatableAction)action).Update();
            }
            Actions.Filter(a => !a.IsMarkedForDeletion);

            bool isTimerVisibled = false;
            // The player-turn status also shows during the PhaseEnd that follows the player's
            // phase, but the timer shows only during the Player phase itself.
            if (CurrentPhase == Phase.Player || (CurrentPhase == Phase.PhaseEnd && lastSidePhase == Phase.Player))
            {
                BattleModeController.Instance.StatusText = Localization.Instance.Get("Battle.PlayerTurn");

                if (CurrentPhase == Phase.Player)
                {
                    var timerLabel = BattleModeController.Instance.View.TimerLabel;
                    timerLabel.Visible = isTimerVisibled = true;

                    float timerValue = BattleSettings.S.BattlePlayerPhaseDuration - (SpaceTime.time - currentPhaseStarted);
                    bool isBlinking = timerValue < 5;
                    // Example: 30 seconds minus 25.3 elapsed leaves 4.7, which shows as 00:05 and
                    // starts blinking because it is under 5.
                    timerLabel.text = "00:" + ((int)timerValue + 1).ToString("00");
                    // Each cycle sets the label to phase 1 and ticks unless paused, waits half a
                    // second, sets phase 0 and waits again; the condition always returns true, so
                    // it repeats until disposed.
                    if (isBlinking && timerBlinking == null)
                        timerBlinking = new Async().Repeat(()=>
                            new Async()
                            .Do(delegate ()
                            {
                                if(!WindowManager.HasWindows || WindowManager.TopWindowType == ModulesControllerType)
                                    timerLabel.Phase = 1;
                                if(!PlayerContext.S.IsPaused)
                                    SoundManager.instance.PlayAudioUI(UISoundPreset.S.TimerTick);
                            })
                            .Wait(0.5f)
                            .Do(delegate ()
                            {
                                if(!WindowManager.HasWindows || WindowManager.TopWindowType == ModulesControllerType)
                                    timerLabel.Phase = 0;
                            })
                            .Wait(0.5f),
                        ()=>true)
                        .Run();
                    else if(!isBlinking && timerBlinking != null)
                    {
                        timerLabel.Phase = 0;
                        timerBlinking.Dispose();
                        timerBlinking = null;
                    }
                }
            }
            else if (CurrentPhase == Phase.Enemy || (CurrentPhase == Phase.PhaseEnd && lastSidePhase == Phase.Enemy))
            {
                BattleModeController.Instance.StatusText = Localization.Instance.Get("Battle.EnemyTurn");
            }
            else
            {
                BattleModeController.Instance.StatusText = null;
            }

            // Outside the player's own phase, any blinking stops and the timer label is hidden.
            if(!isTimerVisibled)
            {
                if(timerBlinking != null)
                {
                    timerBlinking.Dispose();
                    timerBlinking = null;
                }
                
                BattleModeController.Instance.View.TimerLabel.Phase = 0;
                BattleModeController.Instance.View.TimerLabel.Visible = false;
            }
        }
    }

    /// <summary>
    /// Checks whether the given side has finished its moves. Dead or null ships count as done; if
    /// any living ship has not moved, the method returns and the phase goes on.
    /// </summary>
    private void updatePhasedShips(BetterList<BattleShip> shipsList)
    {
        for (int i = 0; i < shipsList.size; i++)
        {
            var ship = shipsList.buffer[i];
            // Если корабль уже проделал ход, считать можно, даже если он уже мёртв
            if (!ship.IsNullOrDead() && !ship.MadePhaseMove)
                return; // some ship didn't made move yet: exit the method
        }

        // some ship can lose battle after, without making move.. ok, players should have more reason to hit the enemies first

        lastSidePhase = CurrentPhase;
        // Moves to PhaseEnd and resets every ship's MadePhaseMove, dead ones included, ready for
        // that side's next phase.
        CurrentPhase = Phase.PhaseEnd;
        currentPhaseStarted = SpaceTime.time;

        for (int i = 0; i < shipsList.size; i++)
        {
            var ship = shipsList.buffer[i];
            ship.MadePhaseMove = false;
        }
    }

    /// <summary>
    /// Публичный метод для добавления эффекта расчёта урона на сцене
    /// </summary>
    public void addEffect(GameObject effect, Vector3 speed, float timeLive)
    {
        // Unity's overloaded comparison makes this false once the component is destroyed, so late
        // calls after StopBattle do nothing.
        if (this != null)
        {
            // Parenting the effect to the battle object ties its lifetime to the battle's
            // GameObject.
            effect.transform.parent = base.gameObject.transform;

            effectToDestroy.Add(new EffectTime(effect, speed, SpaceTime.time + timeLive));
        }
    }

    /// <summary>
    /// Обновления текста на GUI состояния ресурсов - ХП и батареи
    /// </summary>
    private void updateCountText()
    {
        // Shows the amounts of the first Nanites and first PowerCells stacks; First needs at least
        // one stack of each.
        if (PlayerShip != null)
        {
            textHPCount.text = PlayerShip.Context.Inventory.GetStacksOfType<Items.Nanites>().First().Amount.ToString();

            textEnergyCount.text = PlayerShip.Context.Inventory.GetStacksOfType<Items.PowerCells>().First().Amount.ToString();
        }
    }

    /// <summary>
    /// Refreshes the player panel every frame and the target panel from the player ship's current
    /// target, clearing it when there is no target.
    /// </summary>
    private void updateInfoPanels()
    {
        UIPlayersInformation.Instance.Player.UpdateInfoBattleShip(PlayerShip, true);
        UIPlayersInformation.Instance.Player.UpdateBuffs(PlayerContext.S);
        BattleShip target = PlayerShip.Target;
        if (target != null)
        {
            UIPlayersInformation.Instance.Target.UpdateInfoBattleShip(target, false);
            UIPlayersInformation.Instance.Target.UpdateBuffs(target.Context);
        }
        else
        {
            UIPlayersInformation.Instance.Target.UpdateInfoShip(null, false);
        }
    }

    /// <summary>
    /// While the player health bar is visible, updates its range and value and places it and the
    /// name label over the player ship on screen.
    /// </summary>
    public void UpdatePlayerData()
    {
        if(BattleModeController.Instance.View.PlayerHealthProgressBar.Visible)
        {
            BattleModeController.Instance.View.PlayerHealthProgressBar.MinValue = 0.0f;
            BattleModeController.Instance.View.PlayerHealthProgressBar.MaxValue = PlayerContext.S.VisualShip.MaxHealth;
            var v = PlayerContext.S.VisualShip.Health;
            // The bar value is assigned only when it changed.
            if(BattleModeController.Instance.View.PlayerHealthProgressBar.Value != v)
                BattleModeController.Instance.View.PlayerHealthProgressBar.Value = v;
            
            Vector2 vector = ActionScreenCamera.S.camera.WorldToScreenPoint(Useful.FromGamePlane(PlayerContext.S.FreeSpacePlayer.Position));
            Vector2 vector2 = ActionScreenCamera.S.camera.WorldToScreenPoint(Useful.FromGamePlane(PlayerContext.S.FreeSpacePlayer.Position + new Vector2(0f, BattleModeController.Instance.View.PlayerDataYOffset)));
            // The screen point is scaled by 2 on Windows, otherwise by the UI quality multiplier.
            float multiplier = UIQuality.IsWindows() ? 2.0f : UIQuality.GetMultiplier(false);
            vector *= multiplier;
            vector2 *= multiplier;
            // The offsets default to 1024 and 768; with Flexible scaling they become half the
            // active UI width and height. Example: a point (600, 500) times 2 is (1200, 1000),
            // which minus (1024, 768) places the bar at (176, 232).
            float num = 1024f;
            float num2 = 768f;
            if(UIRoot.Root.scalingStyle == UIRoot.Scaling.Flexible)
            {
                num = (float)(UIRoot.Root.activeWidth / 2);
                num2 = (float)(UIRoot.Root.activeHeight / 2);
            }
            
            UITools.RepositionXY(BattleModeController.Instance.View.PlayerNameLabel.cachedTransform, Mathf.Round(vector.x - num), Mathf.Round(vector.y - num2) + 0.5f, true);
            UITools.RepositionXY(BattleModeController.Instance.View.PlayerHealthBackground.cachedTransform, Mathf.Round(vector2.x - num), Mathf.Round(vector2.y - num2), true);
            UITools.RepositionXY(BattleModeController.Instance.View.PlayerHealthProgressBar.transform, Mathf.Round(vector2.x - num), Mathf.Round(vector2.y - num2), true);
        }
    }

    /// <summary>
    /// Stores the screen position of a new tap: mouse button 0 on desktop and editor platforms, the
    /// first touch in its Began phase elsewhere.
    /// </summary>
    private void checkTargetSelect()
    {
        if(!CustomInput.anyKey)
            return;

        bool isTapDown = false;
        if(Application.platform == RuntimePlatform.OSXEditor
            || Application.platform == RuntimePlatform.WindowsEditor
            || Application.platform == RuntimePlatform.OSXPlayer
            || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            if(CustomInput.GetMouseButtonDown(0))
            {
                touchPos = Input.mousePosition;
                isTapDown = true;
            }
        }
        else
        {
            if(Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began)
            {
                touchPos = Input.touches[0].position;
                isTapDown = true;
            }
        }
    }

    /// <summary>
    /// Обработка уничтожения корабля
    /// </summary>
    /// <param name="killedShip">убитый корабль</param>
    internal void KillShip(BattleShip killedShip)
    {
        // Recorded for every killed ship, on either side; StopBattle passes the last value on to
        // the level transition.
        lastEnemyDiedPosition = killedShip.Position;
        if (PlayerShips.Contains(killedShip))
        {
            // The dead ship's drones on its side get their HP set to zero before it leaves the
            // side list.
            foreach (var drone in PlayerShips.AsEnumerable().Where(sh => sh.IsDrone && sh.DroneMaster == killedShip))
            {
                drone.Ship.HP = 0;
            }

            PlayerShips.Remove(killedShip);
        }
        if (EnemyShips.Contains(killedShip))
        {
            foreach (var drone in EnemyShips.AsEnumerable().Where(sh => sh.IsDrone && sh.DroneMaster == killedShip))
            {
                drone.Ship.HP = 0;
            }

            EnemyShips.Remove(killedShip);
        }
        // Removal from Ships happens for every killed ship, whether or not it was found in a side
        // list.
        Ships.Remove(killedShip);

        if (killedShip.Ship.ItemsInSlots.AutoTurret != null)
            killedShip.Ship.ItemsInSlots.AutoTurret.DisposeOperation();

        // Every rocket this ship owns is told to lose its target, walking from the end of the
        // list.
        for (int i = killedShip.OwnedRockets.size - 1; i >= 0; i--)
        {
            var rk = killedShip.OwnedRockets.buffer[i];
            rk.LoseTarget();
        }

        killedShip.Buffs.Die();
       
        killedShip.Context.VisualShip.DisableShieldFieldInstantly();

        if (FrameManager.Enable)
            FrameManager.Instance.StopTrack(killedShip.InteractionEntry);
        else
            FrameSystem.Instance.StopTracking(killedShip.gameObject);

        // The visual ship returns an explosion object, or null; the camera follows it in place of
        // the dead ship.
        GameObject explosion = killedShip.Context.VisualShip.Die(killedShip.Speed);

        EmptyBehaviour corpseBeh = explosion == null ? null : explosion.AddShimComponent<EmptyBehaviour>();

        // Only the shim battle component is destroyed; the GameObject stays behind.
        Destroy(killedShip.ShimMonoBehavior);

        ActionScreenCamera.S.TrackObjects.Remove(killedShip);
        if (corpseBeh != null)
            ActionScreenCamera.S.TrackObjects.Add(corpseBeh);

        // After three seconds the corpse leaves the camera's tracked set, provided the set is not
        // empty, and the camera switches at a custom speed.
        new Async().Wait(3f).Do(delegate ()
        {
            if(ActionScreenCamera.S.TrackObjects.size > 0 && corpseBeh != null)
            {
                ActionScreenCamera.S.TrackObjects.Remove(corpseBeh);
                ActionScreenCamera.S.OnTargetSwitchCustomSpeed(5.0f, 10000.0f);
            }
        }).Run();

        // Killing the main enemy with no enemies left starts finalizing and clears all targets;
        // otherwise the first remaining enemy entry becomes the main ship and every other enemy
        // flies as its wingman.
        if (killedShip == MainEnemyShip)
            if (EnemyShips.size == 0)
            {
                // finalize battle
                startFinalizeBattle();
                for (int i = 0; i < Ships.size; ++i)
                {
                    var ship = Ships.buffer[i];
                    ship.Target = null;
                }
            }
            else
            {
                MainEnemyShip = EnemyShips.buffer[0];
                MainEnemyShip.NavigationMode = BattleShip.NavigationModes.RandomCourse;
                for (int i = 0; i < EnemyShips.size; ++i)
                {
                    var ship = EnemyShips.buffer[i];
                    if (ship != MainEnemyShip)
                        ship.NavigationMode = BattleShip.NavigationModes.Wingman;
                }
            }

        else if (killedShip == PlayerShip)
        {
            // The player's death also starts finalizing, and the camera stops tracking the rest
            // and looks forward.
            startFinalizeBattle();
            ActionScreenCamera.S.TrackObjects.Clear();
            ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.TargetObjectForward;
        }

        else
            BattleModeController.Instance.ClearTargetList();

        // Every path ends with a camera target switch.
        ActionScreenCamera.S.OnTargetSwitch();
    }

    /// <summary>
    /// Начать завершение боя
    /// Используется для запуска всех процессов, которые могут плохо повлиять на игровой процесс при завершении боя 
    /// </summary>
    public void startFinalizeBattle()
    {
        if (isBattleFinalizing)
            return;

        isBattleFinalizing = true;

        foreach (var rocket in S.RocketsInSpace)
        {
            rocket.LoseTarget();
        }

        // Entering BattleEnd makes Update wait for timeFinalizeBattle and then call StopBattle.
        CurrentPhase = Phase.BattleEnd;

        for (int i = 0; i < Ships.size; ++i)
        {
            BattleShip ship = Ships.buffer[i];
            ship.Buffs.Die();
        }

        if (BattleEnded != null)
            BattleEnded();

        timeFinalizeBattle = SpaceTime.time + BattleSettings.S.BattleStartAndEndDelay;

        // Example: with a delay of 3, the result label appears after 2 seconds and StopBattle runs
        // at 3; a living player ship means Win, otherwise Defeat.
        new Async().Wait(BattleSettings.S.BattleStartAndEndDelay - 1.0f).Do(delegate ()
        {
            if(!PlayerShip.IsNullOrDead())
            {
                BattleModeController.Instance.View.BattleModeLabel.Phase = 2;
                BattleModeController.Instance.View.BattleModeLabel.text = Localization.Instance.Get("Battle.Win");
            }
            else
            {
                BattleModeController.Instance.View.BattleModeLabel.Phase = 2;
                BattleModeController.Instance.View.BattleModeLabel.text = Localization.Instance.Get("Battle.Defeat");
            }
        }).Run();

        BattleModeController.Instance.StatusText = string.Empty;
        UIPlayersInformation.Instance.Player.ClearAllBuffs();
        UIPlayersInformation.Instance.Target.ClearAllBuffs();
    }

    /// <summary>
    ///  Прекратить бой
    /// </summary>
    public void StopBattle(bool isPvpInterrupted = false)
    {
        if (isBattleFinalized)
            return;
        // Setting isBattleFinalizing too means that when KillShip below hits the last main enemy,
        // its startFinalizeBattle call does nothing.
        isBattleFinalized = isBattleFinalizing = true;

        ArrowController.HideArrow();
        foreach (var sphere in EnergySpheres)
        {
            Destroy(sphere.gameObject);
        }
        for (int i = 0; i < effectToDestroy.size; i++)
        {
            var ef = effectToDestroy.buffer[i];
            Destroy(ef.effect);
        }
        effectToDestroy.Clear();
        if (timerBlinking != null)
        {
            timerBlinking.Dispose();
            timerBlinking = null;
        }

        CurrentPhase = Phase.BattleEnd;

        BattleModeController.Instance.View.TimerLabel.Visible = false;
		// The player wins exactly when its battle ship is still alive, on every path including an
		// interrupted PvP battle.
		bool isPlayerWin = !PlayerShip.IsNullOrDead();

        for (int i = 0; i < EnemyShips.size; i++)
        {
            var ship = EnemyShips.buffer[i];
            if (FrameManager.Enable)
                FrameManager.Instance.StopTrack(ship.InteractionEntry);
            ship.UnregisterInteraction();
        }

        PlayerShip.Target = null;

        // Goes over a copy of the rocket set, because detonating rockets while iterating the live
        // set is avoided.
        foreach (var rocket in S.RocketsInSpace.ToArray())
        {
            rocket.Detonate(false, Vector3.zero);
        }

        Item item = PlayerContext.S.ShipSlots.AuxEquipmentInSlots.FirstOrDefault(a => a != null && a.JediEnergyMax > 0);
        if (item != null)
        {
            // After the battle the player's energy gets zero, in the battle belt it gets the current amount of energy
            if (isPlayerWin)
                item.JediEnergyLeft = (int)System.Math.Min(PlayerContext.S.Energy, item.JediEnergyMax); 
            else
                item.JediEnergyLeft = 0;
        }
        
        #region reset player ship

        if (!isPvpInterrupted)
        {
            // Sound when the battle ends
            if (isPlayerWin)
            {
                // Goes backwards because KillShip removes each ship from EnemyShips.
                for (int i = EnemyShips.size - 1; i >= 0; --i)
                {
                    BattleShip ship = EnemyShips.buffer[i];
                    KillShip(ship);
                }

                SoundManager.instance.PlayAudioUI(UISoundPreset.S.FightWin);
            }
            else
                SoundManager.instance.PlayAudioUI(UISoundPreset.S.FightLose);

        }

        // The fleet regains free-space behaviour, clicking, navigation and a Hostile frame,
        // whatever the result.
        FreeSpaceObject mainObject = BattlingFleet;
        mainObject.enabled = true;
        mainObject.IsClickable = true;
        BattlingFleet.Context.VisualShip.NavigationObject = BattlingFleet;
        if (FrameManager.Enable)
            FrameManager.Instance.Track(mainObject.InteractionEntry, FrameManager.FrameManagerType.Enemy, mainObject);
        else
        {
            FrameSystem.Instance.Hide(mainObject.gameObject);
            FrameSystem.Instance.StopTracking(mainObject.gameObject);
            FrameSystem.Instance.Track(mainObject.gameObject, FramePrefabController.FrameType.Hostile, mainObject);
            FrameSystem.Instance.Show(mainObject.gameObject);
        }

        // Outside PvP, NPC inventories reload. A win kills the fleet; a loss makes it and its
        // wingmen visible again with reset pools and restarted navigation.
        if (!IsPvpBattle)
        {
            ((NPCShipSlotInventory)BattlingFleet.Context.Ship.ItemsInSlots).LoadInventory();

            foreach (FreeSpaceWingman wingman in BattlingFleet.Wingmans)
            {
                wingman.enabled = true;
                wingman.Context.VisualShip.NavigationObject = wingman;
                ((NPCShipSlotInventory)wingman.Context.Ship.ItemsInSlots).LoadInventory();
            }

            if (isPlayerWin)
                BattlingFleet.Kill();
            else
            {
                BattlingFleet.Context.VisualShip.IsVisible = true;
                BattlingFleet.Context.Ship.ResetPools();
                if (!FrameManager.Enable)
                    BattlingFleet._UpdateFramesState();

                foreach (FreeSpaceWingman wingman in BattlingFleet.Wingmans)
                {
                    wingman.Context.VisualShip.IsVisible = true;
                    wingman.InitNavigation();
                    wingman.Context.Ship.ResetPools();
                    if (FrameManager.Enable)
                        FrameManager.Instance.StopTrack(wingman.Context.BattleShip.InteractionEntry);
                    else
                        FrameSystem.Instance.StopTracking(wingman.gameObject);
                }
            }

            NewFreeSpaceFleet fleet = BattlingFleet;
            if (fleet != null)
            {
                // A fleet turned hostile by an action goes back to Friendly after the battle if it
                // was friendly before.
                if (fleet.IsSetAggressiveByAction)
                {
                    if (fleet.WasFriendlyWhenSetAggressiveByAction)
                    {
                        fleet.ChangeType(FleetTypes.Friendly);
                        fleet.WasFriendlyWhenSetAggressiveByAction = false;
                    }

                    fleet.IsSetAggressiveByAction = false;
                }
            }
        }


        // Drones are destroyed outright because they exist only for the battle; other ships lose
        // their buffs, shields, auto turret and battle component.
        for (int i = 0; i < Ships.size; i++)
        {
            BattleShip ship = Ships.buffer[i];
            if (ship.IsDrone)
            {
                Destroy(ship.gameObject);
                continue;
            }
            ship.Buffs.Die();
            {
                ship.Context.VisualShip.IsShieldFieldEnabled = false;

                if (ship.Ship.ItemsInSlots.AutoTurret != null)
                    ship.Ship.ItemsInSlots.AutoTurret.DisposeOperation();
                Destroy(ship.ShimMonoBehavior);
            }
        }

        PlayerContext.S.FreeSpacePlayer.enabled = true;
        PlayerContext.S.FreeSpacePlayer.EnableGestures();
        PlayerContext.S.VisualShip.NavigationObject = PlayerContext.S.FreeSpacePlayer;
        // Gets the battle ship before the reference below is cleared.
        PlayerContext.S.FreeSpacePlayer.SyncNavigationAfterBattle(PlayerContext.S.BattleShip);
        PlayerContext.S.BattleShip = null;
        #endregion

        #region Remove battle data

        RemoveBattleAbilitiesFromPlayer();

        #endregion

        #region Exit battle ()
        ActionScreenCamera.S.TrackObjects.Clear();
        ActionScreenCamera.S.Target = PlayerContext.S.FreeSpacePlayer;
        ActionScreenCamera.S.Mode = ActionScreenCamera.Modes.TargetObjectForward;

        UIPlayersInformation.Instance.Target.UpdateInfoShip(null, false);
        UIPlayersInformation.Instance.Target.ClearAllBuffs();
        UIPlayersInformation.Instance.Player.ClearAllBuffs();

        // PvP and normal battles leave through different level transitions.
        if (IsPvpBattle)
            FreeSpaceLevel.S.TransitionOutOfPvpBattle(isPlayerWin, isPvpInterrupted, BattlingFleet);
        else
            FreeSpaceLevel.S.TransitionOutOfBattle(isPlayerWin, BattlingFleet, lastEnemyDiedPosition);

        PlayerContext.S.VisualShip.IsShieldFieldEnabled = false;

        //проверка - ушёл ли игрок из боя без потратания всех предметов
        PlayerContext.S.IsNeedFreespaceMinishop = false;
        if(PlayerContext.S.AttackBelt.VolumeUsed == 0 && PlayerContext.S.AttackBelt.VolumeUsed != cachedAttackBeltVolume)
            PlayerContext.S.IsNeedFreespaceMinishop = true;
        
        if(PlayerContext.S.DefenceBelt.VolumeUsed == 0 && PlayerContext.S.DefenceBelt.VolumeUsed != cachedDefenceBeltVolume)
            PlayerContext.S.IsNeedFreespaceMinishop = true;
        
        if(PlayerContext.S.DefenceBelt.NanitesInInventory.Count() == 0
            && PlayerContext.S.DefenceBelt.NanitesInInventory.Count() != cachedDefenceBeltNanitesVolume)
            PlayerContext.S.IsNeedFreespaceMinishop = true;
        
        if(!PlayerContext.S.ChosenBattleOrbID.HasValue && cachedBattleOrbVolume != 0)
            PlayerContext.S.IsNeedFreespaceMinishop = true;
        #endregion
        // Destroying the component triggers OnDestroy, which clears S.
        Destroy(this);
    }

    /// <summary>
    /// Drones may act in any phase; any other context acts by side: the player during its phase and
    /// before moving, NPCs during the enemy phase.
    /// </summary>
    public virtual bool CanContextAct(CommonContext ctx)
    {
        if (ctx.BattleShip != null && ctx.BattleShip.IsDrone)
            return true;
        return ctx is PlayerContext && CanPlayerAct || !(ctx is PlayerContext) && CanEnemyAct;
    }

    public void AddBattleAction(BattleActions.BattleAction action)
    {
        // New actions go at the end of the queue; PhaseEnd waits until the queue is empty.
        Actions.Items.Add(action);
        Log.Info(Log.Subsystems.Battle, "Added battle action: " + action);
    }

    /// <summary>
    /// After one frame, shows a tutorial arrow on a belt button or an ability button when a
    /// permanent event action lists the current fleet's template and the button is clickable; the
    /// arrow hides again when the wait-for-click callback fires.
    /// </summary>
    public void CheckTutorialArrows()
    {
        new Async().WaitFrames(1).Do(delegate ()
        {
            var act = EventsManager.S.PermanentActions.FirstOrDefault(a => a.Action is Actions.ShowArrowConsumableInBattleAction);
            if(act != null)
            {
                var show = (Actions.ShowArrowConsumableInBattleAction)act.Action;
                if(show.FleetTemplateIDs.Contains(BattlingFleet.TemplateID))
                {
                    var button = BattleModeController.Instance.GetBeltButton(show.ItemTemplateID);
                    if(button != null && button.Clickable)
                    {
                        ArrowController.ShowArrow(button.gameObject, show.Direction);
                        
                        Useful.WaitClickOnButton(null, delegate (bool isClicked)
                        {
                            ArrowController.HideArrow();
                        });
                    }
                }
            }

            var act2 = EventsManager.S.PermanentActions.FirstOrDefault(a => a.Action is Actions.ShowArrowAbilityInBattleAction);
            if(act2 != null)
            {
                var show = (Actions.ShowArrowAbilityInBattleAction)act2.Action;
                if(show.FleetTemplateIDs.Contains(BattlingFleet.TemplateID))
                {
                    var button = BattleModeController.Instance.GetAbilityButton(show.AbilityID);
                    if(button != null && button.Clickable)
                    {
                        ArrowController.ShowArrow(button.gameObject, show.Direction);
                        
                        Useful.WaitClickOnButton(null, delegate (bool isClicked)
                        {
                            ArrowController.HideArrow();
                        });
                    }
                }
            }
        }).Run();
    }

    /// <summary>
    /// Raises PhaseChanged without changing the phase, for subclasses.
    /// </summary>
    protected void ReportPhaseChanged()
    {
        if (PhaseChanged != null)
            PhaseChanged();
    }

    public void ToggleAllEnergySpheres(bool enable)
    {
        foreach (var sphere in EnergySpheres)
        {
            // Turns every sphere's object tree on or off together.
            sphere.gameObject.SetActiveRecursively(enable);
        }
    }

    /// <summary>
    /// Shows a boss message in the enemy label style for three seconds, replacing any pending label
    /// reset.
    /// </summary>
    public void ShowBossPhaseMessage(string message)
    {
        var battleView = BattleModeController.Instance.View;

        battleView.BattleModeLabel.Phase = 1;
        battleView.BattleModeLabel.text = message;

        if (battleModeLabelReset != null)
            battleModeLabelReset.Dispose();
        battleModeLabelReset = new Async().Wait(3.0f).Do(delegate ()
            {
                battleView.BattleModeLabel.text = string.Empty;
            }).Run();
    }

    /// <summary>
    /// BattleStart and BattleEnd wrap the battle; Player, Enemy and PhaseEnd cycle in between, with
    /// PhaseEnd coming after each side's moves.
    /// </summary>
    public enum Phase
    {
        BattleStart,
        BattleEnd,
        Player,
        Enemy,
        PhaseEnd,
    }

    /// <summary>
    /// An effect object, the velocity Update moves it by each frame, and the absolute time at which
    /// it is destroyed.
    /// </summary>
    public class EffectTime
    {
        public float timeToDestroy;
        public GameObject effect;
        public Vector3 speed;

        public EffectTime(GameObject effect, Vector3 speed, float time)
        {
            this.effect = effect;
            this.speed = speed;
            this.timeToDestroy = time;
        }
    }
}
