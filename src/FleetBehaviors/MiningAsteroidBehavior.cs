/*
 * Sends a fleet to mine a randomly chosen asteroid of the configured template. The fleet claims an
 * asteroid by setting its MiningNPC and approaches it with a ToObjectNavigator. Within 150 units
 * it switches to an OrbitObjectNavigator and starts a shooting effect, and moving back out swaps
 * both back. The Duration timer runs only while mining. The behavior ends when the timer runs out
 * or when no free asteroid of the template is left, and End clears the claim and the effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using Data;
using Navigators;
using AIFreeSpace.Navigators;
using BattleActions;

namespace FleetBehaviors
{
    internal class MiningAsteroidBehavior : FleetBehavior
    {
        public override bool ShouldEnd
        {
            get
            {
                return this.timeLeft <= 0f || this.shouldEnd;
            }
            protected set
            {
                this.shouldEnd = value;
            }
        }

        protected override List<INavigator> CreateNavigators()
        {
            // 22500 is 150 squared (DistanceToStart): an asteroid 120 units away gives 14400 and
            // the fleet orbits it, while one 200 away gives 40000 and the fleet approaches first.
            if ((this.asteroid.GamePosition - this.Fleet.GamePosition).sqrMagnitude <= 22500f)
            {
                OrbitObjectNavigator orbitObjectNavigator = new OrbitObjectNavigator(this.Fleet, 0, this.asteroid, 60f, 30f, 20f);
                orbitObjectNavigator.Init(true);
                return new List<INavigator>
                {
                    orbitObjectNavigator
                };
            }
            return new List<INavigator>
            {
                new ToObjectNavigator(this.Fleet, 0, null, null, null)
                {
                    Object = this.asteroid
                }
            };
        }

        public override void Start()
        {
            this.asteroid = this.GetRandomAsteroid();
            // Counts down only while isMining is set, so travel time to the asteroid doesn't use
            // up the Duration.
            this.timeLeft = ((MiningAsteroidBehaviorStaticInfo)this.I).Duration;
            // Marks the asteroid as taken, so GetRandomAsteroid and CanBeStarted skip it for other
            // fleets.
            this.asteroid.MiningNPC = this.Fleet;
            base.Start();
        }

        public override void Continue()
        {
            // A fresh asteroid is chosen on resume; if none is free, the behavior ends without
            // claiming anything.
            this.asteroid = this.GetRandomAsteroid();
            if (this.asteroid == null)
            {
                this.shouldEnd = true;
                return;
            }
            this.asteroid.MiningNPC = this.Fleet;
            base.Continue();
        }

        public override void Pause()
        {
            this.Fleet.Context.VisualShip.StopShootingAndClearEffects();
            base.Pause();
        }

        public override void End()
        {
            if (this.asteroid != null)
            {
                this.asteroid.MiningNPC = null;
            }
            this.StopMiningEffect();
            base.End();
        }

        public override void Update()
        {
            if (this.isMining)
            {
                this.timeLeft -= SpaceTime.deltaTime;
            }
            // Both branches rebuild the navigators through CreateNavigators, which picks orbit or
            // approach by the same 150-unit test, so the chosen navigator matches the isMining
            // state set here.
            if ((this.asteroid.GamePosition - this.Fleet.GamePosition).sqrMagnitude <= 22500f && !this.isMining)
            {
                this.StartMiningEffect();
                this.Fleet.Navigators.Clear();
                this.Fleet.Navigators.AddRange(this.CreateNavigators());
                this.isMining = true;
            }
            else if ((this.asteroid.GamePosition - this.Fleet.GamePosition).sqrMagnitude > 22500f && this.isMining)
            {
                this.StopMiningEffect();
                this.Fleet.Navigators.Clear();
                this.Fleet.Navigators.AddRange(this.CreateNavigators());
                this.isMining = false;
            }
            // After the asteroid dies, the claim is dropped and another is picked. isMining is
            // left as is, and next frame's range test against the new asteroid switches the effect
            // and navigators if needed.
            if (!this.asteroid.IsAlive)
            {
                this.asteroid.MiningNPC = null;
                this.asteroid = this.GetRandomAsteroid();
                if (this.asteroid == null)
                {
                    this.shouldEnd = true;
                }
                else
                {
                    this.asteroid.MiningNPC = this.Fleet;
                }
            }
            base.Update();
        }

        private FreeSpaceAsteroid GetRandomAsteroid()
        {
            // Keeps only living, unclaimed asteroids of the configured template; the callers check
            // the result for null as the case of none being available.
            return Useful.Random<FreeSpaceAsteroid>(new List<FreeSpaceAsteroid>(from a in FreeSpaceLevel.S.Asteroids
            where a.IsAlive && a.TemplateID == ((MiningAsteroidBehaviorStaticInfo)this.I).AsteroidTemplateID && a.MiningNPC == null
            select a));
        }

        private void StartMiningEffect()
        {
            // The hit callback does nothing, so the shot is only a visual effect.
            this.Fleet.Context.VisualShip.ShootAsteroid(this.asteroid, 1, 0, new ManualAction("FreeSpace mining effect hit", delegate ()
                {
                    return;
                }), 0f, 0f);
        }

        private void StopMiningEffect()
        {
            this.Fleet.Context.VisualShip.StopShootingAndClearEffects();
        }

        public override void Destroy()
        {
            this.Fleet.Context.VisualShip.StopShootingAndClearEffects();
            base.Destroy();
        }

        private const float DistanceToStart = 150f;

        private bool isMining;

        private bool shouldEnd;

        private FreeSpaceAsteroid asteroid;

        /// <summary>
        /// Serialized, so the remaining mining time is kept with the behavior's saved state.
        /// </summary>
        [JsonProperty]
        private float timeLeft;
    }
}
