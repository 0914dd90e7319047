/*
 * Drives one fragment thrown off the mining asteroid. Init records what the fragment drops, spawns
 * a mineral visual under it, places it 20 units out from the asteroid and sets its velocity, then
 * adds a fragment navigator and a catch navigator. Ore fragments also join MiningInstance's
 * fragment list, register a tap area and get a screen frame; a tap calls StartPulling, which turns
 * on the catch navigator and shows the yield. Each Update gathers a caught fragment once the ship
 * comes close, or kills a fragment that has left the camera view. Gather adds the drop to the
 * mining reward and stats, and Die hides the fragment and destroys it five seconds later.
 */
using UnityEngine;

using System.Linq;

public class MiningFragment : NavigationBase
{
	/// <summary>
	/// This is the radius passed to IsPointNearSegment when Update checks whether the ship has
	/// reached a caught fragment.
	/// </summary>
	private const float GatherDistance = 3;

    public bool WasCatched { get; private set; }

    public bool ContainsOre { get; private set;}

    public ItemIDAndAmount DroppedItem { get; private set;}


    float explodeTime;
	float dieTime;
    BattleActions.TokenAction action;
    public GameObject Visual;

    public bool IsDead;

	private InteractionManager.Entry interactionEntry;

    private GameObject pullingEffect;

    private FlyingNumberList _numbers = new FlyingNumberList();

	/// <summary>
	/// containsOre decides whether the fragment can be tapped, is counted in
	/// MiningInstance.S.Fragments and gets a frame; debrisSpeed becomes its own outward speed.
	/// </summary>
	public void Init(ItemIDAndAmount ditem, bool containsOre, GameObject prefabMineral, float debrisSpeed)
    {
        DroppedItem = ditem;
        ContainsOre = containsOre;

        if (!containsOre)
            explodeTime = float.MaxValue;
        else
            MiningInstance.S.Fragments.Add(this);

        Visual = (GameObject)Instantiate(prefabMineral);
        Visual.transform.parent = gameObject.transform;
        Visual.transform.localPosition = Vector3.zero;
        Visual.transform.localRotation = Quaternion.identity;
        Visual.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

		if(containsOre) {
			// The tap callback is StartPulling. The entry is kept so that frame tracking can be
			// stopped with it and the registration removed in Die.
			interactionEntry = InteractionManager.Register(gameObject, ActionScreenCamera.S.camera, new InteractionSize(new Vector2(100, 100), new Vector2(200, 200), 500, 1000).AreaProvider,
				StartPulling);
		}

        SustainedSpeed = debrisSpeed;
        Vector2 dir;
        // While FirstFragmentMined is false, the fragment flies toward (1, -1) normalized, about
        // (0.707, -0.707); every later fragment takes a random unit direction.
        if (!MiningInstance.S.FirstFragmentMined)
        {
            MiningInstance.S.FirstFragmentMined = true;
            dir = new Vector2(1.0f, -1.0f).normalized;
        }
        else
        {
            dir = Useful.RandomVector2OnUnitCircle();
        }

        // The fragment starts 20 units from the asteroid along dir, at the asteroid's height.
        Position = MiningInstance.S.Asteroid.Position + dir * 20;
        Useful.SetLocY(transform, MiningInstance.S.Asteroid.transform.position.y);

        // Velocity is the asteroid's velocity on the game plane plus the outward push, split into
        // a magnitude and a unit course. Example: with the asteroid still and debrisSpeed 4,
        // SpeedMagnitude is 4 and Course equals dir.
        var speedAsteroid = Useful.ToGamePlane(MiningInstance.S.Asteroid.Speed);
        var speed = speedAsteroid + SustainedSpeed * dir;
        SpeedMagnitude = speed.magnitude;
        Course = speed / speed.magnitude;

        var rotationAxis = Random.onUnitSphere;
        var rotationSpeed = MiningSettings.S.FragmentRotateSpeed.Value;
        Navigators.Add(new Navigators.MiningFragmentNavigator(this, rotationSpeed, rotationAxis));

        // This navigator uses the same rotation speed and axis as the fragment navigator;
        // StartPulling later sets its IsActive.
        Navigators.Add(new Navigators.CatchedNavigator(this, PlayerContext.S.MiningShip, rotationSpeed,
			rotationAxis));

        if (containsOre)
        {
            // FrameManager tracks the fragment through its interaction entry, while FrameSystem
            // tracks it through the game object; StartPulling and Die stop tracking the same way.
            if (FrameManager.Enable)
            {
                FrameManager.Instance.Track(interactionEntry, FrameManager.FrameManagerType.Container, null);
            }
            else
            {
                FrameSystem.Instance.Track(gameObject, FramePrefabController.FrameType.Friendly, FrameSystem.Layer.BelowUI);
                FrameSystem.Instance.Show(gameObject);
            }
        }
    }

    public override void Update()
    {
        // A dead fragment stays in the scene, hidden, until dieTime (five seconds after Die) and
        // is then destroyed.
        if (IsDead && SpaceTime.time > dieTime)
        {
            Destroy(gameObject);
            return;
        }

        if (!IsDead)
        {
            // The test is against the segment the fragment moved along since its last step, so the
            // ship is caught as passing within GatherDistance even if the fragment crosses it
            // between frames.
            if (WasCatched && PlayerContext.S.CurrentScreen == GameScreen.Mining)
            {
                if (Useful.IsPointNearSegment(Position, LastStepPosition, PlayerContext.S.MiningShip.Position, GatherDistance))
                {
                    Gather();
                }
            }
            else if (!new Rect(0, 0, 1, 1).Contains(Camera.main.WorldToViewportPoint(transform.position)) ||
                (!ContainsOre && SpaceTime.time > explodeTime))
            {
                // This branch is reached when the fragment is not caught, or is caught while the
                // current screen is not Mining. Such a fragment dies without being gathered once
                // it is outside the main camera's 0 to 1 viewport in x or y.
                Die();
            }

            // Navigation runs only while the fragment is alive.
            base.Update();
        }
    }

    /// <summary>
    /// Returns false and does nothing when the fragment is dead or already caught, when the game is
    /// paused outside tutorial mode, or when a tutorial state other than None or CanGatherMinerals
    /// is active. Because &amp;&amp; binds tighter than ||, the pause check reads IsPaused
    /// &amp;&amp; !TutorialMode.
    /// </summary>
    public bool StartPulling()
    {
        if (IsDead || WasCatched || PlayerContext.S.IsPaused && !TutorialController.TutorialMode ||
            (PlayerContext.S.TutorialInterfaceState.State != TutorialInterfaceState.States.None
            && PlayerContext.S.TutorialInterfaceState.State != TutorialInterfaceState.States.CanGatherMinerals))
            return false;

		// Reports the gathering step to the tutorial as done.
		if (PlayerContext.S.TutorialInterfaceState.State == TutorialInterfaceState.States.CanGatherMinerals)
			EventsManager.S.TutorialInterfaceActionDone();
		
		if (FrameManager.Enable)
			FrameManager.Instance.StopTrack(interactionEntry);
		else
			FrameSystem.Instance.StopTracking(gameObject);
		
        // Single throws unless exactly one CatchedNavigator exists; Init adds exactly one.
        Navigators.OfType<Navigators.CatchedNavigator>().Single().IsActive = true;
        WasCatched = true;

        FlyingNumbers.Instance.Spawn(
            this, FlyingNumbers.FlyNumberType.DamageNormal,
            "+" + DroppedItem.Amount + " " + ItemUtility.ItemReferences[DroppedItem.ID].Name, _numbers);

        // Kept so that Gather can destroy this effect when the fragment arrives.
        pullingEffect = EffectManager.Instance.CreatePullingEffect(PlayerContext.S.VisualShip.gameObject, this.gameObject);

        return true;
    }

    void Gather()
    {
        if (pullingEffect != null)
            Destroy(pullingEffect);

        EffectManager.Instance.CreateTookEffect(PlayerContext.S.VisualShip.gameObject);
        // The drop is merged into an existing item reward with the same item ID, or added as a new
        // reward. Example: a reward already holding 5 of the item plus a drop of 3 gives 8.
        // SingleOrDefault throws if two rewards share that ID.
        var reward = MiningInstance.S.Reward.Rewards.OfType<Rewards.ItemReward>().SingleOrDefault(a => a.ItemTemplateID == DroppedItem.ID);
        if (reward != null)
            reward.Amount += DroppedItem.Amount;
        else
            MiningInstance.S.Reward.Rewards.Add(new Rewards.ItemReward(DroppedItem.ID, DroppedItem.Amount));

        Die();
        // The cast throws unless the last stats object is a MiningStats.
        var minigStats = (MiningStats)PlayerContext.S.LastBattleOrMiningStats;
        minigStats.AmountMined += DroppedItem.Amount;
    }

    void Die()
    {
		if (FrameManager.Enable)
			FrameManager.Instance.StopTrack(interactionEntry);
		else
			FrameSystem.Instance.StopTracking(gameObject);
        IsDead = true;
        dieTime = SpaceTime.time + 5f;
        Visual.SetActiveRecursively(false);
        // Only ore fragments were added to Fragments and registered for interaction, so only they
        // are removed here.
        if (ContainsOre)
        {
            MiningInstance.S.Fragments.Remove(this);
            InteractionManager.Unregister(gameObject);
            interactionEntry = null;
        }
    }
      
}
