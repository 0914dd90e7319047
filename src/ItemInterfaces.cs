/*
 * Declares the item container contracts: an inventory of items, a bag holding an amount of one
 * base item, stack and unique variants of that bag, item factories, ship slot counts and a
 * cargo-giving hook for event tasks. A bag can become unique or turn into a stack, and each
 * variant repackages into its own kind.
 */
using System;
using System.Collections.Generic;

public interface IInventory
{
    IEnumerable<Item> Items { get; }
}

public interface IItemBag
{
    int UID { get; set; }
    Item BaseItem { get; }
    int Amount { get; }
    void Remove(int n);
    CommonContext Context { get; }
    IInventory Inventory { get; set; }
    IUniqueItemBag TakeUnique();
    IItemStack ConvertToStack();
}

/// <summary>
/// Extends IEquatable over the factory interface itself, so factories are compared with each other,
/// not with the items they produce.
/// </summary>
public interface IItemFactory<T> : IEquatable<IItemFactory<T>>
{
    T Produce();
}

public interface IItemStack : IItemBag
{
    void Grow(int amount);
    IItemStack Repackage();
    IItemStack Split(int amount);
}

public interface IUniqueItemBag : IItemBag
{
    IUniqueItemBag Repackage();
}

public interface IHasShipSlotInfo
{
    bool HasTurretSlot { get; }
    int NumArtifactSlots { get; }
    int NumAuxEquipSlots { get; }
}

internal interface IGivesCargo
{
    Events.TaskStaticInfos.DialogTrait GiveCargoDialogueTrait { get; }
    Events.TaskStaticInfos.GoToObjectTrait GiveCargoObjectTrait { get; }
    void GiveItems(Events.TaskProgress tp);
    bool IsAlreadyGiven(Events.TaskProgress tp);
}
