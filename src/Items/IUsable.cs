/*
 * Describes usable items that can be used, optionally from a belt inventory bag reference, and
 * queried for a usability status.
 */
using Items;

namespace Items
{
    interface IUsable : IHasTrait<Usable>
    {
        void Use(BeltInventory.InventoryBagReference bref = null);
        CanUseStatus CanUse();
    }
}
