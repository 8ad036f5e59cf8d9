/*
 * Current device settings from the shared contract, with an error message text alongside them.
 */
using JaltaLin.Contracts;

namespace JaltaLin.API.Results
{
	public class CurrentDeviceSettingsResult : DeviceCurrentSettingsContract
	{
		public string ErrorMessage { get; set; }
	}
}
