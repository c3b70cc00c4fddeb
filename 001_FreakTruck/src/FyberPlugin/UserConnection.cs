/*
 * Lists connection kinds, with lowercase names that use underscores, such as three_g.
 */
namespace FyberPlugin
{
    public enum UserConnection
    {
        wifi, three_g
    }
}
