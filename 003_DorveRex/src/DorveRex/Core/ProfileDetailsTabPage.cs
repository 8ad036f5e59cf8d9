/*
 * Three profile detail tabs, numbered 0 to 2 in declaration order.
 */
namespace DorveRex.Core
{
    public enum ProfileDetailsTabPage
    {
        Messages,
        History,
        ProfileSettings
    }
}
