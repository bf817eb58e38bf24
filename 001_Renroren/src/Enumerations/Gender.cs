/*
 * A customer's gender; Unknown is zero, so it is the default.
 */
namespace Renroren.Enumerations
{
    public enum Gender
    {
        Unknown,
        Male,
        Female
    }
}
