/*
 * Lists the bonus kinds, from nitro and shell up to kit boxes.
 */
namespace FreakTruck.Base
{
    public enum BonusType
    {
        Nitro,
        Shell,
        Snail,
        Warp,
        Shrink,
        Grow,
        Nuke,
        X2Money,
        SimpleKitBox,
        MetalKitBox,
    }
}
