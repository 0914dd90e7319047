/*
 * Five command-line switch kinds: a simple switch, or a switch followed by a minus, a character,
 * or a limited or unlimited string.
 */
namespace SevenZip.CommandLineParser
{
    public enum SwitchType
    {
        Simple,
        PostMinus,
        LimitedPostString,
        UnLimitedPostString,
        PostChar
    }
}
