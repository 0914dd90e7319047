namespace netshared
{
    /// <summary>
    /// Byte-backed; OT_NIL is 0, so an unset field means no type.
    /// </summary>
    public enum ObjectType : byte
    {
        OT_NIL         = 0,
        OT_PLAYER      = 1,
        OT_SERVICE     = 2,
    }
}
