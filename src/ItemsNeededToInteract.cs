/*
 * Holds the header, description, target object templates and item requirements read from one JSON
 * entry. Each ItemInfo gives an item ID, an amount, a per-unit crystal figure and whether an
 * attack consumes it.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

public class ItemsNeededToInteract
{
	public string Header;
	public string Description;
	public int[] ObjectTemplateIDs;
	public ItemInfo[] Items;

	public ItemsNeededToInteract(JObject t)
	{
		Header = t["input.tstring.1"].Value<string>();
		Description = t["textarea.tstring.1"].Value<string>();
		// Only the exact func special.devourersAsteroid takes its targets from the asteroid list;
		// any other value reads the NPC fleet list.
		if (t["func"].Value<string>() == "special.devourersAsteroid")
		{
			ObjectTemplateIDs = t["arr.window.asteroids.number.1"].Select(e => e["id"].Value<int>()).ToArray();
		}
		else
		{
			ObjectTemplateIDs = t["arr.window.npcFleet.number.1"].Select(e => e["id"].Value<int>()).ToArray();
		}
		Items = t["arr.special.1"].Select(e => new ItemInfo((JObject)e)).ToArray();
	}

	public class ItemInfo
	{
		public int ItemID;
		public int Amount;
		public int CrystalsPerOne;
		public bool IsConsumedOnAttack;

		public ItemInfo(JObject t)
		{
			ItemID = t["window.items.number.1"]["id"].Value<int>();
			Amount = t["input.number.1"].Value<int>();
			CrystalsPerOne = t["input.number.real.1"].Value<int>();
			IsConsumedOnAttack = t["input.bool.1"].Value<bool>();
		}
	}
}
