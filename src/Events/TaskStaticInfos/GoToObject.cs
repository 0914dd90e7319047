/*
 * Sets up a task that sends the player to one object. Arrows and targets come from a
 * GoToObjectTrait built with no item delivery, and the icon is an NPC's when an NPC is named.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Data;

namespace Events.TaskStaticInfos
{
	public class GoToObject : TaskStaticInfo, IHasTrait<GoToObjectTrait>
	{
		GoToObjectTrait IHasTrait<GoToObjectTrait>.Trait
		{
			get
			{
				return ObjectToGo;
			}
		}

		public GoToObjectTrait ObjectToGo { get; protected set; }

		public int NPCID { get; private set; }

		public override string IconName
		{
			get
			{
				// An NPCID of 0, which is what remains when the JSON has no NPC key, falls back to
				// the base icon.
				if (NPCID == 0)
				{
					return base.IconName;
				}
				return EditorParsedData.S.NPCs[NPCID].Icon;
			}
		}

		public GoToObject()
		{
		}

		public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
		{
			// The whole task JSON object is passed to the trait, rather than a sub-key such as the
			// special.1 used by the gather tasks.
			this.ObjectToGo = new GoToObjectTrait(obj, GoToObjectTrait.ItemDeliveryType.None);
			if (obj["window.npcs.number.1"] != null)
			{
				NPCID = obj["window.npcs.number.1"]["id"].ValueDefaultIfNull<int>();
			}
		}

		public override void AddArrows(TaskProgress progress, BetterList<FreeSpaceArrowed> list)
		{
			this.ObjectToGo.AddArrows(list);
		}

		public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
		{
			return this.ObjectToGo.TargetObjectsWithAreas;
		}
	}
}
