/*
 * Local model type for the user device configuration contract, adding no members.
 */
using JaltaLin.API.Contracts;

namespace DorveRex.Core.LocalModel
{
    public class UserDeviceConfig : UserDeviceConfigContract
    {
    }
}
