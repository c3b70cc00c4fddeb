/*
 * Lists ethnicity categories with lowercase names, with other placed last.
 */
namespace FyberPlugin
{
    public enum UserEthnicity
    {
        asian,
        black,
        hispanic,
        indian,
        middle_eastern,
        native_american,
        pacific_islander,
        white,
        other
    }
}
