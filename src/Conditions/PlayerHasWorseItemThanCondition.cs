/*
 * Looks up the configured item reference and passes when the item utility does not report that the
 * player has no item worse than it.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class PlayerHasWorseItemThanCondition : Condition
	{
		private int itemId;

		public PlayerHasWorseItemThanCondition(JToken t)
		{
			itemId = t["window.items.number.1"]["id"].Value<int>();
		}

		public override bool Evaluate(object context)
		{
			return !ItemUtility.PlayerHaveNotWorseItemThan(ItemUtility.ItemReferences[itemId], true);
		}
	}
}
