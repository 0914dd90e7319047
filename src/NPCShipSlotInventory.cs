/*
 * Equips an NPC ship from lists of item IDs and amounts. AddItemsFromList creates a bag per entry
 * and sorts it into a field by item group, or into the ship context's inventory for ammunition,
 * equipment and modules. LoadFromJson and AddEquipFromFleetShip only build such a list and pass it
 * on. SaveInventory snapshots the context inventory as IDs and amounts, and LoadInventory rebuilds
 * it from that snapshot, so it must run after SaveInventory.
 */
using System.Collections.Generic;
using System.Linq;
using Items;
using Newtonsoft.Json.Linq;
using UnityEngine;

internal class NPCShipSlotInventory : ShipSlotInventory
{
    /// <summary>
    /// Null until SaveInventory runs; LoadInventory iterates it without a check.
    /// </summary>
    private List<ItemIDAndAmount> savedInventory;
    private Gun turret = null;
    private AutoTurret autoTurret = null;
    private Armor armor = null;
    private Shield shield = null;
    private Engine engine = null;
    private Launcher launcher = null;
    /// <summary>
    /// Holds every subsystem that is not a drill, warp drive, droid or drone; unlike the
    /// single-item fields it accumulates.
    /// </summary>
    private List<AuxEquip> auxEquip;
    private Drill drill = null;
    private MicroWarpDrive mwd = null;
    private Drone drone = null;

    public NPCShipSlotInventory(Ship ship) : base(ship)
    {
        auxEquip = new List<AuxEquip>();
    }

    public override Gun Turret { get { return turret; } }

    public override AutoTurret AutoTurret { get { return autoTurret; } }

    public override Armor Armor { get { return armor; } }

    public override Shield Shield { get { return shield; } }

    public override Engine Engine { get { return engine; } }

    public override Launcher Launcher { get { return launcher; } }

    /// <summary>
    /// NPC ships never carry a hyperdrive or fuel tank in this inventory.
    /// </summary>
    public override Items.HyperDrive HyperDrive { get { return null; } }

    public override Items.FuelTank FuelTank { get { return null; } }

    public override Drone Drone { get { return drone; } }

    public override IEnumerable<Item> Items
    {
        get
        {
            // Only these five single slots plus aux equipment are listed; nulls and empty bags are
            // filtered out.
            return (new Item[] { turret, armor, shield, engine, launcher })
                    .Concat(auxEquip.Cast<Item>())
                    .Where(a => a != null && a.Bag.Amount > 0);
        }
    }

    public Item[] AuxEquipmentInSlots { get { return auxEquip.ToArray(); } }

    public void AddItemsFromList(List<ItemIDAndAmount> itemsList)
    {
        foreach (var item in itemsList)
        {
            var bag = ItemUtility.CreateItemsForNPC(Ship.Context, item.ID, item.Amount);
            // Entries the item factory cannot create are skipped.
            if (bag == null)
                continue;
            bag.Inventory = this;

            // A later item of the same group replaces the earlier one in its field; groups with no
            // case here are created but not kept.
            switch (bag.BaseItem.Group)
            {
                case ItemGroup.PrimaryWeapon:
                    turret = (Gun)bag.BaseItem;
                    break;
                case ItemGroup.SecondaryWeapon:
                    autoTurret = (AutoTurret)bag.BaseItem;
                    break;
                case ItemGroup.Engine:
                    engine = (Engine)bag.BaseItem;
                    break;
                case ItemGroup.Launcher:
                    launcher = (Launcher)bag.BaseItem;
                    break;
                case ItemGroup.Armor:
                    armor = (Armor)bag.BaseItem;
                    break;
                case ItemGroup.Shield:
                    shield = (Shield)bag.BaseItem;
                    break;
                case ItemGroup.Ammunition:
                case ItemGroup.Equipment:
                case ItemGroup.Modules:
                    Ship.Context.Inventory.AddItem(bag, false);
                    break;
                case ItemGroup.Subsystems:
                    // Subsystems are split by item type; anything unmatched is cast to AuxEquip.
                    if (bag.BaseItem.Type == ItemType.LaserDrill)
                    {
                        drill = (Drill)bag.BaseItem;
                        break;
                    }
                    else if (bag.BaseItem.Type == ItemType.WarpDrive)
                    {
                        mwd = (MicroWarpDrive)bag.BaseItem;
                    }
                    else if (bag.BaseItem.Type == ItemType.Droid || bag.BaseItem.Type == ItemType.Drone)
                    {
                        drone = (Drone)bag.BaseItem;
                    }
                    else
                    {
                        auxEquip.Add((AuxEquip)bag.BaseItem);
                    }
                    break;
            }
        }
    }

    public void Clear()
    {
        turret = null;
        autoTurret = null;
        armor = null;
        shield = null;
        engine = null;
        launcher = null;
        auxEquip.Clear();
        drill = null;
        mwd = null;
    }

    public void LoadFromJson(JToken t)
    {
        var itemList = Ship.GetEquipFromShip(t);
        AddItemsFromList(itemList);
    }

    public void AddEquipFromFleetShip(FleetShipInfo info)
    {
        var itemList = info.Items
            .Select(a =>
            {
                var item = ItemUtility.ItemReferences[a.ID];
                // An amount of -1 means "default": a full store stack for consumables, otherwise a
                // single item.
                int amount = (a.Amount != -1) ? a.Amount : (item.IsConsumable ? item.StoreStack : 1);
                return new ItemIDAndAmount(a.ID, amount);
            }).ToList();
            

        AddItemsFromList(itemList);
    }

    public void SaveInventory()
    {
        savedInventory = Ship.Context.Inventory.Bags.Select(a => new ItemIDAndAmount(a.BaseItem.TemplateID, a.Amount)).ToList();
    }

    public void LoadInventory()
    {
        // The context inventory is emptied first, so the snapshot fully replaces its contents.
        Ship.Context.Inventory.ClearItems();

        foreach (var item in savedInventory)
        {
            var bag = ItemUtility.CreateItemsForNPC(Ship.Context, item.ID, item.Amount);
            bag.Inventory = this;
            Ship.Context.Inventory.AddItem(bag, false);
        }
    }

    public void RemoveShield()
    {
        shield = null;
    }
}
