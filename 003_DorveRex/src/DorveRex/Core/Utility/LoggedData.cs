/*
 * Holds the fields of one log entry and turns them into a string dictionary of custom properties
 * for an analytics event.
 */
using System.Collections.Generic;
using JaltaLin.Contracts;

namespace DorveRex.Core.Utility
{
    public class LoggedData
	{
		public string ConferenceId { get; set; }

		public string VideoAccount { get; set; }

		public string Code { get; set; }

		public string RemoteVideoAccount { get; set; }

		public string Message { get; set; }

		public LogLevel LogLevel { get; set; }

		public string AppInstallationId;

		public string CurrentUserId { get; set; }

		/// <summary>
		/// Only non-empty strings become entries, so null or "" fields are left out, while LogLevel
		/// is added every time as its enum name, for example "Error".
		/// </summary>
		public IDictionary<string, string> ToCustomProperties()
		{
			var result = new Dictionary<string, string>();

			if (!string.IsNullOrEmpty(ConferenceId)) result.Add("ConferenceId", ConferenceId);

			if (!string.IsNullOrEmpty(VideoAccount)) result.Add("VideoAccount", VideoAccount);

			if (!string.IsNullOrEmpty(Code)) result.Add("Code", Code);

			if (!string.IsNullOrEmpty(Message)) result.Add("Message", Message);

            if (!string.IsNullOrEmpty(RemoteVideoAccount)) result.Add("RemoteVideoAccount", RemoteVideoAccount);

            if (!string.IsNullOrEmpty(AppInstallationId)) result.Add("AppInstallationId", AppInstallationId);

            if (!string.IsNullOrEmpty(CurrentUserId)) result.Add("CurrentUserId", CurrentUserId);

            result.Add("LogLevel", LogLevel.ToString());

			return result;
		}
	}
}
