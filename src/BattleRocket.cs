/*
 * A guided rocket that flies toward the abstract TargetPosition. StartFly puts it at the Owner's
 * position, gives it a random share of SustainedSpeed and picks a scattered first maneuver course.
 * Update then turns the velocity toward that course each frame, within a limited angular
 * acceleration. Once aligned, it picks a new random course, so the flight path weaves. After
 * ControlStartTime and inside ManeuverDistance it locks onto the target and may speed up without
 * limit. LoseTarget and ReceiveDamage lead to Detonate, which spawns a drifting explosion, plays
 * the hit sound and destroys the rocket.
 */
using UnityEngine;
using Assets.Scripts.Screens.Battle.Rockets;

public abstract class BattleRocket : NavigationBase
{
	//{ Fields

	private const float coursePrecision = 0.01f;
	/// <summary>
	/// Scalar speed is left alone while it is within this much of the target speed.
	/// </summary>
	private const float speedPrecision = 0.01f;

	public ItemType Type;
	public Races? Race;

	private float speed;

	private GameObject rocketExplosionPrefab;

	public float ZUncontrolledAngleScatter;

	public float ManeuverMinChange;
	public float ZManeuverScatter;

	public float TurnRadius;

	// Battle Params		

	internal NavigationBase Owner;

	internal float AttackPowerModifier;

	internal float HitChance;
	internal float CritChance;

	internal float HP;

	internal float AutoTurretHitChance;

	internal bool AlwaysHits;

	internal bool IsIgnoringShield;

	internal RandomRange Damage;

	internal Vector3 currentSpeed;

	private Vector3 maneuverCourse;
	private float maneuverAngularAcc;

	private float startTime;

	internal abstract Vector3 TargetPosition { get; }

	internal abstract Vector3 TargetSpeed { get; }

	internal bool isDead = false;

	// Missile Params
	public float UncontrolledAngleScatter = 50;
	public float UncontrolledSpeedScatter = 0.5f;
	public float SideSpeedWithoutLauncher = 50;

	public float AngularAccelerationScatter = 0.5f;

	public float ManeuverDistance = 36;
	public float ManeuverScatter = 30;

	public float ControlStartTime = 0.2f;

	/// <summary>
	/// This is the centripetal acceleration v*v/r for a circle of TurnRadius at SustainedSpeed. For
	/// example, speed 20 and radius 40 give 10 units per second squared.
	/// </summary>
	public float MaxAngularAcceleration { get { return SustainedSpeed * SustainedSpeed / TurnRadius; } }
	/// <summary>
	/// Equal to SustainedSpeed, so from rest the rocket reaches SustainedSpeed in about one second.
	/// </summary>
	public float MaxLinearAcceleration { get { return SustainedSpeed; } }

	// время на обнаружение потери цели
	public RandomRange LostTargetTimeToDetonate = new RandomRange(0.5f, 1f);
	
	/// <summary>
	/// Cosine threshold for the boost at the end of the flight; 0.9 means within about 25.8 degrees
	/// of the target direction.
	/// </summary>
	public float AccelerationAngleCos = 0.9f;
	
	/// <summary>
	/// Both values shape the close-range turn rate in Update: Max * (1 - Amount * (d /
	/// ManeuverDistance) ^ Power).
	/// </summary>
	public float TargetingSmoothingAmount = 0.8f;
	public float TargetingSmoothingPower = 2.0f;

	public float DetonateDistance = 6.0f; // дистанция включения взрывателя ракеты
	// для кислородных ракет - 6f (FX_missile_explosivePart)
	// для осколочных ракет - 3f (FX_Missile_shardsPart)

	//} Fields

	//{ Methods

	//{ Presets

	public static void Preload()
	{
	}

	public static void Release()
	{
	}

	//} Presets

	public bool IsInGuidanceStage
	{
		get
		{
			// Counts from the startTime that StartFly records. Before this, Update never aims at
			// the target and only wanders along random maneuver courses.
			return SpaceTime.time - startTime >= ControlStartTime;
		}
	}

	#region NavigationBase implementation

	public override void Awake()
	{
		// Puts the rocket under the battle instance object when one exists.
		if (BattleInstance.S != null) {
			transform.parent = BattleInstance.S.gameObject.transform;
		}
	}

	public override void Start ()
	{	
		// Caches the hit prefab of the first effect in the preset for Type and Race. This needs a
		// matching preset, because GetShootPreset returns null when none matches.
		rocketExplosionPrefab = EffectManager.Instance.GetShootPreset(Type, Race).Effects[0].Hit;
	}

	public void StartFly()
	{
		isDead = false;
		transform.position = Owner.gameObject.transform.position;

		var dirR = TargetPosition - transform.position;
		if (dirR.x == 0 && dirR.z == 0)
		{
			dirR = new Vector3(1, 0, 0);
		}
		
		Vector3 dir = dirR.normalized;
		
		// Gives a uniform angle in plus or minus UncontrolledAngleScatter degrees around the up
		// axis. For example, a random value of 0.75 and a scatter of 50 give 25 degrees.
		float turretScatter = (UnityEngine.Random.value * 2 - 1) * UncontrolledAngleScatter;
		float zScatter = (UnityEngine.Random.value * 2 - 1) * ZUncontrolledAngleScatter;

		// The velocity keeps the unscattered direction, and its size is SustainedSpeed times a
		// factor in [1 - S, 1], so S = 0.5 gives 50 to 100 percent. Only maneuverCourse is
		// scattered, so the rocket turns away from the line of fire after launch.
		currentSpeed = dir * SustainedSpeed * (UnityEngine.Random.value * UncontrolledSpeedScatter + (1 - UncontrolledSpeedScatter));
		maneuverCourse = Quaternion.AngleAxis(turretScatter, new Vector3(0, 1, 0)) * dir;

		// A horizontal axis perpendicular to the course. Rotating about it tilts the course up or
		// down by zScatter.
		Vector3 turretAxis = new Vector3(-maneuverCourse.z, 0, maneuverCourse.x);
		maneuverCourse = Quaternion.AngleAxis(zScatter, turretAxis) * maneuverCourse;

		// Sets the turn rate for this maneuver to a fraction in [1 - A, 1] of
		// MaxAngularAcceleration.
		maneuverAngularAcc = (UnityEngine.Random.value * AngularAccelerationScatter + (1f - AngularAccelerationScatter)) * MaxAngularAcceleration;

		ShootSoundPreset preset = SoundManager.instance.GetShootPreset(Type, Race);
		if (preset != null) 
		{
			audio.clip = preset.volleySound;
			audio.volume = GameSettings.S.EffectsVolume;
			Useful.Apply3DSound (audio, preset);
			audio.Play();							
		}

		// Set last, so the guidance delay counts from the end of launch setup.
		startTime = SpaceTime.time;
	}

	public override void Update()
	{
		var srCourse = currentSpeed.normalized;

		// Once the target is lost, the rocket detonates as soon as the scheduled moment set by
		// LoseTarget passes.
		if (isLostTarget && SpaceTime.time > lostTargetDetonateMoment)
		{
			Detonate(false, Vector3.zero);
			return;
		}

		Vector3 trueCourse = Vector3.zero;
		Vector3 trueCourseDir = Vector3.zero;

		// When the target is lost, trueCourse stays zero. Every use that compares its length is
		// guarded by !isLostTarget.
		if (!isLostTarget)
		{
			trueCourse = TargetPosition - transform.position;
			trueCourseDir = trueCourse.normalized;
		}

		bool makeStraight = false;

		// Final approach: the course follows the target direction every frame, and makeStraight
		// blocks the random re-pick below and allows the speed boost.
		if (IsInGuidanceStage && !isLostTarget && trueCourse.magnitude < ManeuverDistance)
		{
			maneuverCourse = trueCourseDir;
			makeStraight = true;
		}

		//{ Rocket Movement

		Vector3 courseToTurnAround = Vector3.Cross(srCourse, maneuverCourse);
		// The sine is also near zero when the course points backward, so the Dot check below tells
		// aligned apart from opposite.
		var turnRocketError = courseToTurnAround.magnitude;

		if (turnRocketError < coursePrecision && Vector3.Dot (maneuverCourse, srCourse) > 0)
		{
			// Inside course precision and targeting forward - need choose another maneuver course
			
			if (!makeStraight)
			{
				// The yaw change lies in [ManeuverMinChange, ManeuverMinChange + ManeuverScatter]
				// degrees, with a random sign. For example, min 10 and scatter 30 give 10 to 40
				// degrees.
				var turretScatter = ManeuverMinChange + Random.value * ManeuverScatter;
				// 50% of change maneuver in that point in oposite direction
				if (Random.value < 0.5f) 
					turretScatter = -turretScatter;
				
				// Unlike the yaw, the pitch is never negative: it lies in [0, ZManeuverScatter].
				var zScatter = Random.value * ZManeuverScatter;
				
				// During guidance the new course scatters around the target direction. Before
				// guidance, or after the target is lost, it scatters around the old course, so the
				// rocket drifts freely.
				Vector3 refDir = IsInGuidanceStage && !isLostTarget ? trueCourseDir : maneuverCourse;
				Vector3 turretAxis = Vector3.Cross(refDir, new Vector3(0, 1, 0));
				// zAxis is the up direction relative to refDir, so the first rotation is a yaw.
				// The second rotation, about a new horizontal axis, is a pitch.
				Vector3 zAxis = Vector3.Cross(turretAxis, refDir);
				
				// первую дельту рассчитываем, потом этот вектор используем в расчётах для выбора z индекса		
				var zero = Quaternion.AngleAxis(turretScatter, zAxis);
				maneuverCourse = zero * (refDir);
				
				turretAxis = Vector3.Cross(maneuverCourse, new Vector3(0, 1, 0));
				maneuverCourse = Quaternion.AngleAxis(zScatter, turretAxis) * maneuverCourse;
				
				maneuverAngularAcc = (UnityEngine.Random.value * AngularAccelerationScatter + (1 - AngularAccelerationScatter)) * MaxAngularAcceleration;
			}
		}
		else
		{
			// The double cross product gives a vector perpendicular to the current heading that
			// points toward maneuverCourse. It is the direction in which velocity is pushed to
			// turn.
			Vector3 rotateAxis = Vector3.Cross(courseToTurnAround, srCourse).normalized;

			var maxAngularAcceleration = maneuverAngularAcc; // set currently maneuver angle acc

			// if target is close and we aligned to him - we use precision angle acc
			if (!isLostTarget && trueCourse.magnitude < ManeuverDistance && Vector3.Dot (trueCourse, currentSpeed) > 0)
			{
				// The turn rate grows as the rocket closes in. With Amount 0.8 and Power 2, d = D
				// gives 20 percent, d = D/2 gives 80 percent, and d near 0 gives close to the full
				// MaxAngularAcceleration.
				maxAngularAcceleration = MaxAngularAcceleration * (1.0f - TargetingSmoothingAmount * Mathf.Pow(trueCourse.magnitude / ManeuverDistance, TargetingSmoothingPower));
			}

			Vector3 deltaTurn = rotateAxis * (SpaceTime.deltaTime * maxAngularAcceleration);

			// This is the case when we can not turn rocket enoght to salvo
			if (Vector3.Dot(maneuverCourse, srCourse) > 0 && (turnRocketError * currentSpeed.magnitude) < deltaTurn.magnitude)
			{
				currentSpeed = maneuverCourse * currentSpeed.magnitude;
			}
			// Normal Turn
			else
			{				
				// Adding deltaTurn and then restoring the old length only rotates the velocity.
				// Speed changes happen only in the scalar section below.
				float dbgMagnFill = currentSpeed.magnitude;
				currentSpeed += deltaTurn;
				currentSpeed = currentSpeed.normalized * dbgMagnFill;
			}
		}

		//{ Scalar speed

		var targetSpeedMagnitude = SustainedSpeed;

		// Можно форсировать, если само соориентировалось на таргет - ставим очень большую скорость
		if (makeStraight && Vector3.Dot(maneuverCourse, srCourse) > AccelerationAngleCos)
		{
			// With no upper bound, the speed grows by MaxLinearAcceleration * deltaTime every
			// frame while the rocket stays aligned.
			targetSpeedMagnitude = float.MaxValue;
		}
		
		var dvMagnitude = Mathf.Abs(currentSpeed.magnitude - targetSpeedMagnitude);
		if (dvMagnitude > speedPrecision)
		{
			// Moves the speed toward the target by at most MaxLinearAcceleration * dt, and Sign
			// picks whether to slow down or speed up. For example, speed 10, target 20, limit 20
			// and dt 0.1 add 2.
			currentSpeed -= Mathf.Sign(currentSpeed.magnitude - targetSpeedMagnitude) * currentSpeed.normalized * Mathf.Min(dvMagnitude, MaxLinearAcceleration * SpaceTime.deltaTime);
		}
		//} Scalar speed

		lastStepPosition = transform.position;

		transform.position += currentSpeed * SpaceTime.deltaTime;

		// Uses srCourse, the heading from the start of the frame, so the model lags the velocity
		// by one frame. World z serves as up.
		transform.rotation = Quaternion.LookRotation(srCourse, new Vector3(0, 0, 1));

		SpeedMagnitude = currentSpeed.magnitude;
		Course = Useful.ToGamePlane(currentSpeed.normalized);

		//} Rocket Movement
	}

	/// <summary>
	/// The hit chance is baseHitChance times AutoTurretHitChance, so 0.8 and 0.5 give 40 percent. A
	/// miss gives Dodge with zero damage. A hit then rolls separately for a critical.
	/// </summary>
	public AttackResult Attack(DamageType dmgType, float damage, float baseHitChance, float critChance)
	{
		var result = new AttackResult();

		result.DamageKind = AttackResult.DamageKinds.Normal;

		// Auto turret
		if (Random.value > (baseHitChance * AutoTurretHitChance))
		{
			result.DamageKind = AttackResult.DamageKinds.Dodge;
			damage = 0f;
		}
		// Critical Damage
		else if (Random.value < critChance)
		{
			result.DamageKind = AttackResult.DamageKinds.Critical;			
			damage *= BattleSettings.S.CriticalDamageMultiplier;
		}

		result.Damage = damage;
		result.DamageType = dmgType;

		return result;
	}

	public void ReceiveDamage(float damage)
	{
		// HP never goes below zero. isLostTarget is set before Detonate, so the explosion does not
		// drift with the target.
		HP = Mathf.Max(0, HP - damage);
		if (HP == 0)
		{			
			isLostTarget = true;
			Detonate (false, Vector3.zero);
		}
	}

	protected bool isLostTarget = false;
	private float lostTargetDetonateMoment;

	public void LoseTarget()
	{
		isLostTarget = true;
		// Update detonates the rocket once SpaceTime.time passes this moment.
		lostTargetDetonateMoment = SpaceTime.time + LostTargetTimeToDetonate.Value;
	}
	
	protected Vector3? lastStepPosition;

	internal MeshRenderer visualMesh;
	
	/// <summary>
	/// Показываем анимацию взрыва снаряда? Наносим ли урон
	/// </summary>
	public virtual void Detonate(bool damageTarget, Vector3 intersRelative)
	{
		isDead = true;
		audio.Stop();

		// Only a BattleShip owner keeps an OwnedRockets list to remove the rocket from.
		if (Owner is BattleShip)
		{
			((BattleShip)Owner).OwnedRockets.Remove(this);
		}
		
		if (rocketExplosionPrefab != null)
		{
			GameObject explosionEffect = Instantiate(rocketExplosionPrefab) as GameObject;
			if (BattleInstance.S != null) {
				explosionEffect.transform.parent = BattleInstance.S.gameObject.transform;
			}			

			explosionEffect.transform.position = transform.position;

			// The explosion drifts at 80 percent of the target's velocity, or stays still if the
			// target was lost.
			var speed = isLostTarget ? Vector3.zero : TargetSpeed * 0.8f;
			
			// This local shadows the field: it is the detonation time, not the launch time.
			var startTime = SpaceTime.time;
			
			// Moves the effect by speed * deltaTime while less than 2 seconds have passed since
			// detonation, then destroys it.
			new Async().Repeat(() => new Async().Do(()=> explosionEffect.transform.position += speed * SpaceTime.deltaTime), ()=> (SpaceTime.time - startTime) < 2).Do(()=> Destroy(explosionEffect)).Run();
		}
		
		ShootSoundPreset preset2 = SoundManager.instance.GetShootPreset(Type, Race);
		if (preset2 != null)
		{
			// The hit sound is attached to the Owner, because this rocket's gameObject is
			// destroyed at the end of this method.
			Useful.AddSoundAndPlayAutoDestroy(Owner.transform, preset2.hitVolleySound, preset2);
		}

		// Trails are killed before the rocket is destroyed.
		foreach (AdvTrailRenderer atr in GetComponentsInChildren(typeof(AdvTrailRenderer)))
		{
			atr.Kill();
		}

		Destroy(gameObject);
	}

	#endregion

	//} Methods
}
