/*
 * Uses OrganizationUserContract unchanged as a local model type, adding no members.
 */
using JaltaLin.Contracts;

namespace DorveRex.Core.LocalModel
{
    public class OrganizationUserModel : OrganizationUserContract
    {
    }
}
