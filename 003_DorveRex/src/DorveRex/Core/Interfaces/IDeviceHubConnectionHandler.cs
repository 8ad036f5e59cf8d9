/*
 * Connects asynchronously to a target user id with a settings command executor, and disconnects
 * synchronously.
 */
using System;
using System.Threading.Tasks;

namespace DorveRex.Core.Interfaces
{
    public interface IDeviceHubConnectionHandler
    {
        Task Connect(IDeviceSettingsCommandExecutor commandExecutor, Guid toUserId);
        void Disconnect();
    }
}
