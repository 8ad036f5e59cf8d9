/*
 * Handles push notifications that carry the command payload type. The JSON contents become a
 * CommandContract, and a hub-connect command starts a device hub connection for that user through
 * the injected command executor. Any other command is only traced.
 */
using DorveRex.Core;
using DorveRex.Core.Interfaces;
using DorveRex.Core.Utility;
using JaltaLin.API.Contracts;
using JaltaLin.Contracts;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Diagnostics;

namespace DorveRex.Droid
{
	public class CommandsCallback : IPushNotificationCallback
	{
		private readonly IDeviceSettingsCommandExecutor commandExecutor;

		public PushNotificationPayload Payload => PushNotificationPayload.command;

		public CommandsCallback(IDeviceSettingsCommandExecutor commandExecutor)
		{
			this.commandExecutor = commandExecutor;

		}

		public Action<IPushNotification> Callback => (notification) =>
		{
			var command = JsonConvert.DeserializeObject<CommandContract>(notification.Contents);
			Trace.WriteLine("Received command:  " + command.Command);
			// The command runs only when a stored login matches both its user and its display
			// profile, and only for the hub-connect command; otherwise nothing happens.
			if (Configuration.Current.GetUserLogins().Any(u => u.DisplayProfileId == command.ProfileId && u.UserId == command.UserId) &&
				command.Command == DeviceSettingshubConstants.HubConnectCommand)
			{
				var result = DeviceHubConnectionHandler.CreateInstance().Connect(commandExecutor, command.UserId).ContinueWith(t =>
				{
				}).ConfigureAwait(false);
			}
		};
	}
}
