/*
 * Counts items of one template on the belt, or on belt and storage when the optional bool flag is
 * set, and compares that count with the configured amount.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class HasItemsCondition : NumberConditionInt
	{
		int itemid;
		bool checkStorage;

		public HasItemsCondition(JToken t)
		{
			Amount = t["input.number.1"].Value<int>();
			itemid = t["window.items.number.1"]["id"].Value<int>();
			checkStorage = t["input.bool.1"].ValueDefaultIfNull<bool>();
		}

		protected override int GetValue(object context)
		{
			return ItemUtility.CountItems(itemid, checkStorage ? ItemUtility.CountItemsLocation.BELT_AND_STORAGE : ItemUtility.CountItemsLocation.BELT);
		}
	}
}
