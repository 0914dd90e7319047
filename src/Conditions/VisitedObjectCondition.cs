/*
 * Passes when the player's stats list the configured space object template among visited objects.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class VisitedObjectCondition : Condition
	{
		private int _templateId;

		public VisitedObjectCondition(JToken t)
		{
			_templateId = t["window.spaceObjects.number.1"]["id"].Value<int>();
		}

		public override bool Evaluate(object context)
		{
			return PlayerContext.S.Stats.VisitedObjects.Contains(_templateId);
		}
	}
}
