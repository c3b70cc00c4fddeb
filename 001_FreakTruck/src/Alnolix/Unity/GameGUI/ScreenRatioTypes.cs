/*
 * Each value is width divided by height, scaled by one million and truncated; for example, 16/9
 * gives 1777777.
 */
using UnityEngine;

namespace Alnolix.Unity.GameGUI
{
    public enum ScreenRatioTypes
    {
        Ratio1x1    = 1000000,
        Ratio4x3    = 1333333,
        Ratio3x2    = 1500000,
        Ratio16x10  = 1600000,
        Ratio16x9   = 1777777,
        Ratio2x1    = 2000000
    }
}
