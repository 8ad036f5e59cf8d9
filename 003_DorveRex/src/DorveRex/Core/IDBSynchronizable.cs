/*
 * Starts synchronization, or forces one through an awaitable ForceSync.
 */
using System.Threading.Tasks;

namespace DorveRex.Core
{
	public interface IDBSynchronizable
	{
		void StartSynchronization();

        Task ForceSync();
    }
}
