/*
 * A single-method contract for anything that can be asked to refresh its model.
 */
namespace DorveRex.Core
{
    public interface IModelRefresher
    {
        void RefreshModel();
    }
}
