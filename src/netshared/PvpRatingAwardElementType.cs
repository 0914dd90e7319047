/*
 * Byte-backed award kinds numbered 0 to 3. Item is the default value.
 */
namespace netshared
{
    public enum PvpRatingAwardElementType : byte
    {
        Item = 0,
        Credits = 1,
        Reals = 2,
        Exp = 3
    }
}
