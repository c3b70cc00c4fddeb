/*
 * Lists education levels, with other first at zero and none second at one.
 */
namespace FyberPlugin
{
    public enum UserEducation
    {
        other,
        none,
        high_school,
        in_college,
        some_college,
        associates,
        bachelors,
        masters,
        doctorate
    }
}
