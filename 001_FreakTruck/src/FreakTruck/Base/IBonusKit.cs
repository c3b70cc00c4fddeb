/*
 * Enumerates gold kit cell outcomes from Fail to Best, and kit grades starting at None.
 */
namespace FreakTruck.Base
{
    public enum GoldBonusKitCellType
    {
        Fail,
        Simple,
        Medium,
        Good,
        Best,
    }

    public enum BonusKitType
    {
        None,
        Simple,
        Metal,
        Gold,
        Diamond,
    }
}
