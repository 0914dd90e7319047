/*
 * Declares an item subclass that adds nothing beyond the base Item.
 */
using Items;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;
using Conditions;
using Newtonsoft.Json.Linq;

namespace Items
{
	class BattleOrb : Item
	{
		public BattleOrb(){}
	}
}
