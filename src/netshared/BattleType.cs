/*
 * Lists battle kinds. DUEL is the only member, so it is also the default value.
 */
namespace netshared
{
    public enum BattleType
    {
        DUEL
    }
}
