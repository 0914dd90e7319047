/*
 * Battle outcomes. WON is 0, so a value that was never set reads as WON.
 */
namespace netshared
{
    public enum PvpArenaBattleResultStatus
    {
        WON = 0,
        LOST = 1,
        DRAW = 2,
        CANCELED = 3
    }
}
