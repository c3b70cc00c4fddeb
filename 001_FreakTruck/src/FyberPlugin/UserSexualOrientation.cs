/*
 * Lists orientation options, with unknown placed last at value three.
 */
namespace FyberPlugin
{
    public enum UserSexualOrientation
    {
        straight,
        bisexual,
        gay,
        unknown
    }
}
