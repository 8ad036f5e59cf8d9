/*
 * Uses EventInfoContract unchanged as a local model type, adding no members.
 */
using JaltaLin.Contracts;
using SQLite;

namespace DorveRex.Core.LocalModel
{
    public class OrganizationEventInfoModel : EventInfoContract
    {
    }
}
