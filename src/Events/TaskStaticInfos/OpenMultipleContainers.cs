/*
 * A counted task over several container templates read from a JSON array. One ContainersTrait
 * drives the trait interface, the arrows and the target objects. The icon is the icon of the first
 * container template in the editor data.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.TaskStaticInfos
{
    public class OpenMultipleContainers : CountTask, IHasTrait<ContainersTrait>
    {
        private ContainersTrait containers;

        ContainersTrait IHasTrait<ContainersTrait>.Trait
        {
            get
            {
                return containers;
            }
        }

        public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
        {
            // The key must hold a JSON array, and each element must carry an integer "id".
            containers = new ContainersTrait(((JArray)obj["arr.window.containers.number.1"]).Select(a => a["id"].Value<int>()).ToArray(), false);
        }

        public override QuestWindowTask.IconBackgroundState IconBackgroundState
        {
            get { return QuestWindowTask.IconBackgroundState.EQUIPMENT_COMMON; }
        }

        public override string IconName
        {
            get
            {
                // Needs at least one container ID, and that ID is looked up by its string form.
                return Data.EditorParsedData.S.Containers[containers.ContainerTemplateIDs[0].ToString()]["icon"].Value<string>();
            }
        }

        public override void AddArrows(TaskProgress progress, BetterList<FreeSpaceArrowed> list)
        {
            containers.AddArrows(list);
        }

        public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
        {
            return containers.TargetObjects;
        }
    }
}
