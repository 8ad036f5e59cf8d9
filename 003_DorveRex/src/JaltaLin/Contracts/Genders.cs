/*
 * Other is zero, Male is one and Female is two, so the default is Other.
 */
namespace JaltaLin.Contracts
{
    public enum Genders
    {
        Other,
        Male,
        Female
    }
}
