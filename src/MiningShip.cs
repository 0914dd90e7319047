/*
 * Moves the player ship during mining: it orbits the asteroid and takes its speed, acceleration
 * and roll limits from the current ship stats. Init copies the free-space course and speed so
 * motion carries over. Once Die is called, a death navigator and a timer run, and when the timer
 * ends Update plays the visual death and stops the encounter.
 */
using System.Collections.Generic;
using UnityEngine;

public class MiningShip : NavigationBase, ICameraTrackObject
{
   	private MiningAsteroid asteroid;
	
	public bool IsDead { get; private set; }

	public override NavigationBase BaseTarget { get { return asteroid; } }

	public override float LinearAcceleration { get { return SustainedSpeed; } }
	/// <summary>
	/// The angular limit is v squared over the turn radius: Speed 100 gives v = 10, and with
	/// TurnRadius 50 that gives 2.
	/// </summary>
	public override float AngularAcceleration { get { return SustainedSpeed * SustainedSpeed / PlayerContext.S.Ship.TurnRadius; } }
	public override float SustainedSpeed { get { return PlayerContext.S.Ship.Speed * 0.1f; } }
	public override float RollSpeed { get { return .5f / PlayerContext.S.Ship.RollTime; } }
	public override float RollMaxAngle { get { return PlayerContext.S.Ship.RollAngle; } }

	public Ship Ship	{ get; private set; }
	public List<ShipParameterEffect> ConsumablesEffects { get; private set; }
		
	public float CameraWeight { get; private set; }
	private const float DEATH_DELAY = 3.0f;
	private float _deathTimeout;

	private CommonContext context;
    
	/// <summary>
	/// Orbits at 60 units from the asteroid and keeps the free-space navigator's course and speed,
	/// so switching into mining causes no jump in motion.
	/// </summary>
	public void Init(CommonContext context, NavigationBase freeSpaceNav, MiningAsteroid asteroid)
	{
		this.asteroid = asteroid;
		this.context = context;
		Ship = context.Ship;

		const float DistanceToOrbit = 60f;
		const float AccDistance = 30f;
		const float OrientationDistance = 20f;
		var orbit = new Navigators.OrbitObjectNavigator(this, 0, asteroid, DistanceToOrbit, AccDistance, OrientationDistance);
		orbit.Init(false);
		Navigators.Add(orbit);
		Course = freeSpaceNav.Course;
		SpeedMagnitude = freeSpaceNav.SpeedMagnitude;
		CameraWeight = 1;
		ConsumablesEffects = new List<ShipParameterEffect>();
	}
	
	public override void Update()
	{
		if (IsDead)
		{
			_deathTimeout -= SpaceTime.deltaTime;
			if (_deathTimeout <= 0)
			{
				context.VisualShip.Die(Speed);
				MiningInstance.S.StopMining();
			}
		}

		base.Update();
	}

	/// <summary>
	/// A missing ShipParams gives a death roll speed of zero. After DEATH_DELAY seconds, Update
	/// plays the visual death and calls StopMining.
	/// </summary>
	internal void Die()
	{
		var shipParams = context.VisualShip.Model.GetComponentInChildren<ShipParams>();
		var rollSpeed = shipParams == null ? 0 : shipParams.DeathRollSpeed;
		Navigators.Add(new Navigators.DeathNavigator(this, DEATH_DELAY, rollSpeed));
		IsDead = true;
		_deathTimeout = DEATH_DELAY;
	}
}
