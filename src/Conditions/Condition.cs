/*
 * Abstract base for the game's conditions, and the factory that builds them from JSON editor data.
 * Parse reads a node's func string, maps the part after the prefix to a concrete condition class,
 * and passes the node to that class's constructor, which reads its own keys.
 * ParseArrayDefaultsToAnd handles a list of such nodes, so composite conditions such as
 * AndCondition recurse back into Parse. Evaluate takes a context object whose expected type
 * depends on the subclass, and the implicit bool conversion evaluates with no context.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Conditions
{
    public abstract class Condition
    {
        public static bool IsLoggingEvaluates;
        /// <summary>
        /// Each subclass decides what context it needs: some cast it to a fleet or combat context,
        /// others ignore it and read global singletons.
        /// </summary>
        public abstract bool Evaluate(object context);

        public Condition()
        {
        }

        /// <summary>
        /// Chooses the result from the array size: more than one element becomes an AndCondition
        /// over all of them, and one element is parsed on its own. A null or empty array gives
        /// TrueCondition or FalseCondition according to trueIfNull. Example: an empty array with
        /// trueIfNull false yields a FalseCondition that never passes.
        /// </summary>
        public static Condition ParseArrayDefaultsToAnd(JArray arr, bool trueIfNull = true)
        {
            // Any failure while building, here or in a nested Parse, is rethrown as a plain
            // Exception whose message carries the array's JSON and the original exception's text.
            try
            {
                if (arr != null && arr.Count > 1)
                {
                    return new AndCondition(arr);
                }
                Condition c;
                if (arr == null || arr.Count == 0)
                {
                    if (trueIfNull)
                    { c = new TrueCondition(); }
                    else
                    { c = new FalseCondition(); }
                }
                else { c = Condition.Parse(arr[0]); }

                return c;
            }
            catch (Exception e) { throw new Exception("Invalid condition: " + arr + " " + e); }
        }

        public static Condition Parse(JToken t)
        {
            // Drops the first five characters, the length of the cond. prefix, without checking
            // them, so cond.cand becomes cand and builds an AndCondition; a func shorter than that
            // prefix makes Substring throw.
            var type = t["func"].Value<string>().Substring("cond.".Length);
            // Matching is exact and case-sensitive, so cless and cHardLess select different
            // classes.
            switch (type)
            {
                case "cnot": return new NotCondition(t);
                case "cand": return new AndCondition(t);
                case "cor": return new OrCondition(t);
                case "cless": return new LessOrEqualCondition(t);
                case "cHardLess": return new LessCondition(t);
                case "cmore": return new GreaterOrEqualCondition(t);
                case "cHardMore": return new GreaterCondition(t);
                case "fleetAttacked": return new FleetAttackedCondition(t);
                case "playerLevel": return new PlayerLevelCondition(t);
                // Both event types share one class; the flag set for eventOpened additionally
                // rejects quest events that still show the new icon.
                case "eventAssigned": return new EventAssignedCondition(t, false);
                case "eventOpened": return new EventAssignedCondition(t, true);
                case "eventCompleted": return new EventCompletedCondition(t);
                case "hasItems": return new HasItemsCondition(t);
                case "hasRealMoney": return new HasRealMoneyCondition(t);
                case "hasIngameMoney": return new HasIngameMoneyCondition(t);
                case "timeOnArea": return new TimeOnLevelCondition(t);
                case "timeOnCurArea": return new TimeOnCurrentLevelCondition(t);
                case "hasCrewMember": return new HasCrewMemberCondition(t);
                case "atStation": return new AtStationCondition(t);
                // atPlanet and atStation share AtStationCondition, which reads whichever of the
                // planet or station keys is present.
                case "atPlanet": return new AtStationCondition(t);
                case "activatedShip": return new ActivatedShipCondition(t);
                case "extractedAsteroids": return new ExtractedAsteroidsCondition(t);

                case "extractedMinerals": return new ExtractedMineralsCondition(t);
                case "visitedObject": return new VisitedObjectCondition(t);
                case "visitedFleet": return new VisitedFleetCondition(t);

                case "dialogCompleted": return new DialogCompletedCondition(t);
                case "installedItems": return new InstalledItemsCondition(t);
                case "killedFleets": return new KilledFleetsCondition(t);
                case "openedContainers": return new OpenedContainersCondition(t);

                // client aux conditions for tutorial
                case "fightStarted": return new IsInBattleModeAndActivePhaseCondition(t);
                case "fightStartedIncludesAll": return new IsInBattleModeCondition(t);
                case "fightPlayerPhaseStarted": return new IsBattlePlayerPhaseCondition(t);

                case "fightCurrentTurn": return new BattleTurnCondition(t);
                case "enemyHP": return new EnemyHPCondition(t);
                case "random": return new ProbabilityCondition(t);
                case "previousAction": return new PrevBehaviorCondition(t);
                case "windowOpened": return new WindowOpenedCondition(t);

                case "diffLevels": return new EnemyLevelMinusPlayerGunLevelCondition(t);
                // unconditional ignores the node's other keys and always passes.
                case "unconditional": return new TrueCondition();

                // instance conditions
                case "drillInGreenZone": return new IsScannerInGreenZoneCondition();
                case "diggingStarted": return new IsInMiningModeAndActivePhaseCondition(t);
                case "ballLightningInBattle": return new EnergySpheresOnScreenCondition();
                case "playerDestroyed": return new PlayerIsDeadCondition();

                // freespace conditions
                case "fleetWasLastInLocation": return new FleetWasLastLeavingAreaCondition();
                case "fleetLastInLocation": return new FleetLastInAreaCondition();
                case "fleetLevel": return new FleetLevelCondition(t);

                case "stationOpened": return new StationOpenedCondition(t);
                case "fleetSpawned": return new FleetIsAliveCondition(t);
                case "holdOverloaded": return new CargoOverloadedCondition();
                case "characterIsMade": return new IsCharacterChosenCondition();
                case "actionIsActive": return new SaleActionIsActiveCondition(t);

                // The social types take a fixed network choice instead of reading the node.
                case "connectedToFacebook": return new SocialConnectedOrInProgressCondition(SocialConnectedOrInProgressCondition.Types.Facebook);
                case "connectedToTwitter": return new SocialConnectedOrInProgressCondition(SocialConnectedOrInProgressCondition.Types.Twitter);
                case "hasVote": return new SocialHasVotedCondition();

                case "sessionNumber": return new DailySessionCondition(t);
                case "timeAfterLastAction": return new LastActionWindowCloseTimePassedCondition(t);
                case "landingToStation": return new LandingOnStationCondition(t);
                case "gameEventsIsActive": return new ComplexEventIsActiveCondition(t);

                case "timeOfActiveGame": return new ActivePlayTimeMinutesCondition(t);
                case "playerEquipmentIsWorse": return new PlayerHasWorseItemThanCondition(t);

                case "fuelCount": return new FuelLevelCondition(t);
                case "weaponLevel": return new TurretLevelCondition(t);
                case "enemyShipHasImpact": return new EnemyHasBuffCondition(t);
                case "enemyShipHasDurability": return new BattleAIEnemyHPCondition(t);
                case "numTurnOfTheEnemy": return new EnemyTurnsMadeCondition(t);

                case "phaseFinished": return new PhaseFinishedCondition(t);


                case "contractAssigned": return new ContractAssignedCondition(t);
                case "pvpTournamentIsActive": return new IsPvpTournamentActiveCondition();
            }
            // An unknown type is logged and replaced by FalseCondition, so parsing does not fail
            // on it and the condition never passes.
            Log.PrintError("Unknown condition type: " + type);
            return new FalseCondition();

        }
        /// <summary>
        /// Evaluates with a null context, so it suits only subclasses that ignore the context or
        /// handle null, such as FleetLevelCondition. Subclasses that cast the context and
        /// dereference it, such as FleetLastInAreaCondition, would fail.
        /// </summary>
        public static implicit operator bool(Condition c)
        {
            return c.Evaluate(null);
        }
    }
}
