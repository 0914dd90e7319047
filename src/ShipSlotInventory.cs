/*
 * Abstract base for a ship's equipment, exposing each equipment kind and the installed items.
 * Subclasses decide how slots are stored, and the parameterless constructor leaves Ship null until
 * it is assigned.
 */
using System.Collections.Generic;
using Items;

public abstract class ShipSlotInventory : IInventory
{
    public ShipSlotInventory() { }

    public ShipSlotInventory(Ship ship)
    {
        Ship = ship;
    }

    public abstract Gun Turret { get; }

    public abstract AutoTurret AutoTurret { get; }

    public abstract Shield Shield { get; }

    public abstract Armor Armor { get; }

    public abstract Engine Engine { get; }

    public abstract FuelTank FuelTank { get; }
    public abstract HyperDrive HyperDrive { get;  }

    public abstract Launcher Launcher { get; }

    public abstract Drone Drone { get; }

    public abstract IEnumerable<Item> Items { get;  }

    public Ship Ship { get; set; }
}
