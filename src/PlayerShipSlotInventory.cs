/*
 * Player ship equipment stored as 20 fixed-index slots of unique item bags. Each typed getter
 * returns a slot's item only when its bag is present and non-empty. IsSlotAvailable stays null
 * until InitBlockedSlots runs, and SetItem and FillFromPvpShipInfo index it, so that call must
 * come first. Json.NET saves the slots field, and OnDeserialized re-links each bag and re-runs its
 * equip hook. FastSave writes the same shape by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Items;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

[JsonObject(MemberSerialization.OptIn)]
public class PlayerShipSlotInventory : ShipSlotInventory, IFastSaveLoad
{
    public const int NumSlots = 20;
    /// <summary>
    /// Slots 0–7 are single-purpose, 8–15 auxiliary equipment, 16–17 expanders, 18 the drill and 19
    /// the afterburner, filling all 20.
    /// </summary>
    public const int WeaponIndex = 0;
    public const int ShieldIndex = 1;
    public const int TurretIndex = 2;
    public const int ArmorIndex = 3;
    public const int EngineIndex = 4;
    public const int HyperDriveIndex = 5;
    public const int FuelTankIndex = 6;
    public const int LauncherIndex = 7;
    public const int AuxEquipOffset = 8;
    public const int AuxEquipLength = 8;
    public const int ExpandersOffset = 16;
    public const int ExpandersLength = 2;
    public const int DrillIndex = 18;
    public const int AfterburnerIndex = 19;

    [JsonProperty] private IUniqueItemBag[] slots;

    /// <summary>
    /// Indexed like slots; true means an item may be installed there.
    /// </summary>
    public bool[] IsSlotAvailable { get; private set; }

    public PlayerShipSlotInventory()
    {
        slots = new IUniqueItemBag[NumSlots];
    }

    public PlayerShipSlotInventory(Ship ship) : base(ship)
    {
        slots = new IUniqueItemBag[NumSlots];
    }

    public override Gun Turret
    {
        get { return slots[WeaponIndex] != null && slots[WeaponIndex].Amount > 0 ? (Gun)slots[WeaponIndex].BaseItem : null; }
    }

    public override AutoTurret AutoTurret
    {
        get { return slots[TurretIndex] != null && slots[TurretIndex].Amount > 0  ? (AutoTurret)slots[TurretIndex].BaseItem : null; }
    }

    public override Armor Armor
    {
        get { return slots[ArmorIndex] != null && slots[ArmorIndex].Amount > 0 ? (Armor)slots[ArmorIndex].BaseItem : null; }
    }

    public override Shield Shield
    {
        get { return slots[ShieldIndex] != null && slots[ShieldIndex].Amount > 0 ? (Shield)slots[ShieldIndex].BaseItem : null; }
    }

    public override Engine Engine
    {
        get { return slots[EngineIndex] != null && slots[EngineIndex].Amount > 0 ? (Engine)slots[EngineIndex].BaseItem : null; }
    }

    public override Items.HyperDrive HyperDrive
    {
        get { return slots[HyperDriveIndex] != null && slots[HyperDriveIndex].Amount > 0 ? (Items.HyperDrive)slots[HyperDriveIndex].BaseItem : null; }
    }

    public override Items.FuelTank FuelTank
    {
        get { return slots[FuelTankIndex] != null && slots[FuelTankIndex].Amount > 0 ? (FuelTank)slots[FuelTankIndex].BaseItem : null; }
    }

    public override Launcher Launcher
    {
        get { return slots[LauncherIndex] != null && slots[LauncherIndex].Amount > 0 ? (Launcher)slots[LauncherIndex].BaseItem : null; }
    }

    public Drill Drill
    {
        get { return slots[DrillIndex] != null && slots[DrillIndex].Amount > 0  ? (Drill)slots[DrillIndex].BaseItem : null; }
    }

    public MicroWarpDrive Afterburner
    {
        get { return slots[AfterburnerIndex] != null && slots[AfterburnerIndex].Amount > 0 ? (MicroWarpDrive)slots[AfterburnerIndex].BaseItem : null; }
    }

    public override Drone Drone
    {
        get
        {
            // The first auxiliary slot holding a drone- or droid-type item, or null.
            return (Drone)AuxEquipmentInSlots.FirstOrDefault(aux => aux != null && (aux.Type == ItemType.Drone || aux.Type == ItemType.Droid));
        }
    }

    public override IEnumerable<Item> Items
    {
        get { return slots.Where(a => a != null && a.Amount > 0 ).Select(a => a.BaseItem); }
    }

    public IEnumerable<IUniqueItemBag> Bags
    {
        // Unlike Items, this also yields bags whose amount is zero.
        get { return slots.Where(a => a != null); }
    }

    public IEnumerable<int> InstalledItemIndices
    {
        get
        {
            for (int i = 0; i < slots.Length; ++i)
            {
                if (slots[i] != null && slots[i].Amount > 0)
                    yield return i;
            }
        }
    }

    /// <summary>
    /// Always AuxEquipLength entries, with null for empty positions; entry k maps to slot 8 + k.
    /// </summary>
    public Item[] AuxEquipmentInSlots { get { return (from a in slots.Skip(AuxEquipOffset).Take(AuxEquipLength) select a == null || a.Amount == 0 ? null : a.BaseItem).ToArray(); } }
    public AuxEquip[] ExpandersInSlots { get { return (from a in slots.Skip(ExpandersOffset).Take(ExpandersLength) select a == null || a.Amount == 0 ? null : (AuxEquip)a.BaseItem).ToArray(); } }

    public Item this[int i]
    {
        // Returns the item even when its bag amount is zero, unlike the typed getters.
        get { return slots[i] == null ? null : slots[i].BaseItem; }
    }


    /// <summary>
    /// The slot must be occupied; the bag becomes a stack that keeps its UID before the slot is
    /// cleared and ship stats are recalculated.
    /// </summary>
    public IItemStack RemoveItem(int slotId)
    {
        var stack = slots[slotId].ConvertToStack();
        stack.UID = slots[slotId].UID;
        slots[slotId] = null;

        stack.BaseItem.OnPostUnequip();
        Ship.RecalcMainParameters();
        return stack;
    }
    
    public void SetItem(int slotId, IItemBag bag)
    {
        if (!IsSlotAvailable[slotId])
            throw new Exception("Tried to install item into unavailable slot");

        // One unique item is taken from the given bag, and the new slot bag copies the source UID.
        slots[slotId] = bag.TakeUnique();
        slots[slotId].Inventory = this;
        slots[slotId].UID = bag.UID;

        // Empty bags are purged from the player inventory before ship stats are recalculated.
        PlayerContext.S.Inventory.CleanEmptyBags();

        Ship.RecalcMainParameters();
    }

    [System.Runtime.Serialization.OnDeserialized]
    void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
    {
        for (int i = 0; i < slots.Length; ++i)
        {
            var bag = slots[i];
            if (bag == null)
                continue;
            // Equip hooks get the slot index, and each bag is pointed back at this inventory.
            bag.BaseItem.OnPostEquip(i);
            bag.Inventory = this;
        }
    }

    public void InitBlockedSlots(PackagedShip pship)
    {
        IsSlotAvailable = GetBlockedSlots(pship);
    }

    public void InitBlockedSlots()
    {
        IsSlotAvailable = GetBlockedSlots(Ship);
    }

    /// <summary>
    /// Returns availability, not blocked flags: true means usable.
    /// </summary>
    public static bool[] GetBlockedSlots(IHasShipSlotInfo ship)
    {
        bool[] avail = new bool[NumSlots];
        avail[WeaponIndex] = true;
        avail[ShieldIndex] = true;
        // The turret slot opens only when the ship has one.
        avail[TurretIndex] = ship.HasTurretSlot;
        avail[ArmorIndex] = true;
        avail[EngineIndex] = true;
        avail[HyperDriveIndex] = true;
        avail[FuelTankIndex] = true;
        avail[LauncherIndex] = true;
        avail[AfterburnerIndex] = true;
        avail[DrillIndex] = true;
        for (int i = 0; i < ExpandersLength; ++i)
            avail[ExpandersOffset + i] = true;
        // Opens the first NumAuxEquipSlots aux slots: a count of 3 opens 8–10 and leaves 11–15
        // closed; counts above 8 would reach the expander indices.
        for (int i = 0; i < ship.NumAuxEquipSlots; ++i)
            avail[AuxEquipOffset + i] = true;
        return avail;
    }

    public int GetItemInventoryID(Item item)
    {
        // Matches by reference, including zero-amount bags; Single throws if the item is not
        // installed or sits in two slots.
        var index = slots.Select((a, i) => new {a, i}).Where(a => a.a != null).Where(a => a.a.BaseItem == item).Single();
        return index.i;
    }

    public void FillFromPvpShipInfo(PvpShipInfo pvpShipInfo)
    {
        foreach (var itemId in pvpShipInfo.EquipmentIDs)
        {
            // Each equipment ID becomes a single item.
            var stack = ItemUtility.CreateItems(null, itemId, 1, bagUid: 0);

            var slotIds = ItemUtility.GetEquipmentInvIds(stack.BaseItem);
            // Candidate slots are tried in order, and the first available empty one wins; if none
            // fits, the item is dropped.
            foreach (var slotId in slotIds)
            {
                // An empty slot here means a null bag; a zero-amount bag counts as occupied.
                if (IsSlotAvailable[slotId] && this[slotId] == null)
                {
                    slots[slotId] = stack.TakeUnique();
                    slots[slotId].Inventory = this;
                    break;
                }
            }
        }
    }

    public void FastSave(Newtonsoft.Json.JsonWriter writer, Newtonsoft.Json.JsonSerializer ser)
    {
        var iconv = new ItemBagJsonConverter();

        writer.WriteStartObject();
        writer.WritePropertyName("$type");
        // Type name in Json.NET's "Type, Assembly" form, followed by the slots array.
        writer.WriteValue("PlayerShipSlotInventory, " + typeof(PlayerShipSlotInventory).Assembly.GetName().Name);
        writer.WritePropertyName("slots");
        writer.WriteStartArray();
        for (int i = 0; i < slots.Length; i++)
        {
            // Empty slots are written as null so array positions keep their slot indices.
            if (slots[i] == null)
                writer.WriteNull();
            else
            {
                iconv.WriteJson(writer, slots[i], ser);
            }
        }

        writer.WriteEndArray();
        writer.WriteEndObject();
    }

    public void FastLoad(Newtonsoft.Json.JsonReader reader, Newtonsoft.Json.JsonSerializer ser)
    {
        // Unsupported; calling it always throws.
        throw new NotSupportedException();
    }
}
