/*
 * Bit flags naming kinds of registry change; values combine by OR.
 */
using System;

namespace RegistryUtils
{
    [Flags]
    public enum RegChangeNotifyFilter
    {
        Key = 1,
        Attribute = 2,
        Value = 4,
        Security = 8
    }
}
