using System;

/// <summary>
/// Properties of an item type, tested with ItemType.HaveFlag.
/// </summary>
[Flags]
public enum ItemFlags
{
    None = 0,
    Purchasable = 1
}
