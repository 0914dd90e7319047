/*
 * Makes a fleet hostile toward the player until the battle ends. The fleet is either the event's
 * own source, or one picked by template id when the action was parsed from a token.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Actions
{
	public class AttackPlayerAction : Action
	{
		private int? fleetTemplateID;

		public AttackPlayerAction()
		{
		}

		public AttackPlayerAction(JToken t)
		{
			// The key containing dots is one literal property name, not a path; its "id" is the
			// fleet template id.
			fleetTemplateID = t["window.npcFleet.number.1"]["id"].Value<int>();
		}
		
		public override void Execute(GameEvent source)
		{
			NewFreeSpaceFleet fleet;
			if (fleetTemplateID == null)
			{
				fleet = (NewFreeSpaceFleet)source.Source;
			}
			else
			{
				fleet = FreeSpaceLevel.S.Fleets.First(a => a.TemplateID == fleetTemplateID);
			}

			// The behaviour change is applied only once the fleet is alive.
			new Async().Wait(() => fleet.IsAlive)
				.Do(() =>
				    {
					    fleet.ChangeTypeToAggressiveTillBattleEnds();
					    fleet.ForceSetBehavior(new FleetBehaviors.PlayerAttackBehaviorStaticInfo(true, float.PositiveInfinity));
				    })
				.RunImmediate();

		}
	}
}
