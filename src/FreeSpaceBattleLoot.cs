/*
 * Loot that floats on the free-space map until it is picked up or its lifetime ends. Init builds
 * the visual and adds a drift navigator and a pull navigator, which share one spin. It then starts
 * a timed self-destroy and either registers a tap interaction or, for loot from a
 * FreeSpaceContainer, starts pulling at once. StartPulling cancels the timer and turns on the
 * navigator that draws the loot toward the player. Update calls Gather once the loot comes close
 * enough, and Gather claims the reward and removes the object. Every instance is listed in
 * FreeSpaceLevel.S.Loot, and Die keeps that list in step.
 */
using System.Linq;
using UnityEngine;
using System;
using Data;
using Newtonsoft.Json.Linq;
using Rewards;

public class FreeSpaceBattleLoot : NavigationBase, IHasInteraction
{
	/// <summary>
	/// Game units between the player and the segment the loot moved this step. Testing the segment
	/// means fast loot cannot pass through the player between frames.
	/// </summary>
	private const float GatherDistance = 10;

	/// <summary>
	/// StartPulling sets this, and Update only checks for gathering while it is true.
	/// </summary>
	public bool WasCatched;
	private Vector3 rotAxis;
	private float rotSpeed;
	public GameObject Visual;
	private GameObject pullingEffect;
	private Async autoDestroyOperation;

	/// <summary>
	/// When set, it runs after a successful Gather.
	/// </summary>
	public SavedAsyncOps.GainItem GainQuestItemSavedOp;
	private FlyingNumberList flyTextList = new FlyingNumberList();

	public Reward Reward { get; private set; }
	public InteractionManager.Entry InteractionEntry { get; private set; }
	public object Source { get; private set; }

	public void Init(string[] models, object source, Reward reward)
	{
		Reward = reward;
		Source = source;

		GameObject prefab = Resources.Load(models.Random()) as GameObject;;

		if (prefab != null)
		{
			// Prefabs with ShipParams are built through the ship factory, and other prefabs are
			// instantiated directly.
			if (prefab.GetComponent<ShipParams>() != null)
			{
				Visual = VisualFactory.createShip(
					prefab, null, VisualFactory.CreateMode.FreeSpace, false, string.Empty);
			}
			else
			{
				Visual = Instantiate(prefab) as GameObject;
			}
		}

		if (EnvironmentParams.S != null)
		{
			EnvironmentParams.S.ApplyTo(Visual);
		}

		Visual.transform.parent = gameObject.transform;
		Visual.transform.localPosition = Vector3.zero;
		Visual.transform.localScale = new Vector3(1, 1, 1);

		// Loot from a container copies the container's rotation and scale. It gets no tap
		// interaction and is pulled at once.
		var battleContainer = source as FreeSpaceContainer;
		if (battleContainer != null)
		{
			Visual.transform.localRotation = battleContainer.Visual.transform.localRotation;
			Visual.transform.localScale = battleContainer.Visual.transform.localScale;
		}
		else
		{
			Visual.transform.localRotation = Quaternion.identity;
		}

		Course = Useful.RandomVector2OnUnitCircle();

		rotAxis = UnityEngine.Random.onUnitSphere;
		rotSpeed = new RandomRange(25f, 50f).Value;
		Navigators.Add(new Navigators.BattleLootNavigator(this, new RandomRange(25f, 50f), rotSpeed, rotAxis, 50f));
		Navigators.Add(new Navigators.CatchedNavigator(this, PlayerContext.S.FreeSpacePlayer, rotSpeed, rotAxis));

		float timeOfLife = EditorParsedData.S.Settings["timeOfLifeLootContainers"].Value<float>();
		// Destroys the loot after the configured game time unless StartPulling disposes this
		// operation first.
		autoDestroyOperation = new Async().WaitGameTime(timeOfLife).Do(() => Die()).Run();

		if (battleContainer == null)
		{
			InteractionEntry = InteractionManager.Register(
				gameObject,
				ActionScreenCamera.S.camera,
				new InteractionSize(new Vector2(120f, 120f), new Vector2(200f, 200f), 500f, 1000f).AreaProvider,
				() =>
				{
					// A tap is rejected unless the tutorial state is the default, CanGatherLoot or
					// CanDoAnythingExceptInterface.
					TutorialInterfaceState.States state = PlayerContext.S.TutorialInterfaceState.State;
					if (state != default(TutorialInterfaceState.States)
						&& state != TutorialInterfaceState.States.CanGatherLoot
						&& state != TutorialInterfaceState.States.CanDoAnythingExceptInterface)
					{
						return false;
					}

					// Every reward item must fit in the inventory. If any does not, the player is
					// warned, the next fly-to-point is suppressed and the loot stays.
					if (!PlayerContext.S.IsCargoOverloadingAllowed)
					{
						bool canAdd = RewardUtility.GetItems(this.Reward)
							.All(a => PlayerContext.S.Inventory.CanAddItem(ItemUtility.ItemReferences[a.ItemTemplateID], a.Amount));

						if (!canAdd)
						{
							PlayerContext.S.WarnCargoOverload();
							PlayerContext.S.FreeSpacePlayer.DisableNextFlyToPoint = true;
							return false;
						}
					}

					// Unregistering before pulling means the loot cannot be tapped a second time.
					// The untracking call matches whichever frame system tracked it below.
					InteractionManager.Unregister(gameObject);

					if (FrameManager.Enable)
					{
						FrameManager.Instance.StopTrack(InteractionEntry);
					}
					else
					{
						FrameSystem.Instance.StopTracking(gameObject);
					}
					StartPulling();

					return true;
				});

			if (FrameManager.Enable)
			{
				FrameManager.Instance.Track(InteractionEntry, FrameManager.FrameManagerType.Container, null);
			}
			else
			{
				FrameSystem.Instance.Track(gameObject, FramePrefabController.FrameType.Static, FrameSystem.Layer.BelowUI);
				FrameSystem.Instance.Show(gameObject);
			}
		}
		else
		{
			StartPulling();
		}

		// Gather's save check and Die both rely on this list.
		FreeSpaceLevel.S.Loot.Add(this);
	}

	public override void Start()
	{ 
	}

	public override void OnDestroy()
	{
		if (FrameSystem.Instance != null) FrameSystem.Instance.StopTracking(gameObject);

		if (!autoDestroyOperation.IsDisposed)
			autoDestroyOperation.Dispose();
	}

	public override void Update()
	{
		if (PlayerContext.S.FreeSpacePlayer == null)
			return;

		if (WasCatched)
		{
			if (Useful.IsPointNearSegment(Position, LastStepPosition, PlayerContext.S.FreeSpacePlayer.Position, GatherDistance))
			{
				Gather();
			}
		}

		base.Update();
	}

	public void StartPulling()
	{
		autoDestroyOperation.Dispose();

		// Single requires exactly one CatchedNavigator, and Init adds exactly one.
		Navigators.OfType<Navigators.CatchedNavigator>().Single().IsActive = true;
		WasCatched = true;

		pullingEffect = EffectManager.Instance.CreatePullingEffect(PlayerContext.S.VisualShip.gameObject, gameObject);
	}

	private void Gather()
	{
		SocialStats.S.AchievementLoot();

		Reward.Source = Source is NewFreeSpaceFleet ? "battle" : "loot";
		Reward.Claim(this, true, false);

		EventsManager.S.PickUpLoot(this);

		EffectManager.Instance.CreateTookEffect(PlayerContext.S.VisualShip.gameObject);
		if(pullingEffect != null)
			Destroy(pullingEffect);

		// Die runs first so the Loot check below sees only the loot that is left.
		Die();
			
		if (GainQuestItemSavedOp != null) 
			GainQuestItemSavedOp.ExecuteNormally();

		// Saves when the loot has no source or when nothing else from the same source remains. For
		// example, a fleet's three drops save after the third pickup.
		if (Source == null || !FreeSpaceLevel.S.Loot.Any(a => a.Source != null && a.Source == Source))
		{
			PlayerContext.S.SaveToDisk();
		}
	}

	private void Die()
	{
		// Unity destroys the object at the end of the frame, while the removal from the list
		// happens at once.
		Destroy(gameObject);
		FreeSpaceLevel.S.Loot.Remove(this);
	}
}
