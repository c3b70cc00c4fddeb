/*
 * Lists gender options, with male at zero and other placed last.
 */
namespace FyberPlugin
{
    public enum UserGender
    {
        male,
        female,
        other
    }
}
