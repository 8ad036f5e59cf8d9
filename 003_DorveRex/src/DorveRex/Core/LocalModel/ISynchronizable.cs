/*
 * Marks a local model with a settable Modified flag.
 */
namespace DorveRex.Core.LocalModel
{
    public interface ISynchronizable
    {
        bool Modified { get; set; }
    }
}
