/*
 * Reads a fleet template from editor JSON: its id, its leader, and a ship ID list holding the
 * leader first, then any members in order.
 */
using System.Linq;
using Data;
using Newtonsoft.Json.Linq;

namespace Battle
{
	internal class FleetLoader : ICanBeLoadedFromEditorData
	{
		public int TemplateID
		{
			get;
			private set;
		}

		public int BossID
		{
			get;
			private set;
		}

		public int[] ShipIDs
		{
			get;
			private set;
		}

		public void LoadFromEditorData(JToken t)
		{
			this.TemplateID = t["id"].Value<int>();
			this.BossID = t["leader"].Value<int>();
			this.ShipIDs = new int[]
			{
				this.BossID
			};
			JToken jtoken = t["members"];
			// Without "members", the fleet is the leader alone. With leader 7 and members [3,4],
			// ShipIDs becomes [7,3,4].
			if (jtoken != null)
			{
				this.ShipIDs = this.ShipIDs.Concat(from a in t["members"].Values()
				                                   select a.Value<int>()).ToArray<int>();
			}
		}
	}
}
