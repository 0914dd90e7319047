/*
 * Compares the level of the turret on the context ship with the amount, counting a missing turret
 * as level 0; the context must be a CommonContext.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class TurretLevelCondition : NumberConditionInt
	{
		public TurretLevelCondition(JToken t)
		{
			Amount = t["input.number.1"].Value<int>();
		}

		protected override int GetValue(object context)
		{
			return ((CommonContext)context).Ship.ItemsInSlots.Turret == null ? 0 : ((CommonContext)context).Ship.ItemsInSlots.Turret.Level;
		}
	}
}
