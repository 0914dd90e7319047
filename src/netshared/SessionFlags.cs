/*
 * Session bit flags. Only Robust, bit 0x1, is defined, and 0 means no flags are set.
 */
namespace netshared
{
    using System;

    [Flags]
    public enum SessionFlags
    {
        Robust = 0x00000001
    }
}
