/*
 * Passes when the configured sale action is among the active actions, or, for a bonus box action,
 * when its id equals the last bonus box action id recorded in social stats.
 */
namespace Conditions
{
	using System.Linq;
	using Newtonsoft.Json.Linq;

	class SaleActionIsActiveCondition : Condition
	{
		private int actionID;

		public SaleActionIsActiveCondition(JToken t)
		{
			actionID = t["window.actions.number.1"]["id"].Value<int>();
		}

		public override bool Evaluate(object context)
		{
			if (Data.EditorParsedData.S.SaleActions.ContainsKey(actionID))
			{
				var action = Data.EditorParsedData.S.SaleActions[actionID];
				if (action is BonusBoxAction)
				{
					var newID = SocialStats.S.LastBoxBonusActionID;
					if (newID != null && newID == actionID)
					{
						return true;
					}
				}
			}
			return SaleActionsManager.S.ActiveActions.Any(a => a.ID == actionID);
		}
	}
}
