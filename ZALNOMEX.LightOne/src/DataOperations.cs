/*
 * Combinable operation flags; All is 1+2+4+8, every operation.
 */
using System;

namespace ZALNOMEX.LightOne
{
    [Flags]
    public enum DataOperations
    {
        Insert = 1,
        Update = 2,
        Delete = 4,
        Select = 8,
        All = 15
    }
}
