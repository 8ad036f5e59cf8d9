/*
 * None is explicitly zero, and the two galleries follow as 1 and 2.
 */
namespace JaltaLin.Contracts
{
    public enum EventActions
    {
        None = 0,
        ProfileGallery,
        OrganizationGallery
    }
}
