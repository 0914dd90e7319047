/*
 * The enum is byte-backed, so a value occupies one byte, and the default value 0 is NoBatte.
 */
namespace netshared
{
    public enum BattleStateId : byte
    {
        NoBatte = 0,
        InBatte = 1
    }
}
