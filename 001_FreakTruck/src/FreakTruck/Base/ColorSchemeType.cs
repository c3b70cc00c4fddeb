/*
 * Bit-flag colors start at bit 1, and the schemes combine two colors each; for example, RedScheme
 * is Red 2 plus Yellow 16, giving 18.
 */
using System;

namespace FreakTruck.Base
{
    [Flags]
    public enum ColorSchemeType : int
    {
        Red = 1 << 1,
        Green = 1 << 2,
        Blue = 1 << 3,
        Yellow = 1 << 4,
        Purpure = 1 << 5,
        White = 1 << 6,

        RedScheme = Red | Yellow,
        BlueScheme = Blue | Purpure,
        WhiteScheme = White | Blue,
    }
}
