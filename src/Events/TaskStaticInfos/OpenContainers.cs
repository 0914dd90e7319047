/*
 * A counted task aimed at one container template, whose ID is read from the JSON. A
 * ContainersTrait built from that single ID supplies the trait interface, the quest arrows and the
 * target objects.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.TaskStaticInfos
{
    public class OpenContainers : CountTask, IHasTrait<ContainersTrait>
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
            // The nested "containers" object must be present, and its "id" is wrapped into a
            // one-element array.
            containers = new ContainersTrait(new[] { (int)obj["window.containers.number.1"]["id"] }, false);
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
