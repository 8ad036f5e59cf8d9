/*
 * Maintains one SignalR hub connection through which the server can read the device's settings and
 * change its brightness and volumes. Connect builds the connection and proxy on first use and
 * registers the server command handlers before starting. It announces the device with a
 * DeviceConnected call, either right away if already connected or from the state-change handler
 * once the connection comes up. Incoming commands go to the IDeviceSettingsCommandExecutor
 * captured when the proxy was created. DisconnectFromHub stops and discards both objects so the
 * next Connect rebuilds them, and SignalHubConnectedSince is set while connected and cleared on
 * disconnect.
 */
using DorveRex.Core.Interfaces;
using Microsoft.AspNet.SignalR.Client;
using System;
using System.Threading;
using System.Threading.Tasks;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core.Utility
{
    public class DeviceHubConnectionHandler : IDeviceHubConnectionHandler
    {

	    private HubConnection hubConnection = null;
        private IHubProxy hubProxy = null;

        /// <summary>
        /// Shared instance handed out by CreateInstance; with the private constructor this is the
        /// only way to obtain one.
        /// </summary>
        private static IDeviceHubConnectionHandler instance = null;

        /// <summary>
        /// Set only when the proxy is created, so a later Connect with a different executor does
        /// not replace it until a disconnect resets the proxy.
        /// </summary>
        IDeviceSettingsCommandExecutor commandExecutor;

        /// <summary>
        /// Recorded on each Connect and read in the state-change handler to find the login to
        /// announce; Connect sets it before any connection exists.
        /// </summary>
        Guid? toUserId;

        /// <summary>
        /// 0 when no Connect is running, 1 while one holds the guard.
        /// </summary>
        private volatile int connectingToHub = 0;

        public static IDeviceHubConnectionHandler CreateInstance()
        {
            if (instance == null)
            {
                instance = new DeviceHubConnectionHandler();
            }

            return instance;
        }

        private DeviceHubConnectionHandler() { }

        public async Task Connect(IDeviceSettingsCommandExecutor commandExecutor, Guid toUserId)
        {
            // A Connect arriving while another is in progress returns at once without waiting; the
            // using block releases the flag even when an exception escapes.
            var guard = GuardConnectionToHub();
            if (guard == null)
                return;

            using (guard)
            {
                try
                {
                    this.toUserId = toUserId;

                    var user = Configuration.Current.GetUserLogin(toUserId);

                    // Connect only once
                    if (hubConnection == null)
                    {
                        hubConnection = new HubConnection(Configuration.Current.APIPath);

                        // The bearer token is read only when the connection is built, so a new
                        // token takes effect only after a disconnect and reconnect.
                        hubConnection.Headers.Add(new System.Collections.Generic.KeyValuePair<string, string>("Authorization", "Bearer " + user?.AuthorizationAccessToken));

                        hubConnection.Closed += HubConnection_Closed;
                        hubConnection.Error += HubConnection_Error;
                        hubConnection.ConnectionSlow += HubConnection_ConnectionSlow;
                        hubConnection.Received += HubConnection_Received;
                        hubConnection.StateChanged += HubConnection_StateChanged;
                    }


                    // Create hub proxy only once
                    if (hubProxy == null)
                    {
                        hubProxy = hubConnection.CreateHubProxy(JaltaLin.Contracts.DeviceSettingshubConstants.HubName);

                        this.commandExecutor = commandExecutor;

                        RegisterForServerEvents(hubProxy);
                    }

                    // Connect only if not already connected
                    if (hubConnection.State == ConnectionState.Disconnected)
                    {
                        // Start brings the connection up and HubConnection_StateChanged then sets
                        // the timestamp and sends DeviceConnected; an already connected hub is
                        // re-announced in the branch below, and any other state does nothing.
                        await hubConnection.Start();
                    }
                    else if (hubConnection.State == ConnectionState.Connected)
                    {
                        Configuration.Current.SignalHubConnectedSince = DateTime.Now;

                        //Notify user things o connected
                        await hubProxy.Invoke("DeviceConnected", new JaltaLin.Contracts.DeviceConnectedSignalContract()
                        {
                            AppInstallationId = Configuration.Current.AppInstallationId,
                            ProfileId = user?.DisplayProfileId,
                            UserId = user?.UserId.ToString()
                        });
                    }
                }
                catch (Exception exp)
                {
                    Logger.Current.CreateSubLogger().LogError($"SignalrHub connection error: " + exp.Message);
                    // Tearing down on any failure lets the next Connect start from scratch.
                    DisconnectFromHub();
                }
            }
        }

        private void RegisterForServerEvents(IHubProxy hubProxy)
        {
            // DISCONNECT
            hubProxy.On("disconnect", () =>
            {
                Disconnect();
            });

            // GET CURRENT SETTINGS
            hubProxy.On(JaltaLin.Contracts.DeviceSettingshubConstants.HubGetCurrentSettingsCommand, () =>
            {
                var d = Dependentor.Platform.GlobalInstance;

                // Settings are gathered on the main thread; the empty ContinueWith observes the
                // send's outcome and does nothing with it.
                d.BeginInvokeOnMainThread(() =>
                {
                    var result = commandExecutor?.GetDeviceSettings() ?? new JaltaLin.API.Results.CurrentDeviceSettingsResult();

                    hubProxy.Invoke("CurrentDeviceSettings", result)
                    .ContinueWith((t) => { }).ConfigureAwait(false);
                });
            });

            // SET BRIGHTNESS
            hubProxy.On<string, int>(JaltaLin.Contracts.DeviceSettingshubConstants.HubSetBrightnessCommand, (senderId, brightness) =>
            {
                // The sender id is ignored, as is the executor's success flag.
                commandExecutor?.SetScreenBrightness(brightness);
            });

            // SET RINGVOLUME
            hubProxy.On<string, int>(JaltaLin.Contracts.DeviceSettingshubConstants.HubSetRingVolumeCommand, (senderId, ringVolume) =>
            {
                commandExecutor?.SetRingVolume(ringVolume);
            });

            // SET VOICEVOLUME
            hubProxy.On<string, int>(JaltaLin.Contracts.DeviceSettingshubConstants.HubSetVoiceVolumeCommand, (senderId, voiceVolume) =>
            {
                commandExecutor?.SetVoiceVolume(voiceVolume);
            });
        }

        public void Disconnect()
        {
            DisconnectFromHub();
        }

        private void DisconnectFromHub()
        {
            try
            {
                if (hubConnection != null)
                {
                    // Both references are dropped after Stop and Dispose so Connect rebuilds
                    // connection, proxy and handlers; the finally clears the connected timestamp
                    // even if stopping fails.
                    hubConnection?.Stop();

                    hubConnection?.Dispose();

                    hubConnection = null;
                    hubProxy = null;
                }
            }
            catch (Exception exp)
            {
                Logger.Current.CreateSubLogger().LogError("SignalrHub disconnection error: " + exp.Message);
            }
            finally
            {
                Configuration.Current.SignalHubConnectedSince = null;
            }
        }

        private IDisposable GuardConnectionToHub()
        {
            // Atomically moves the flag from 0 to 1; only the caller that made that change gets a
            // guard, whose Dispose sets it back to 0.
            if (Interlocked.CompareExchange(ref connectingToHub, 1, 0) == 0)
            {
                return new ConnectGuard(() => connectingToHub = 0);
            }
            else
            {
                return null;
            }
        }

        class ConnectGuard : IDisposable
        {
            private readonly Action action;

            public ConnectGuard(Action action)
            {
                this.action = action;
            }

            public void Dispose()
            {
                action();
            }
        }

        private void HubConnection_StateChanged(StateChange obj)
        {
            var logger = Logger.Current.CreateSubLogger();

            if (obj.NewState == ConnectionState.Connected)
            {
                Configuration.Current.SignalHubConnectedSince = DateTime.Now;
                var u = Configuration.Current.GetUserLogin(toUserId.Value);
                logger.LogInfo($"SignalrHub connected, profId: {u?.DisplayProfileId}");

                // The announcement is sent only when a login exists for the recorded user; its
                // send result is discarded.
                if (u != null)
                {
                    hubProxy?.Invoke("DeviceConnected", new JaltaLin.Contracts.DeviceConnectedSignalContract()
                    {
                        AppInstallationId = Configuration.Current.AppInstallationId,
                        ProfileId = u?.DisplayProfileId,
                        UserId = u?.UserId.ToString(),
                    }).ContinueWith((t) => { }).ConfigureAwait(false);
                }
            }
            else if (obj.NewState == ConnectionState.Disconnected)
            {
                logger.LogInfo("SignalrHub disconnected");
            }
        }

        private void HubConnection_Received(string obj)
        {
        }

        private void HubConnection_ConnectionSlow()
        {
        }

        private void HubConnection_Error(Exception obj)
        {
        }

        private void HubConnection_Closed()
        {
        }
    }
}
