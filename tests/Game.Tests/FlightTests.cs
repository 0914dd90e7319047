/*
 * Builds the smallest set of live engine objects each game system needs, steps them with
 * EngineHost.RunFrames, and checks the results: steering, combat rolls, damage, buffs, area paths,
 * loot, fleets, abilities and the walkable grid. The constructor makes a disabled PlayerContext
 * and clears the pause. Dispose destroys every tracked object and empties the static instances.
 * Between them, each test builds its objects, adds navigators or behaviors, then runs frames. New,
 * Get, Set and Call reach the game's internal types and members by name. Builders such as NavShip,
 * Target and BattleReadyNpc put in only the values each system reads.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Navigators;
using UnityEngine;
using Xunit;

namespace Game.Tests.Flight
{
    /// <summary>The smallest ship the navigators can steer: NavigationBase with settable rates.</summary>
    public class TestShip : NavigationBase { }

    /// <summary>A battle AI that leaves all steering to the ship's navigators.</summary>
    public class IdleAI : ShipAI { public IdleAI(BattleShip ship) : base(ship) { } }

    /// <summary>
    /// Navigators are stepped by NavigationBase.Update in the engine's frame loop (1/30 s a frame),
    /// as every flying object of the game is.
    /// </summary>
    public class FlightTests : IDisposable
    {
        /// <summary>
        /// One engine frame in seconds. It predicts how far a course turns in a few frames, and it
        /// moves the leader and the fleet by hand at the real frame rate.
        /// </summary>
        const float Dt = 1f / 30f;
        /// <summary>
        /// New looks up types here by full name, so names such as "Navigators.StopAtPointNavigator"
        /// must include their namespace.
        /// </summary>
        static readonly Assembly GameAssembly = typeof(NavigationBase).Assembly;
        /// <summary>
        /// Every GameObject passed through Track. Dispose destroys all of them so no object
        /// outlives its test.
        /// </summary>
        readonly List<GameObject> objects = new List<GameObject>();
        /// <summary>
        /// Shims made by Still, kept apart because Dispose must detach their values before the
        /// objects are destroyed.
        /// </summary>
        readonly List<MonoBehaviorShim> bare = new List<MonoBehaviorShim>(); // values never Init-ed

        /// <summary>
        /// xUnit builds a new instance for every test, so this setup runs before each one, and
        /// Dispose runs after it.
        /// </summary>
        public FlightTests()
        {
            // This PlayerContext is the one the tests later reach as PlayerContext.S. Tracking it
            // lets Dispose destroy it.
            var pc = Track(new GameObject("context")).AddComponent<PlayerContext>();
            pc.enabled = false; // Awake made it PlayerContext.S; its loading Start must not run
            SpaceTime.isPaused = false; // a pause left by a window or a level load elsewhere would hold the ships
        }

        public void Dispose()
        {
            // The values are detached first, so that destroying the objects in the next loop
            // cannot reach them.
            foreach (var shim in bare)
                shim.ShimValue = null; // their OnDestroy would tidy up what Init sets up
            // DestroyImmediate removes the objects at once, before the next test builds its own.
            foreach (var go in objects)
                UnityEngine.Object.DestroyImmediate(go);
            // Every static instance the tests fill, directly or by building objects, is emptied so
            // the next test cannot pick up a stale one.
            typeof(PlayerContext).GetProperty("S").SetValue(null, null);
            BattleInstance.S = null;
            FreeSpaceLevel.S = null;
            typeof(BattleSettings).GetProperty("S").SetValue(null, null);
            Data.EditorParsedData.S = null;
            EffectManager.Instance = null;
            UISoundPreset.S = null;
        }

        /// <summary>
        /// Returns its argument so a call can chain straight into AddComponent.
        /// </summary>
        GameObject Track(GameObject go) { objects.Add(go); return go; }

        /// <summary>A shim value that stands still (its own Update needs the whole free-space scene).</summary>
        T Still<T>(string name, T value) where T : MonoBehaviorShimInterface
        {
            // The shim is disabled so its Update never runs, and the value stays exactly where the
            // test places it.
            var shim = Track(new GameObject(name)).AddComponent<MonoBehaviorShim>();
            shim.enabled = false;
            shim.ShimValue = value;
            bare.Add(shim);
            return value;
        }

        // ---- reflection on the game's internal members ----
        internal static object New(string type, params object[] args)
        {
            // The true argument makes a missing type throw. The binding flags allow non-public
            // constructors, and the overload is picked from the arguments' runtime types. For
            // example, (ship, 0, 1f, 2f) needs a constructor taking the ship, an int and two
            // floats.
            return Activator.CreateInstance(GameAssembly.GetType(type, true),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
        }

        /// <summary>
        /// Walks from the runtime type up through its base types. DeclaredOnly makes each level
        /// report only its own members, which is how private members of a base class are found.
        /// Fields are tried before properties, and the first match on the most derived level wins.
        /// If no level has the name, a MissingMemberException is thrown.
        /// </summary>
        static MemberInfo Member(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public |
                                         BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                var m = (MemberInfo)t.GetField(name, all) ?? t.GetProperty(name, all);
                if (m != null) return m;
            }
            throw new MissingMemberException(name);
        }

        /// <summary>
        /// The (T) cast unboxes, so T must be the member's exact value type. Get&lt;float&gt; on an
        /// int field throws InvalidCastException.
        /// </summary>
        internal static T Get<T>(object o, string name)
        {
            var m = Member(o.GetType(), name);
            return (T)(m is FieldInfo f ? f.GetValue(o) : ((PropertyInfo)m).GetValue(o));
        }

        /// <summary>
        /// The same lookup as Get. Reflection throws if the value's type cannot be assigned to the
        /// member.
        /// </summary>
        internal static void Set(object o, string name, object value)
        {
            var m = Member(o.GetType(), name);
            if (m is FieldInfo f) f.SetValue(o, value); else ((PropertyInfo)m).SetValue(o, value);
        }

        /// <summary>
        /// Unlike Member, this does not walk base types itself. A private method declared only on a
        /// base class is not found, and then Invoke is called on null.
        /// </summary>
        internal static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(o, args);
        }

        /// <summary>
        /// The game flies on the x–z plane. Pos maps world (x, z) to (x, y), so a Pos(...).y in the
        /// asserts is the world z.
        /// </summary>
        static Vector2 Pos(NavigationBase n) { return new Vector2(n.transform.position.x, n.transform.position.z); }
        static Vector2 Course(NavigationBase n) { return Get<Vector2>(n, "Course"); }
        static float Speed(NavigationBase n) { return Get<float>(n, "SpeedMagnitude"); }

        /// <summary>
        /// Course and speed are set by name through reflection. Defaults: top speed 10, speed
        /// change 5 per second, lateral acceleration 20. The roll values give the banking code
        /// numbers to work with.
        /// </summary>
        TestShip NavShip(Vector2 pos, Vector2 course, float speed, float maxSpeed = 10, float linAcc = 5, float angAcc = 20)
        {
            var ship = Useful.CreateShimGameObject<TestShip>("ship");
            Track(ship.gameObject);
            ship.transform.position = new Vector3(pos.x, 0, pos.y);
            Set(ship, "Course", course);
            Set(ship, "SpeedMagnitude", speed);
            ship.SustainedSpeed = maxSpeed;
            ship.LinearAcceleration = linAcc;
            ship.AngularAcceleration = angAcc;
            ship.RollSpeed = 1;
            ship.RollMaxAngle = 30;
            return ship;
        }

        /// <summary>
        /// Unsigned angle from 0 to π radians. Summing it counts all turning, whichever way the
        /// ship turns.
        /// </summary>
        static float Angle(Vector2 a, Vector2 b) { return Vector2.Angle(a, b) * Mathf.Deg2Rad; }

        // ---- jobs ----

        [Fact]
        public void ShipFliesToItsPointAndStopsThere()
        {
            // At rest, heading +y. The stop point (40, 30) lies 50 away and off its nose.
            var ship = NavShip(Vector2.zero, new Vector2(0, 1), 0);
            var nav = (INavigator)New("Navigators.StopAtPointNavigator", ship, 0, 1f, 2f);
            Set(nav, "StopPoint", new Vector2(40, 30));
            ship.AddNavigator(nav);

            // 900 frames is 30 s, plenty to turn, cover 50 units at top speed 10, and brake.
            EngineHost.RunFrames(900);

            // The position may be off by up to 1.5 units, but the speed must be exactly zero.
            Assert.True((Pos(ship) - new Vector2(40, 30)).magnitude < 1.5f, "ended at " + Pos(ship));
            Assert.Equal(0f, Speed(ship));
        }

        [Theory]
        [InlineData(0f)]  // TargetPoint: stops on it
        [InlineData(30f)] // ApproachPoint: stops 30 short, as after a battle
        public void PlayerNavigatorArrivesAtItsPointAndStands(float approach)
        {
            // Faces +x at rest, so a point on +y is 90° to its side.
            var ship = NavShip(Vector2.zero, new Vector2(1, 0), 0);
            var nav = new PlayerFreeSpaceNavigator(ship, 0, 10);
            var point = new Vector2(0, 90); // off its side: it has to turn first
            // A positive approach goes through ApproachPoint, and zero sets TargetPoint directly.
            if (approach > 0) nav.ApproachPoint(point, approach); else nav.TargetPoint = point;
            ship.AddNavigator(nav);

            // 20 s of flight.
            EngineHost.RunFrames(600);

            Assert.Equal(PlayerFreeSpaceNavigator.Modes.Standing, nav.Mode);
            // With approach 0 the ship must end 0 to 1.5 from the point. With approach 30 it must
            // end 29.5 to 30.5 away.
            Assert.InRange((Pos(ship) - point).magnitude, approach - 0.5f, Mathf.Max(approach, 1) + 0.5f);
            // Two more seconds let the speed settle to exactly zero.
            EngineHost.RunFrames(60);
            Assert.Equal(0f, Speed(ship));
        }

        [Fact]
        public void PausedGameFreezesShips()
        {
            // At speed 10 an unpaused ship would move about 0.33 units per frame, so any motion
            // would show.
            var ship = NavShip(Vector2.zero, new Vector2(1, 0), 10);
            ship.AddNavigator(new PlayerFreeSpaceNavigator(ship, 0, 10));
            // This is the pause flag on PlayerContext, not the SpaceTime one the constructor
            // clears.
            Set(PlayerContext.S, "isPaused", true);

            EngineHost.RunFrames(10);

            // Exact equality: not even part of a step may be taken.
            Assert.Equal(Vector2.zero, Pos(ship));
        }

        // ---- rules ----

        [Theory]
        [InlineData(10f, 20f)] // at speed v the course turns at most a/v rad per second
        [InlineData(4f, 2f)]
        public void TurnRateIsLimitedByLateralAcceleration(float speed, float angAcc)
        {
            // The top speed equals the current speed, so the speed, and with it the limit a/v,
            // stays fixed over the three frames.
            var ship = NavShip(Vector2.zero, new Vector2(1, 0), speed, maxSpeed: speed, angAcc: angAcc);
            var nav = new PlayerFreeSpaceNavigator(ship, 0, speed);
            // Nearly reversed, with a small +y part, so the turn direction is fixed and the target
            // cannot be reached in three frames.
            nav.TargetCourse = new Vector2(-1, 0.01f);
            ship.AddNavigator(nav);

            EngineHost.RunFrames(3);

            // Worked case: speed 10 with acceleration 20 turns 2 rad/s, so 3 frames give 3·2/30 =
            // 0.2 rad. Speed 4 with acceleration 2 turns 0.5 rad/s, giving 0.05 rad. Compared to 3
            // decimals.
            Assert.Equal(3 * angAcc / speed * Dt, Angle(new Vector2(1, 0), Course(ship)), 3);
        }

        [Fact]
        public void ShipAtRestTurnsInPlaceAtOnce()
        {
            // Linear acceleration 0 keeps the speed at zero, so the turn happens with no speed at
            // all.
            var ship = NavShip(Vector2.zero, new Vector2(1, 0), 0, linAcc: 0);
            var nav = new PlayerFreeSpaceNavigator(ship, 0, 10);
            nav.TargetCourse = new Vector2(0, -1);
            ship.AddNavigator(nav);

            EngineHost.RunFrames(1);

            // A full 90° in a single frame.
            Assert.Equal(0f, Angle(new Vector2(0, -1), Course(ship)), 3);
            Assert.Equal(0.5f, Get<float>(ship, "Roll")); // no bank without speed
        }

        [Fact]
        public void SpeedGrowsByLinearAccelerationUpToTheNavigatorsSpeed()
        {
            // A top speed of 100 leaves the navigator's 2 as the only cap.
            var ship = NavShip(Vector2.zero, new Vector2(1, 0), 0, maxSpeed: 100, linAcc: 3);
            var nav = new PlayerFreeSpaceNavigator(ship, 0, 2);
            // Drift mode gives no target, so only the speed changes.
            nav.SetToDrift();
            ship.AddNavigator(nav);

            EngineHost.RunFrames(15);
            Assert.Equal(1.5f, Speed(ship), 3); // 0.5 s at 3/s²
            Assert.False(nav.IsAtMaxSpeed);

            // Two more seconds. At 3/s² the speed reaches 2 after about 0.67 s in total and must
            // then hold exactly at 2.
            EngineHost.RunFrames(60);
            Assert.Equal(2f, Speed(ship));
            Assert.True(nav.IsAtMaxSpeed);
        }

        [Fact]
        public void HighestPriorityActiveNavigatorSteers()
        {
            // The three navigators have priorities 5, 7 and 9.
            var ship = NavShip(Vector2.zero, new Vector2(1, 0), 10);
            var low = new PlayerFreeSpaceNavigator(ship, 5, 10);
            low.TargetCourse = new Vector2(1, 0);
            var high = new PlayerFreeSpaceNavigator(ship, 7, 10);
            high.TargetCourse = new Vector2(0, 1);
            // The highest priority, but inactive, so its -y course must be ignored.
            var off = new PlayerFreeSpaceNavigator(ship, 9, 10) { IsActive = false };
            off.TargetCourse = new Vector2(0, -1);
            ship.AddNavigator(low);
            ship.AddNavigator(high);
            ship.AddNavigator(off);

            // 4 s. At speed 10 with acceleration 20 the ship turns 2 rad/s, so the 90° turn to +y
            // takes under a second.
            EngineHost.RunFrames(120);

            Assert.Equal(0f, Angle(new Vector2(0, 1), Course(ship)), 3);
        }

        // ---- mining: the ship orbits the asteroid (MiningShip, OrbitObjectNavigator) ----

        MiningShip MiningShipNear(MiningAsteroid asteroid, Vector2 pos, Vector2 course)
        {
            new BattleSettings(); // reduceSpeed 0: the orbit is flown at full speed
            var pc = PlayerContext.S;
            // The ship's Speed is ten times its free-space speed, so 200 flies at 20.
            pc.Ship = new global::Ship(pc) { Speed = 200 }; // free-space speed 20
            Set(pc.Ship, "TurnRadius", 20f);
            Set(pc.Ship, "RollTime", 1f);
            Set(pc.Ship, "RollAngle", 30f);
            // The free-space ship already starts at the orbit speed of 20.
            var freeSpace = NavShip(pos, course, 20);
            // Disabled so its own Update does not also step the object. Init hands it to the
            // MiningShip instead.
            freeSpace.enabled = false;
            var ship = freeSpace.gameObject.AddShimComponent<MiningShip>();
            ship.Init(pc, freeSpace, asteroid);
            return ship;
        }

        [Fact]
        public void MiningShipClosesInAndOrbitsTheAsteroid()
        {
            // The asteroid stays at the origin, so a ship's distance from the asteroid is just the
            // length of Pos.
            var asteroid = Useful.CreateShimGameObject<MiningAsteroid>("asteroid");
            Track(asteroid.gameObject);
            var ship = MiningShipNear(asteroid, new Vector2(300, 0), new Vector2(1, 0));

            // 30 s to close the 300 units and settle into the orbit, before anything is measured.
            EngineHost.RunFrames(900);
            float min = float.MaxValue, max = 0, turned = 0;
            var lastCourse = Course(ship);
            // Over the next 10 s, records the nearest and farthest distance and the total turning.
            for (int i = 0; i < 300; i++)
            {
                EngineHost.RunFrames(1);
                float d = Pos(ship).magnitude;
                min = Mathf.Min(min, d);
                max = Mathf.Max(max, d);
                turned += Angle(lastCourse, Course(ship));
                lastCourse = Course(ship);
            }

            Assert.True(min > 30 && max < 90, "distance " + min + ".." + max); // 60 ± 30
            // On a circle of radius 60 at speed 20 the course turns 20/60 rad/s, about 3.3 rad in
            // 10 s. More than 2.5 shows it keeps circling.
            Assert.True(turned > 2.5f, "circles: turned " + turned);
            Assert.Equal(20f, Speed(ship), 2);
        }

        [Fact]
        public void DeadMiningShipDriftsOnItsCourseAndRolls()
        {
            var asteroid = Useful.CreateShimGameObject<MiningAsteroid>("asteroid");
            Track(asteroid.gameObject);
            var ship = MiningShipNear(asteroid, new Vector2(300, 0), new Vector2(0, 1));
            // Death looks up the visual ship's model for its ShipParams. The visual ship is
            // disabled so it stays put.
            var visual = Track(new GameObject("visual")).AddComponent<VisualShip>();
            visual.enabled = false;
            visual.Model = Track(new GameObject("model"));
            visual.Model.AddComponent<ShipParams>().DeathRollSpeed = 90;
            PlayerContext.S.VisualShip = visual;

            // Die is reached by name, through Call.
            Call(ship, "Die");
            EngineHost.RunFrames(60); // 2 s, within its 3 s death delay

            Assert.True(ship.IsDead);
            Assert.Equal(new Vector2(0, 1), Course(ship)); // no longer steered to the asteroid
            Assert.Equal(20f, Speed(ship));
            // Two seconds at 20 along +y from y = 0 gives 40.
            Assert.Equal(40f, Pos(ship).y, 1);
            // A DeathRollSpeed of 90 over the 2 s gives 180° between the rotation with roll and
            // without it.
            Assert.Equal(180f, Quaternion.Angle(Get<Quaternion>(ship, "RotationWithoutRoll"), ship.transform.rotation), 0);
        }

        // ---- battle: Ship.Attack rolls a hit, Ship.Damage takes it ----

        global::Ship Target(float agility = 0, float shieldPower = -1, float absorbGun = 0)
        {
            // Each target gets a fresh BattleSettings and a disabled BattleInstance, which Attack
            // reads.
            new BattleSettings();
            BattleInstance.S = Track(new GameObject("battle")).AddComponent<BattleInstance>();
            BattleInstance.S.enabled = false;
            var ship = global::Ship.CreateWithoutContext();
            ship.Agility = agility;
            // A negative shieldPower, the default, means no shield item at all.
            if (shieldPower >= 0)
            {
                Set(ship.ItemsInSlots, "shield", new Items.Shield()); // defends against all
                ship.IsShieldEnabled = true;
                ship.ShieldPower = shieldPower;
                ship.ShieldGunAbsorbChance = absorbGun;
            }
            return ship;
        }

        [Theory]
        [InlineData(DamageType.Gun, 1f, 0f, 0f, -1f, 0f, AttackResult.DamageKinds.Normal, 100f)]
        [InlineData(DamageType.Gun, 1f, 1f, 0f, -1f, 0f, AttackResult.DamageKinds.Critical, 200f)] // crits double
        [InlineData(DamageType.Gun, 0f, 1f, 0f, -1f, 0f, AttackResult.DamageKinds.Dodge, 0f)]
        [InlineData(DamageType.Gun, 1f, 0f, 1000f, -1f, 0f, AttackResult.DamageKinds.Dodge, 0f)] // 1000 agility: 100 % evasion
        [InlineData(DamageType.Gun, 1f, 0f, 0f, 30f, 0f, AttackResult.DamageKinds.Normal, 70f)] // shield takes 30 %
        [InlineData(DamageType.Rocket, 1f, 1f, 0f, 30f, 0f, AttackResult.DamageKinds.Critical, 140f)]
        [InlineData(DamageType.Gun, 1f, 0f, 0f, 150f, 0f, AttackResult.DamageKinds.Normal, 0f)] // never below zero
        [InlineData(DamageType.Dot, 1f, 0f, 0f, 30f, 0f, AttackResult.DamageKinds.Normal, 100f)] // dots pass shields
        [InlineData(DamageType.Gun, 1f, 1f, 0f, 0f, 1f, AttackResult.DamageKinds.ShieldAbsorb, 0f)]
        [InlineData(DamageType.Rocket, 1f, 0f, 0f, 0f, 1f, AttackResult.DamageKinds.Normal, 100f)] // gun absorb only
        public void AttackDealsTheDamageTheRulesGive(DamageType type, float hit, float crit, float agility,
            float shieldPower, float absorbGun, AttackResult.DamageKinds kind, float damage)
        {
            // Hit and crit are chances from 0 to 1 on a base damage of 100. Traced rows: a crit
            // gives 200; a 30 shield gives 70; a Rocket crit through a 30 shield gives 200·0.7 =
            // 140; a 150 shield bottoms out at 0; gun absorb 1 turns even a sure crit into
            // ShieldAbsorb, while rockets pass.
            var result = Target(agility, shieldPower, absorbGun).Attack(type, hit, crit, 100);

            Assert.Equal(kind, result.DamageKind);
            Assert.Equal(damage, result.Damage, 3);
            Assert.Equal(type, result.DamageType);
        }

        [Fact]
        public void SpecialAttacksSkipTheirRolls()
        {
            // The shield of 50 halves every attack that does not bypass it.
            var ship = Target(shieldPower: 50);
            ship.MaxHP = ship.HP = 80;

            // With cannotMiss, a hit chance of 0 still lands. bypassesShield then gives the full
            // 100.
            Assert.Equal(100f, ship.Attack(DamageType.Gun, 0, 0, 100, cannotMiss: true, bypassesShield: true).Damage);
            // Sure to hit, but the 50 shield halves it to 50.
            Assert.Equal(50f, ship.Attack(DamageType.Gun, 0, 0, 100, cannotMiss: true).Damage);
            // 0.25 of the 80 HP left gives 20. The kind is Critical even though the crit chance is
            // 0.
            var share = ship.Attack(DamageType.Gun, 1, 0, 100, percentFromCurrentHP: 0.25f);
            Assert.Equal(AttackResult.DamageKinds.Critical, share.DamageKind);
            Assert.Equal(20f, share.Damage); // a quarter of the HP left, shield or not
            // A sure crit with critDamageModifier 2 gives 100·2 = 200.
            Assert.Equal(200f, ship.Attack(DamageType.Gun, 1, 1, 100, bypassesShield: true, critDamageModifier: 2).Damage);

            // Once the battle is finalizing, even a sure hit comes back as a zero-damage Dodge.
            BattleInstance.S.isBattleFinalizing = true;
            var late = ship.Attack(DamageType.Gun, 1, 1, 100, cannotMiss: true);
            Assert.Equal(AttackResult.DamageKinds.Dodge, late.DamageKind);
            Assert.Equal(0f, late.Damage);
        }

        [Fact]
        public void DamageTakesHitPointsButNeverMoreThanAreLeft()
        {
            var ship = Target();
            // Damage reaches the ship's context, its BattleShip and that ship's Ship, so the whole
            // chain is built, each object disabled.
            var npc = Track(new GameObject("npc")).AddComponent<NPCContext>();
            npc.enabled = false;
            npc.BattleShip = Track(new GameObject("bs")).AddShimComponent<BattleShip>();
            Set(npc.BattleShip, "Ship", ship); // for its log line
            ship.Context = npc;
            ship.MaxHP = ship.HP = 100;

            var hit = new AttackResult { Damage = 30 };
            // 100 − 30 leaves 70.
            ship.Damage(hit, null);
            Assert.Equal(70f, ship.HP);

            var overkill = new AttackResult { Damage = 500 };
            // 500 meets only 70 HP, so the result's Damage is cut down to 70.
            ship.Damage(overkill, null);
            Assert.Equal(70f, overkill.Damage); // the log and stats count only the HP it took
            // Checked with a tolerance rather than against exact zero.
            Assert.True(ship.HP < 0.001f);
        }

        // ---- free space: a wingman makes attack runs on the player (FreeSpaceWingman, AttackNavigator) ----

        [Fact]
        public void WingmanMakesAttackRunsOnThePlayerUntilCalledOff()
        {
            FreeSpaceLevel.S = (FreeSpaceLevel)System.Runtime.CompilerServices.RuntimeHelpers
                .GetUninitializedObject(typeof(FreeSpaceLevel)); // only has to exist
            // A still player shim at the origin, so distance to the player is the length of Pos.
            var player = PlayerContext.S.FreeSpacePlayer = Still("player", new FreeSpacePlayer());

            var npc = Track(new GameObject("npc")).AddComponent<NPCContext>();
            npc.enabled = false;
            npc.Ship = new global::Ship(npc) { Speed = 200 }; // attacks at 20
            npc.VisualShip = Track(new GameObject("visual")).AddComponent<VisualShip>();
            npc.VisualShip.enabled = false;
            Set(npc.VisualShip, "isVisible", true);
            var wingman = Track(new GameObject("wingman")).AddShimComponent<FreeSpaceWingman>();
            Set(wingman, "Context", npc);
            // Starts 100 from the player, with speed and turn values close to the navigator's
            // attack speed of 20.
            wingman.transform.position = new Vector3(100, 0, 0);
            wingman.SustainedSpeed = 20;
            wingman.LinearAcceleration = 20;
            wingman.AngularAcceleration = 40;

            wingman.AttackPlayerInFreeSpace();
            // A run counts when the distance first drops under 30. It is counted again only after
            // the wingman has pulled beyond 40, so wobbling around 30 cannot count twice.
            int runs = 0;
            bool closing = true;
            for (int i = 0; i < 900; i++)
            {
                EngineHost.RunFrames(1);
                float d = Pos(wingman).magnitude;
                if (closing && d < 30) { closing = false; runs++; }
                if (!closing && d > 40) closing = true; // pulled out far enough to turn back
            }
            // At least three runs in 30 s.
            Assert.True(runs >= 3, "attack runs: " + runs);
            Assert.Equal(20f, Speed(wingman), 3);

            // Once called off, no navigator remains, so ten frames must leave the position exactly
            // the same.
            wingman.StopAttackingPlayerInFreeSpace();
            var at = Pos(wingman);
            EngineHost.RunFrames(10);
            Assert.Equal(at, Pos(wingman)); // no navigator left to fly it
        }

        // ---- galaxy: the jump distance between areas is the shortest path over the area links ----

        [Fact]
        public void AreaDistanceIsTheShortestPathOverTheLinks()
        {
            // Only the fields set below are needed, so the data object is made without running its
            // constructor.
            var data = (Data.EditorParsedData)System.Runtime.CompilerServices.RuntimeHelpers
                .GetUninitializedObject(typeof(Data.EditorParsedData));
            Data.EditorParsedData.S = data;
            Set(data, "Areas", Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<int, AreaStaticInfo>>(
                "{'1':{id:1,title:'A'},'2':{id:2,title:'B'},'3':{id:3,title:'C'},'4':{id:4,title:'D'},'5':{id:5,title:'E'}}"));
            // A-C direct costs 5, A-B-C costs 3; D hangs off C; E is linked to nothing.
            Set(data, "AreaLinks", Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<int, AreaLinkInfo>>(
                "{'1':{id:1,fromArea:1,toArea:2,jump:1},'2':{id:2,fromArea:3,toArea:2,jump:2}," +
                "'3':{id:3,fromArea:1,toArea:3,jump:5},'4':{id:4,fromArea:4,toArea:3,jump:1}}"));
            // Builds the link graph from the Areas and AreaLinks just set. It must run before any
            // DistanceTo.
            AreaStaticInfo.InitGraph();
            var areas = data.Areas;

            // From A to D: A–B 1, B–C 2, C–D 1 gives 4, cheaper than the direct A–C 5 plus C–D 1,
            // which gives 6.
            Assert.Equal(4f, areas[1].DistanceTo(areas[4]));
            var route = new List<string>();
            // Follows the back-pointers left by the last search, from D to the start. The tags are
            // the area titles.
            for (IGraphNode n = areas[4]; n != null; n = n.PathSearchPreviousNode) route.Add(n.PathSearchTag);
            Assert.Equal(new[] { "D", "C", "B", "A" }, route);
            Assert.Equal(4f, areas[4].DistanceTo(areas[1])); // links work both ways
            // E has no links, so it is unreachable and the distance is float.MaxValue.
            Assert.Equal(float.MaxValue, areas[1].DistanceTo(areas[5]));
        }

        // ---- buffs: BuffsManager applies them, ticks them on the side's phases, and drops them ----

        NPCContext BattleReadyNpc()
        {
            // Buffs change ship stats, so the NPC gets a full ship with 100 base and current HP, a
            // BattleShip wired by name, and empty effect lists.
            new BattleSettings();
            BattleInstance.S = Track(new GameObject("battle")).AddComponent<BattleInstance>();
            BattleInstance.S.enabled = false;
            var npc = Track(new GameObject("npc")).AddComponent<NPCContext>();
            npc.enabled = false;
            npc.Ship = new global::Ship(npc);
            Set(npc.Ship, "BaseHP", 100f);
            npc.Ship.MaxHP = npc.Ship.HP = 100;
            npc.VisualShip = Track(new GameObject("visual")).AddComponent<VisualShip>();
            npc.VisualShip.enabled = false;
            var bs = Track(new GameObject("bs")).AddShimComponent<BattleShip>();
            Set(bs, "Context", npc);
            Set(bs, "Ship", npc.Ship);
            bs.AbilityUsingEffects = new List<Effect>();
            bs.OrbEffects = new List<ShipParameterEffect>();
            bs.BossAIEffects = new List<ShipParameterEffect>();
            bs.PermanentBattleEffects = new List<ShipParameterEffect>();
            npc.BattleShip = bs;
            // The BuffsManager is made last, once npc.BattleShip is in place.
            bs.Buffs = new BuffsManager(npc);
            return npc;
        }

        static Buff MakeBuff(CommonContext target, int id, string type, int steps, float agility)
        {
            // group sets the buff's kind, numSteps its length in turns, and Manoeuver the amount
            // the asserts see added to Ship.Agility.
            var info = Newtonsoft.Json.JsonConvert.DeserializeObject<BuffStaticInfo>(
                "{id:" + id + ",title:'b" + id + "',impact:'Buff',group:'" + type + "',stats:{numSteps:" + steps + ",Manoeuver:" + agility + "}}");
            return Buff.Parse(target, null, null, info);
        }

        static void Phase(BattleInstance.Phase phase)
        {
            // Writes the phase, then reads the PhaseChanged delegate and calls it, so its
            // subscribers see the change just as in a battle.
            Set(BattleInstance.S, "currentPhase", phase);
            Get<Action>(BattleInstance.S, "PhaseChanged")();
        }

        [Fact]
        public void BuffRaisesItsStatForItsTurnsThenWearsOff()
        {
            var npc = BattleReadyNpc();
            var buffs = npc.BattleShip.Buffs;

            // Two turns and +50 agility, which apply at once.
            buffs.ApplyBuff(MakeBuff(npc, 1, "BaffFirepower", 2, 50));
            Assert.Equal(50f, npc.Ship.Agility);

            // Enemy is the NPC's own side, so this ticks the buff from 2 turns to 1.
            Phase(BattleInstance.Phase.Enemy);
            Phase(BattleInstance.Phase.Player); // not its side's phase: no tick
            Assert.Equal(1, buffs.Buffs[0].TurnsLeft);
            Assert.Equal(50f, npc.Ship.Agility);

            // A second Enemy phase uses the last turn. The buff is removed and agility falls back
            // to 0.
            Phase(BattleInstance.Phase.Enemy);
            Assert.Equal(0, buffs.Buffs.size);
            Assert.Equal(0f, npc.Ship.Agility);
        }

        [Fact]
        public void LongerBuffReplacesItsTwinAndAShipHoldsFourAtMost()
        {
            var npc = BattleReadyNpc();
            var buffs = npc.BattleShip.Buffs;
            npc.VisualShip.gameObject.AddComponent<FireDotEffect>().enabled = false; // already burning: no new visuals

            // Fire with id 1, lasting 3 turns, adds +10.
            buffs.ApplyBuff(MakeBuff(npc, 1, "Fire", 3, 10));
            buffs.ApplyBuff(MakeBuff(npc, 1, "Fire", 2, 20)); // shorter: dropped
            Assert.Equal(10f, npc.Ship.Agility);
            buffs.ApplyBuff(MakeBuff(npc, 1, "Fire", 5, 30)); // longer: replaces
            Assert.Equal(30f, npc.Ship.Agility);
            Assert.Equal(5, buffs.Buffs[0].TurnsLeft);

            // Buffs with ids 2 and 3 share the BaffAbility kind, so the second replaces the first.
            buffs.ApplyBuff(MakeBuff(npc, 2, "BaffAbility", 3, 1));
            buffs.ApplyBuff(MakeBuff(npc, 3, "BaffAbility", 4, 2)); // another of the kind: replaces
            buffs.ApplyBuff(MakeBuff(npc, 4, "Fire", 3, 100));
            buffs.ApplyBuff(MakeBuff(npc, 5, "Fire", 3, 1000));
            Assert.Equal(4, buffs.Buffs.size);
            buffs.ApplyBuff(MakeBuff(npc, 6, "Fire", 3, 10000)); // a fifth: rejected
            Assert.Equal(4, buffs.Buffs.size);
            // The four kept: Fire id 1 at 30, BaffAbility id 3 at 2, and the Fire buffs at 100 and
            // 1000. 30 + 2 + 100 + 1000 = 1132. The rejected fifth adds nothing.
            Assert.Equal(1132f, npc.Ship.Agility);
        }

        // ---- battle loot: thrown out, it slows to a stop; caught, it is pulled to the player ----

        [Fact]
        public void LootDriftsToAStopThenIsPulledStraightToThePlayer()
        {
            // The player stands still at the origin, and the loot starts on the x axis at 100.
            var player = PlayerContext.S.FreeSpacePlayer = Still("player", new FreeSpacePlayer());
            var camera = Track(new GameObject("camera")).AddComponent<Camera>(); // the pull beam faces it
            camera.gameObject.tag = "MainCamera";
            PlayerContext.S.VisualShip = Track(new GameObject("visual")).AddComponent<VisualShip>();
            PlayerContext.S.VisualShip.enabled = false;
            var effects = Track(new GameObject("effects")).AddComponent<EffectManager>();
            effects.enabled = false;
            effects.prefabPullingEffect = Track(new GameObject("beam"));
            effects.prefabPullingEffect.AddComponent<MeshRenderer>();
            Track(new GameObject("sounds")).AddComponent<UISoundPreset>().enabled = false; // no clips: silent

            // What FreeSpaceBattleLoot.Init sets up, short of its model, frame and tap area.
            var loot = Track(new GameObject("loot")).AddShimComponent<FreeSpaceBattleLoot>();
            loot.transform.position = new Vector3(100, 0, 0);
            Set(loot, "Course", new Vector2(1, 0));
            // RandomRange(30, 30) fixes the launch speed at 30. The last argument, 50, is the
            // slowdown used in the stopping-distance check below.
            loot.AddNavigator((INavigator)New("Navigators.BattleLootNavigator", loot, new RandomRange(30, 30), 45f, Vector3.up, 50f));
            loot.AddNavigator((INavigator)New("Navigators.CatchedNavigator", loot, player, 45f, Vector3.up));
            Set(loot, "autoDestroyOperation", new Async());

            // 1.5 s. Braking from 30 at 50/s² takes 0.6 s, so the loot has long stopped.
            EngineHost.RunFrames(45);
            Assert.Equal(0f, Speed(loot));
            // In continuous time it would go 30²/(2·50) = 9 units further. Stepping frame by frame
            // lands it between 8 and 9, so x is between 108 and 109.
            Assert.InRange(Pos(loot).x, 108f, 109f); // 30²/(2·50) further on, in frame steps

            // Sets WasCatched. From here the loot must head for the player.
            loot.StartPulling();
            Assert.True(loot.WasCatched);
            float last = Pos(loot).magnitude;
            int frames = 0;
            // Stops once within 20 of the player, or after 60 frames.
            while (last > 20 && frames++ < 60)
            {
                EngineHost.RunFrames(1);
                float d = Pos(loot).magnitude;
                // Every frame must bring the loot closer and keep it on the x axis, straight at
                // the player.
                Assert.True(d < last && Mathf.Abs(Pos(loot).y) < 1e-3f, "off the line at " + Pos(loot));
                last = d;
            }
            Assert.True(frames < 40, "still " + last + " away after " + frames + " frames"); // ~200/s² pull
        }

        // ---- fleets: a wingman keeps its slot; a patrolling fleet roams its area for a while ----

        NewFreeSpaceFleet Fleet(Vector2 pos, Vector2 course, float speed)
        {
            var fleet = Still("fleet", new NewFreeSpaceFleet()); // the test moves it
            fleet.transform.position = new Vector3(pos.x, 0, pos.y);
            Set(fleet, "Course", course);
            Set(fleet, "SpeedMagnitude", speed);
            fleet.SustainedSpeed = speed;
            // Speed changes are quick here, while turns are slow at 4.
            fleet.LinearAcceleration = 80;
            fleet.AngularAcceleration = 4;
            return fleet;
        }

        [Fact]
        public void WingmanFormsUpInItsSlotBesideTheLeader()
        {
            FreeSpaceLevel.S = (FreeSpaceLevel)System.Runtime.CompilerServices.RuntimeHelpers
                .GetUninitializedObject(typeof(FreeSpaceLevel));
            var leader = Fleet(Vector2.zero, new Vector2(0, 1), 20);
            var npc = Track(new GameObject("npc")).AddComponent<NPCContext>();
            npc.enabled = false;
            npc.Ship = new global::Ship(npc);
            Set(npc.Ship, "TurnRadius", 100f);
            Set(npc.Ship, "RollTime", 1f);
            npc.VisualShip = Track(new GameObject("visual")).AddComponent<VisualShip>();
            npc.VisualShip.enabled = false;
            Set(npc.VisualShip, "isVisible", true);
            var wingman = Track(new GameObject("wingman")).AddShimComponent<FreeSpaceWingman>();

            // Init puts the wingman into slot 0 at once.
            wingman.Init(leader, npc.Ship, 0); // first slot: 20 aside, 10 behind
            var offset = Pos(wingman) - Pos(leader);
            // The leader heads +y, so the dot product is the distance along its course. −10 means
            // 10 behind.
            Assert.Equal(-10f, Vector2.Dot(offset, Course(leader)), 3);
            // Twenty to either side.
            Assert.Equal(20f, Mathf.Abs(offset.x), 3);

            wingman.transform.position = new Vector3(-150, 0, -120); // straggled far behind
            for (int i = 0; i < 1800; i++)
            {
                // The leader's shim is disabled, so the test moves it 20 per second along +z
                // itself. 1800 frames is 60 s of catching up.
                leader.transform.position += new Vector3(0, 0, 20 * Dt);
                EngineHost.RunFrames(1);
            }

            offset = Pos(wingman) - Pos(leader);
            // Within 12 of the slot on whichever side it took, 20 aside and 10 behind.
            Assert.True((offset - new Vector2(offset.x > 0 ? 20 : -20, -10)).magnitude < 12, "offset " + offset);
            Assert.Equal(0f, Angle(Course(leader), Course(wingman)), 1);
            // Matches the leader's speed of 20, rounded to a whole number.
            Assert.Equal(20f, Speed(wingman), 0);
        }

        [Fact]
        public void PatrolRoamsInsideTheAreaUntilItsTimeIsUp()
        {
            var level = (FreeSpaceLevel)System.Runtime.CompilerServices.RuntimeHelpers
                .GetUninitializedObject(typeof(FreeSpaceLevel));
            // The area is a 300 × 300 square centered on the origin.
            Set(level, "borderline", new Rect(-150, -150, 300, 300));
            FreeSpaceLevel.S = level;
            // A fixed seed makes the roaming points the same on every run.
            UnityEngine.Random.seed = 7;
            var fleet = Fleet(Vector2.zero, new Vector2(1, 0), 20);
            fleet.AngularAcceleration = 40; // turns within 10
            var behavior = new FleetBehaviors.MoveInAreaBehaviorStaticInfo(20, 100, 200).CreateBehavior();
            behavior.Fleet = fleet;
            behavior.LoadStaticInfo(new FleetBehaviors.MoveInAreaBehaviorStaticInfo(20, 100, 200));

            // Start adds exactly one navigator to the fleet.
            behavior.Start();
            var navigators = Get<List<INavigator>>(fleet, "Navigators");
            Assert.Single(navigators);
            float travelled = 0;
            var turns = 0;
            var lastCourse = Course(fleet);
            for (int i = 0; i < 600 && !behavior.ShouldEnd; i++)
            {
                EngineHost.RunFrames(1);
                var before = Pos(fleet);
                // The fleet shim is disabled, so its navigator is stepped here, then the behavior
                // updates.
                navigators[0].Move(Dt); // as NavigationBase.Update would
                behavior.Update();
                travelled += (Pos(fleet) - before).magnitude;
                if (Angle(lastCourse, Course(fleet)) > 1e-4f) turns++;
                lastCourse = Course(fleet);
                // The fleet may overshoot the border by up to 20 while turning, but no further.
                Assert.True(new Rect(-170, -170, 340, 340).Contains(Pos(fleet)), "left the area at " + Pos(fleet));
            }

            Assert.True(behavior.ShouldEnd);
            // 20 s at 20 is 400. The range allows for the last frame and for speed lost on turns.
            Assert.InRange(travelled, 390f, 401f); // 20 s at 20
            Assert.True(turns > 30, "it never headed for a new point");
            // End must take away the navigator that Start added.
            behavior.End();
            Assert.Empty(navigators);
        }

        // ---- abilities: whether the player may use one now ----

        [Theory]
        [InlineData(BattleInstance.Phase.Player, false, 10f, true, true, CanUseStatus.SType.CanUse)]
        [InlineData(BattleInstance.Phase.Enemy, false, 10f, true, true, CanUseStatus.SType.WrongPhase)]
        [InlineData(BattleInstance.Phase.Player, true, 10f, true, true, CanUseStatus.SType.WrongPhase)] // already moved
        [InlineData(BattleInstance.Phase.Player, false, 4f, true, true, CanUseStatus.SType.NotEnoughEnergy)]
        [InlineData(BattleInstance.Phase.Player, false, 10f, false, true, CanUseStatus.SType.NoTarget)]
        [InlineData(BattleInstance.Phase.Player, false, 10f, true, false, CanUseStatus.SType.NoTarget)] // a friend
        public void PlayerCanUseAnAbilityOnlyOnItsTurnWithEnergyAndAFoe(BattleInstance.Phase phase, bool moved,
            float energy, bool hasTarget, bool targetIsEnemy, CanUseStatus.SType expected)
        {
            // The phase is written directly, with no event. CanUse only reads it.
            new BattleSettings();
            BattleInstance.S = Track(new GameObject("battle")).AddComponent<BattleInstance>();
            BattleInstance.S.enabled = false;
            Set(BattleInstance.S, "currentPhase", phase);
            var data = (Data.EditorParsedData)System.Runtime.CompilerServices.RuntimeHelpers
                .GetUninitializedObject(typeof(Data.EditorParsedData));
            Data.EditorParsedData.S = data;
            // Ability 7 needs 5 energy, so the row with 4 energy fails on energy alone.
            Set(data, "Abilities", Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<int, AbilityStaticInfo>>(
                "{'7':{id:7,code:'FirePulse',grade:0,needEnergy:5,stats:{AbilityPower:120}}}"));
            var pc = PlayerContext.S;
            pc.CurrentScreen = GameScreen.Battle;
            pc.BattleShip = Track(new GameObject("me")).AddShimComponent<BattleShip>();
            // Having already moved this phase blocks use, just as the wrong phase does.
            pc.BattleShip.MadePhaseMove = moved;
            pc.Energy = energy;
            if (hasTarget)
            {
                var foe = Track(new GameObject("foe")).AddShimComponent<BattleShip>();
                foe.IsEnemy = targetIsEnemy;
                // A target that is not an enemy counts the same as no target at all.
                Set(pc.BattleShip, "target", foe);
            }

            // Every row changes a single input, so each status names the one check that failed.
            Assert.Equal(expected, Ability.Create(pc, 7).CanUse().Type);
        }

        // ---- level grid: a walkable area saved by the editor loads back cell for cell ----

        [Fact]
        public void AreaPathingSavesAndLoadsItsPassableCells()
        {
            // A 4 × 3 grid named "field", with no passable cells yet.
            var area = new FreeSpaceAreaPathing("field", 4, 3);
            // The chained assignment sets (0,0), (3,2) and (1,2).
            area[0, 0] = area[3, 2] = area[1, 2] = true;
            area[1, 2] = true; // no change: not counted twice
            // Clearing (0,0) leaves (3,2) and (1,2), so the count is 2.
            area[0, 0] = false;
            Assert.Equal(2, area.PassableCount);

            var stream = new System.IO.MemoryStream();
            area.Save(new System.IO.BinaryWriter(stream));
            stream.Position = 0;
            var reader = new System.IO.BinaryReader(stream);
            // Load starts after the tag, so the tag is read off first.
            Assert.Equal(0, reader.ReadInt32()); // record tag: walkable area
            // Built with the same 4 × 3 size as the saved grid.
            var loaded = new FreeSpaceAreaPathing(4, 3);
            loaded.Load(reader);
            // Fills PassablePoints from the loaded cells. The asserts show them in order (1,2),
            // then (3,2).
            loaded.CalculatePoints();

            Assert.Equal("field", loaded.Name);
            Assert.Equal(2, loaded.PassableCount);
            Assert.Equal(new[] { "1,2", "3,2" }, loaded.PassablePoints.ConvertAll(c => c.X + "," + c.Y));
            // Clear unsets every cell.
            loaded.Clear();
            Assert.Equal(0, loaded.PassableCount);
        }

        // ---- battle: an attacker makes runs at its target's distances, and roams once it is dead ----

        [Fact]
        public void BattleAttackerRunsAtItsTargetAndRoamsWhenItDies()
        {
            // A fixed seed makes the attack runs repeatable.
            UnityEngine.Random.seed = 3;
            new BattleSettings();
            BattleInstance.S = Track(new GameObject("battle")).AddComponent<BattleInstance>();
            BattleInstance.S.enabled = false;
            BattleInstance.S.BattleArea = new Rect(-500, -500, 1000, 1000);
            var npc = Track(new GameObject("npc")).AddComponent<NPCContext>();
            npc.enabled = false;
            npc.Ship = new global::Ship(npc) { Speed = 200 }; // 20 in battle
            Set(npc.Ship, "TurnRadius", 10f);
            Set(npc.Ship, "RollTime", 1f);
            // The target stays disabled at the origin. Its run distance of 30 and chase distance
            // of 60 shape the attacker's passes.
            var target = Track(new GameObject("target")).AddShimComponent<BattleShip>();
            target.enabled = false; // holds still at the origin
            Set(target, "AttackerRunDist", 30f);
            Set(target, "AttackerChaseDist", 60f);
            // The attacker starts 200 out, heading +y. IdleAI leaves all steering to the
            // navigators.
            var ship = Track(new GameObject("attacker")).AddShimComponent<BattleShip>();
            Set(ship, "Context", npc);
            Set(ship, "Ship", npc.Ship);
            Set(ship, "AI", new IdleAI(ship));
            ship.transform.position = new Vector3(200, 0, 0);
            Set(ship, "Course", new Vector2(0, 1));
            Set(ship, "target", target);

            ship.NavigationMode = BattleShip.NavigationModes.Attacker;
            int runs = 0;
            bool closing = true;
            float farthest = 0;
            // Counts a run each time the attacker comes within 30. The count is armed again past
            // 60. The farthest distance is tracked while it pulls out.
            for (int i = 0; i < 900; i++)
            {
                EngineHost.RunFrames(1);
                float d = Pos(ship).magnitude;
                if (closing && d < 30) { closing = false; runs++; }
                if (!closing) farthest = Mathf.Max(farthest, d);
                if (!closing && d > 60) closing = true;
            }
            Assert.True(runs >= 3, "runs: " + runs);
            Assert.InRange(farthest, 60f, 100f); // turns back soon after the chase distance

            // Once the target is dead, the attacker must leave the wreck and roam.
            Set(target, "IsDead", true);
            EngineHost.RunFrames(900);
            Assert.True(Pos(ship).magnitude > 100, "still circling the wreck at " + Pos(ship));
            // Roaming stays inside the 1000 × 1000 battle area.
            Assert.True(BattleInstance.S.BattleArea.Contains(Pos(ship)));
        }
    }
}
