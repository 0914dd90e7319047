/*
 * Keeps a fleet out of space for a random time. Start hides a living fleet and clears its combat
 * state, then draws the wait time; for a fleet after death it also records an absolute respawn
 * time with FreeSpaceSpawnsManager. Continue recomputes the remaining time from that record, so
 * real time spent away still counts, and End removes the record. Update only counts the timer down
 * with game time.
 */
using System;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using Data;

namespace FleetBehaviors
{
    public class WaitNotInSpaceBehavior : FleetBehavior
    {
        public override bool ShouldEnd
        {
            get
            {
                return this.timeLeft <= 0f;
            }
            protected set
            {
                this.shouldEnd = value;
            }
        }

        public override void Update()
        {
            this.timeLeft -= SpaceTime.deltaTime;
        }

        public override void Start()
        {
            if (this.Fleet.IsAlive)
            {
                this.Fleet.Hide(true);
                this.Fleet.IsAttackedInFreeSpace = false;
                this.Fleet.BehaviorTarget = null;
            }
            WaitNotInSpaceBehaviorStaticInfo waitNotInSpaceBehaviorStaticInfo = (WaitNotInSpaceBehaviorStaticInfo)this.I;
            // Both bounds are int, so Unity's int Range is used and the result is whole seconds up
            // to MaxDuration - 1: 10 and 20 give 10 to 19.
            this.timeLeft = UnityEngine.Random.Range(waitNotInSpaceBehaviorStaticInfo.MinDuration, waitNotInSpaceBehaviorStaticInfo.MaxDuration);
            if (this.Fleet.IsAfterDeath)
            {
                DateTime dateTime = DateTime.UtcNow + TimeSpan.FromSeconds((double)this.timeLeft);
                FreeSpaceSpawnsManager.S.AddObjectSpawn(this.Fleet, dateTime);
            }
            base.Start();
        }

        public override void Continue()
        {
            if (this.Fleet.IsAfterDeath)
            {
                FreeSpaceSpawnsManager.ObjectSpawnInfo objectSpawnInfo = (from a in FreeSpaceSpawnsManager.S.ObjectSpawns
                                                                          where a.FreeSpaceID == PlayerContext.S.CurrentFreeSpaceID && a.TemplateID == this.Fleet.TemplateID && a.UIDSameTemplate == this.Fleet.UIDAmongObjectsOfSameTemplate
                                                                          select a).FirstOrDefault<FreeSpaceSpawnsManager.ObjectSpawnInfo>();
                if (objectSpawnInfo == null)
                {
                    Log.Error(Log.Subsystems.Logic, "Doesn't have spawn info for " + this.Fleet, false, false);
                    // With no record, the wait ends at once.
                    this.timeLeft = 0f;
                }
                else
                {
                    // If the spawn time has already passed, this is negative and ShouldEnd is true
                    // immediately.
                    this.timeLeft = (float)(objectSpawnInfo.SpawnTime - DateTime.UtcNow).TotalSeconds;
                }
            }
            base.Continue();
        }

        public override void End()
        {
            if (this.Fleet.IsAfterDeath)
            {
                FreeSpaceSpawnsManager.S.RemoveObjectSpawn(this.Fleet);
            }
            base.End();
        }

        private bool shouldEnd;

        [JsonProperty]
        private float timeLeft;
    }
}
