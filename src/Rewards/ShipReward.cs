/*
 * A reward that grants one ship by template id, taken either from the window.ships node of the
 * JSON or passed in directly. Claiming adds the ship to the hangar with reporting on and ignores
 * every other claim flag.
 */
using Items;
using Newtonsoft.Json.Linq;

namespace Rewards {
    public class ShipReward : Reward {
        public ShipReward(JToken t) {
            ShipTemplateID = t["window.ships.number.1"]["id"].Value<int>();
        }

        public ShipReward(int templateId) {
            ShipTemplateID = templateId;
        }

        public int ShipTemplateID { get; private set; }

        public override void Claim(object source, bool isTextAnimated, bool itemRewardShouldGoIntoStorage, bool ignoreMaxCount, bool replaceItemsSilently = false) {
            PlayerContext.S.AddShipToHangar(ShipTemplateID, report: true);
        }

        public PackagedShip GetPackagedShip() {
            // Looks up the packaged ship for this template id in
            // ItemUtility.PackagedShipReferences.
            return ItemUtility.PackagedShipReferences[ShipTemplateID];
        }
    }
}
