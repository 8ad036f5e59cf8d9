/*
 * Adds a settable Deleted flag to the Modified flag from ISynchronizable.
 */
namespace DorveRex.Core.LocalModel
{
    public interface IDeletableSynchronizable : ISynchronizable
    {
        bool Deleted { get; set; }
    }
}
