/*
 * Describes items that expose a damage range and a single average total damage figure.
 */
namespace Items
{
    interface IHasDamage
    {
        RandomRange Damage { get; }

        float AverageTotalDamage { get; }
    }
}
