/*
 * Lists marital status options with lowercase names, with single first at zero.
 */
namespace FyberPlugin
{
    public enum UserMaritalStatus
    {
        single,
        relationship,
        married,
        divorced,
        engaged
    }
}
