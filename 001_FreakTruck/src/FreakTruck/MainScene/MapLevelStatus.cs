/*
 * Lists level states on the map: disabled, current, or a star count from zero to three.
 */
namespace FreakTruck.MainScene
{
    public enum MapLevelStatus
    {
        Disable,
        Current,
        Stars0,
        Stars1,
        Stars2,
        Stars3,
    }
}
