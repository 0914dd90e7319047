/*
 * Holds the battle state and movement of one ship. Init binds the ship to its context, reads run
 * and chase distances for its class from editor data, and registers click handling. Setting
 * NavigationMode rebuilds the navigator list and the sustained speed. Each Update runs the AI and
 * base navigation while the ship is alive; for the player it also fires a roll-triggered engine
 * effect and lets the B key spawn energy spheres. Target selection, combos, orb consumption and
 * death are handled here against the shared BattleInstance.S.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class BattleShip : NavigationBase, ICameraTrackObject, IHasInteraction
{
	private const float DEATH_DELAY = 0f;

	private BattleShip target;
	private BattleShip.NavigationModes navigationMode;

	public List<AbilityTypes> CurrentCombo;
	public int ComboProgress;
	public bool IsComboCompleted;
	public Ability ComboFinishAbility;

	private float _deathTimeout;
	/// <summary>
	/// Starts at the lowest float, so the first Update in RandomCourse mode switches at once.
	/// </summary>
	private float nextAttackRandomPointSwitch = -3.40282347E+38f;
	public BetterList<BattleRocket> OwnedRockets = new BetterList<BattleRocket>();

	public override float LinearAcceleration
	{
		get
		{
			return this.SustainedSpeed;
		}
	}

	public override float AngularAcceleration
	{
		get
		{
			// v²/r: a sustained speed of 10 with a turn radius of 50 gives 2.
			return this.SustainedSpeed * this.SustainedSpeed / this.Ship.TurnRadius;
		}
	}

	public override float RollSpeed
	{
		get
		{
			// A RollTime of 2 gives 0.25.
			return 0.5f / this.Ship.RollTime;
		}
	}

	public override float RollMaxAngle
	{
		get
		{
			return this.Ship.RollAngle;
		}
	}

	public float AttackerRunDist
	{
		get;
		private set;
	}

	public float AttackerChaseDist
	{
		get;
		private set;
	}

	public float CameraWeight
	{
		get;
		set;
	}

	public CommonContext Context
	{
		get;
		private set;
	}

	public Ship Ship
	{
		get;
		private set;
	}

	public bool IsEnemy
	{
		get;
		set;
	}

	public bool IsDead
	{
		get;
		private set;
	}

	public bool MadePhaseMove
	{
		get;
		set;
	}

	public List<Effect> AbilityUsingEffects
	{
		get;
		set;
	}

	public List<ShipParameterEffect> OrbEffects
	{
		get;
		set;
	}

	public List<ShipParameterEffect> BossAIEffects
	{
		get;
		set;
	}

	public List<ShipParameterEffect> PermanentBattleEffects
	{
		get;
		set;
	}

	public NewFreeSpaceFleet Fleet
	{
		get;
		set;
	}

	public int Index
	{
		get;
		set;
	}

	public BattleShip Target
	{
		get
		{
			return this.target;
		}
		set
		{
			// Selection UI changes only for the player ship. The old living target is deselected
			// before the swap and the new living target selected after it, using FrameManager or
			// FrameSystem depending on FrameManager.Enable.
			if (this.target != value)
			{
				if (this == BattleInstance.S.PlayerShip && !Useful.IsNullOrDead(this.Target))
				{
					if (FrameManager.Enable)
					{
						FrameManager.Instance.Deselect(this.Target.InteractionEntry);
					}
					else
					{
						FrameSystem.Instance.Deselect(this.Target.Context.VisualShip.gameObject, false);
					}
				}
				this.target = value;
				if (this == BattleInstance.S.PlayerShip && !Useful.IsNullOrDead(this.Target))
				{
					if (FrameManager.Enable)
					{
						FrameManager.Instance.Select(this.target.InteractionEntry);
					}
					else
					{
						FrameSystem.Instance.Select(this.target.gameObject, true);
					}
					BattleModeController.Instance.UpdateSelectShip(this.target.Ship);
				}
			}
		}
	}

	public override NavigationBase BaseTarget
	{
		get
		{
			return this.Target;
		}
	}

	public BattleShip AttackTarget
	{
		get
		{
			// When the player has targeted a non-enemy, attacks go to MainEnemyShip; every other
			// case returns Target.
			if (BattleInstance.S == null || this.Target == null || this != BattleInstance.S.PlayerShip || this.Target.IsEnemy)
			{
				return this.Target;
			}
			return BattleInstance.S.MainEnemyShip;
		}
	}

	public ShipAI AI
	{
		get;
		private set;
	}

	public BuffsManager Buffs
	{
		get;
		set;
	}

	public InteractionManager.Entry InteractionEntry
	{
		get;
		private set;
	}

	public bool IsDrone
	{
		get;
		set;
	}

	public DroneType DroneType
	{
		get;
		set;
	}

	public BattleShip DroneMaster
	{
		get;
		set;
	}
	public BattleShip.NavigationModes NavigationMode
	{
		get
		{
			return this.navigationMode;
		}
		set
		{
			this.navigationMode = value;
			// The navigators are rebuilt from scratch on every set, so setting the same mode again
			// still resets them.
			this.Navigators.Clear();
			if (this.navigationMode == BattleShip.NavigationModes.RandomCourse)
			{
				// With speed 200 and a 20 percent decrease, this gives 200 * 0.1 * 0.8 = 16.
				// Drones instead take 1.5 times the player's sustained speed.
				this.SustainedSpeed = BattleInstance.S.MainShipSpeed * 0.1f * (1f - BattleSettings.S.BattleSpeedDecreasePercent * 0.01f);
			}
			else if (this.IsDrone)
			{
				this.SustainedSpeed = BattleInstance.S.PlayerShip.SustainedSpeed * 1.5f;
			}
			else
			{
				this.SustainedSpeed = this.Ship.Speed * 0.1f * (1f - BattleSettings.S.BattleSpeedDecreasePercent * 0.01f);
			}
			// Every mode starts with a priority-0 random-point navigator in BattleArea at the
			// sustained speed; the modes below add their own navigators on top.
			this.Navigators.Add(new Navigators.RandomPointNavigator(this, 0, this.SustainedSpeed, BattleInstance.S.BattleArea, 300f, 400f, 5f));
			switch (this.navigationMode)
			{
				case BattleShip.NavigationModes.RandomCourse:
				// Priority starts at -1. Update negates it periodically to alternate between
				// wandering and attacking.
				this.Navigators.Add(new Navigators.AttackNavigator(this, -1, true, 0f, 0f, null));
				break;
				case BattleShip.NavigationModes.Wingman:
				if (this.IsDrone)
				{
					// Logistics drones only keep their distance from their master, while Repair
					// drones also attack. Other drone types keep only the random-point navigator.
					if (this.DroneType == DroneType.Logistics)
					{
						this.Navigators.Add(new Navigators.KeepDistanceNavigator(this, 3, 1f, this.DroneMaster, false, 10f, 25f));
					}
					else
					{
						if (this.DroneType == DroneType.Repair)
						{
							this.Navigators.Add(new Navigators.AttackNavigator(this, 2, true, 0f, 0f, null));
							this.Navigators.Add(new Navigators.KeepDistanceNavigator(this, 3, 1f, this.DroneMaster, false, null, null));
						}
					}
				}
				else
				{
					this.Navigators.Add(new Navigators.AttackNavigator(this, 2, true, 0f, 0f, null));
					this.Navigators.Add(new Navigators.KeepDistanceNavigator(this, 3, 1f, BattleInstance.S.MainEnemyShip, false, null, null));
					// Non-drone wingmen keep apart from every other ship already in Wingman mode,
					// at priority 4. Ships switched to Wingman later are not added to navigators
					// built earlier.
					for (int i = 0; i < BattleInstance.S.Ships.size; i++)
					{
						BattleShip battleShip = BattleInstance.S.Ships.buffer[i];
						if (battleShip.NavigationMode == BattleShip.NavigationModes.Wingman && battleShip != this)
						{
							this.Navigators.Add(new Navigators.KeepDistanceNavigator(this, 4, 1f, battleShip, true, null, null));
						}
					}
				}
				break;
				case BattleShip.NavigationModes.Attacker:
				this.Navigators.Add(new Navigators.AttackNavigator(
					this, 2, true, 0f, 0f, null));
				break;
				default:
				break;
			}
		}
	}

	public bool ShowHelperCircles
	{
		get;
		set;
	}

	public void ChangeTarget(Ship ship)
	{
		if (ship == null)
		{
			// A null ship falls back to the main enemy.
			this.Target = BattleInstance.S.MainEnemyShip;
			return;
		}
		this.Target = ship.Context.BattleShip;
	}

	public void Init(CommonContext context, NavigationBase freeSpaceNav,
		ShipAI ai, bool isClickable, NewFreeSpaceFleet fleet = null)
	{
		this.Context = context;
		this.Ship = context.Ship;
		this.Fleet = fleet;
		this.AI = ai;
		this.OwnedRockets.Clear();
		JObject jobject = Useful.GetPropertyCI<ShipClass>(EditorParsedData.S.ShipClasses, this.Ship.Class);
		this.AttackerRunDist = jobject["runDist"].Value<float>();
		this.AttackerChaseDist = jobject["chaseDist"].Value<float>();
		this.CollisionRadius = 10f;
		this.CameraWeight = 1f;
		this.ShowHelperCircles = true;
		this.Buffs = new BuffsManager(context);
		if (freeSpaceNav != null)
		{
			// The ship enters battle with the heading and speed it had in free space.
			this.Course = freeSpaceNav.Course;
			this.SpeedMagnitude = freeSpaceNav.SpeedMagnitude;
		}
		this.ComboProgress = 0;
		this.ComboFinishAbility = null;
		this.IsComboCompleted = false;
		if (this.Context is PlayerContext)
		{
			BattleModeController.Instance.UpdateCombo();
		}
		if (isClickable)
		{
			this.InteractionEntry = InteractionManager.Register(gameObject,
				ActionScreenCamera.S.camera,
				new InteractionSize(new Vector2(150f, 150f), new Vector2(200f, 200f),
					500f, 1000f).AreaProvider, OnClick);
		}
		this.AbilityUsingEffects = new List<Effect>();
		this.OrbEffects = new List<ShipParameterEffect>();
		this.BossAIEffects = new List<ShipParameterEffect>();
		this.PermanentBattleEffects = new List<ShipParameterEffect>();
	}

	public override void Update()
	{
		if (!this.IsDead)
		{
			this.AI.Update();
			// RandomCourse mode adds exactly one AttackNavigator, which Single requires. Negating
			// its priority turns -1 into 1, and the next switch comes after the attack duration;
			// the next flip returns it to -1 for the random-course duration.
			if (this.NavigationMode == BattleShip.NavigationModes.RandomCourse && SpaceTime.time > this.nextAttackRandomPointSwitch)
			{
				Navigators.AttackNavigator attackNavigator = this.Navigators.OfType<Navigators.AttackNavigator>().Single<Navigators.AttackNavigator>();
				attackNavigator.Priority = -attackNavigator.Priority;
				this.nextAttackRandomPointSwitch = SpaceTime.time + ((attackNavigator.Priority < 0) ? BattleSettings.S.BattleMainEnemyNavigationModeRandomCourseDuration : BattleSettings.S.BattleMainEnemyNavigationModeAttackDuration);
			}
			base.Update();
		}
		// This block runs even after death.
		if (this.Context is PlayerContext)
		{
			// The manoeuvre engine effect fires on entering an edge of the roll range: above 0.7
			// or below 0.3, while armed. Re-arming only happens once the roll returns to the middle
			// band.
			if ((this.Roll > 0.7f || this.Roll < 0.3f) && this.newRoll)
			{
				PlayerContext.S.VisualShip.EngineOnManoeuvre();
				this.newRoll = false;
			}
			if (this.Roll > 0.3f && this.Roll < 0.7f)
			{
				this.newRoll = true;
			}
			if (CustomInput.GetKeyDown(KeyCode.B))
			{
				this.SpawnEnergySpheres();
			}
		}
	}

	/// <summary>
	/// Arms the manoeuvre engine effect; Update clears it when the effect fires and sets it again
	/// in the middle roll band.
	/// </summary>
	private bool newRoll = true;

	public void Die()
	{
		// The IsDead guard makes repeated calls add a single DeathNavigator and call KillShip
		// once. Roll speed falls back to 0 when the model has no ShipParams.
		if (!this.IsDead)
		{
			ShipParams componentInChildren = this.Context.VisualShip.Model.GetComponentInChildren<ShipParams>();
			float rollSpeed = (componentInChildren == null) ? 0f : componentInChildren.DeathRollSpeed;
			this.Navigators.Add(new Navigators.DeathNavigator(this, 0f, rollSpeed));
			this.IsDead = true;
			this.UnregisterInteraction();
			BattleInstance.S.KillShip(this);
		}
	}
	public void ShowInScrollCombatText(AttackResult result)
	{
		this.Context.VisualShip.ShowInScrollCombatText(result, this);
	}
	public void GenerateCombo(AbilityStaticInfo firstAbility)
	{
		if (this.Context is PlayerContext && BattleInstance.S.IsNotWeaponAbility)
		{
			return;
		}
		// AI ships get combos only when they have no fleet data or their fleet uses PvP AI.
		if (!(this.Context is PlayerContext) && this.Fleet != null && this.Fleet.I != null && !this.Fleet.I.IsUsingPvpAI)
		{
			return;
		}
		this.IsComboCompleted = false;
		// Picks the first Combos ability whose first ComboOrder entry is a case-insensitive prefix
		// of the used ability's type. Each entry then maps to this ship's first Attack ability
		// with a matching prefix, and First throws when nothing matches. Progress starts at 1
		// because the triggering ability fills the first step.
		AbilityStaticInfo comboAbility = EditorParsedData.S.Abilities.Values.First((AbilityStaticInfo a) => a.Group == AbilityGroups.Combos && firstAbility.Type.ToString().ToLower().StartsWith(a.ComboOrder.First<string>().ToLower()));
		this.CurrentCombo = (from s in comboAbility.ComboOrder
		                     select this.Context.Abilities.First((Ability a) => a.I.Group == AbilityGroups.Attack && a.I.Type.ToString().ToLower().StartsWith(s.ToLower())).I.Type).ToList<AbilityTypes>();
		this.ComboProgress = 1;
		this.ComboFinishAbility = Ability.Create(this.Context, comboAbility.Type, 0);
		if (this.Context is PlayerContext)
		{
			BattleModeController.Instance.UpdateCombo();
		}
	}
	public void OnAbilityUsed(AbilityStaticInfo abil)
	{
		if (this.Ship.ActiveOrb != null)
		{
			if (this.Context is PlayerContext && (PlayerContext.S.CurrentScreen == GameScreen.Battle || PlayerContext.S.CurrentScreen == GameScreen.Mining))
			{
				PlayerContext.S.LastBattleOrMiningStats.OnItemConsumed(this.Ship.ActiveOrb.TemplateID);
			}
			// Each ability use consumes one unit of the active orb. If ActiveOrb then reads null
			// for the player, the first usable non-empty orb stack becomes the chosen orb, or none
			// is chosen.
			this.Ship.ActiveOrb.Bag.Remove(1);
			if (this.Context is PlayerContext)
			{
				SocialStats.S.AchievementUse("module");
			}
			if (this.Context is PlayerContext && this.Ship.ActiveOrb == null)
			{
				ItemStack<Items.BattleOrb> itemStack = PlayerContext.S.Inventory.GetStacksOfType<Items.BattleOrb>().FirstOrDefault((ItemStack<Items.BattleOrb> a) => ItemUtility.CanUseItemStatus(a.BaseItem, FittingModeControler.FittingModes.NONE) && a.Amount != 0);
				PlayerContext.S.ChosenBattleOrbID = ((itemStack == null) ? null : new int?(itemStack.Item.TemplateID));
				BattleModeController.Instance.UpdateBattleOrb();
			}
			if (this.Context is PlayerContext)
			{
				PlayerContext.S.FixInventoryBagsAndReferences();
			}
		}
	}
	public void SpawnEnergySpheres()
	{
		int num = Mathf.RoundToInt(BattleSettings.S.EnergySpheresSpawnCount.Value);
		bool flag = BattleInstance.S.BattlingFleet.TemplateID == BattleSettings.S.FleetIDForTutorialEnergySphere;
		// The tutorial fleet gets one sphere, once, tracked by the flag on BattleInstance. Other
		// fleets get the rounded configured count, so 2.6 gives 3.
		if (flag)
		{
			if (BattleInstance.S.IsSpecialTutorialEnergySphereSpawned)
			{
				return;
			}
			BattleInstance.S.IsSpecialTutorialEnergySphereSpawned = true;
			num = 1;
		}
		for (int i = 0; i < num; i++)
		{
			GameObject gameObject = new GameObject("Energy sphere");
			// Spheres are parented to the main UI camera at unit scale.
			gameObject.transform.parent = WindowManager.MainUICamera.transform;
			gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
			BattleEnergySphere battleEnergySphere = Useful.AddShimComponent<BattleEnergySphere>(gameObject);
			battleEnergySphere.Init(this, flag);
			BattleInstance.S.EnergySpheres.Add(battleEnergySphere);
		}
	}
	public void UnregisterInteraction()
	{
		if (this.InteractionEntry != null)
		{
			InteractionManager.Unregister(gameObject);
		}
	}
	public override void OnDestroy()
	{
	}
	private bool OnClick()
	{
		// Friendly drones ignore clicks. Selection is allowed with no tutorial state, or when the
		// tutorial asks for this very ship, and only while there are no battle actions. Returning
		// true reports the click as handled.
		if (this.IsDrone && !this.IsEnemy)
		{
			return false;
		}
		if (PlayerContext.S.TutorialInterfaceState.State == TutorialInterfaceState.States.None || (PlayerContext.S.TutorialInterfaceState.State == TutorialInterfaceState.States.CanSelectBattleShip && ((TutorialInterfaceStates.CanSelectBattleShipState)PlayerContext.S.TutorialInterfaceState).Ship == this))
		{
			this.Ship.LogInfo();
			if (BattleInstance.S.Actions.Items.size == 0)
			{
				BattleInstance.S.PlayerShip.Target = this;
				return true;
			}
		}

		return false;
	}
	public override string ToString()
	{
		if (this.Context is PlayerContext)
		{
			return "[Player]";
		}
		// Other ships print as name [template id], with the fleet appended when present.
		return string.Concat(new object[] { 
			this.Ship.Name, 
			" [", 
			this.Ship.TemplateID, 
			"]", 
			(this.Fleet != null)?", Fleet: "+this.Fleet:string.Empty
		});
	}

	public enum NavigationModes
	{
		RandomCourse,
		Wingman,
		Attacker,
	}
}
