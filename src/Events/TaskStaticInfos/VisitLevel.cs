/*
 * Describes a condition task that is completed while the player is in a given area, with an
 * optional NPC whose icon replaces the default one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.TaskStaticInfos
{
	public class VisitLevel : TaskStaticInfo
	{
		public int LevelID
		{
			get;
			private set;
		}

		public int NPCID
		{
			get;
			private set;
		}

		public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
		{
			this.LevelID = (int)obj["window.areas.number.1"]["id"];
			// The NPC block is optional; when it is absent NPCID stays 0, which IconName treats as
			// no NPC and falls back to the base icon.
			if (obj["window.npcs.number.1"] != null)
			{
				this.NPCID = JsonExtensions.ValueDefaultIfNull<int>(obj["window.npcs.number.1"]["id"]);
			}
		}

		public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
		{
			return new ObjectTypeAndAreaID[] { new ObjectTypeAndAreaID { AreaID = LevelID, Type = ObjectTypes.Area } };
		}

		public override bool IsConditionTask
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// The current location is checked on every call, so leaving the area makes this false
		/// again.
		/// </summary>
		public override bool IsConditionTaskCompleted(TaskProgress progress)
		{
			return PlayerContext.S.CurrentFreeSpaceID == LevelID;
		}

		public override string IconName
		{
			get
			{
				if (NPCID == 0)
				{
					return base.IconName;
				}
				return Data.EditorParsedData.S.NPCs[NPCID].Icon;
			}
		}
	}
}
