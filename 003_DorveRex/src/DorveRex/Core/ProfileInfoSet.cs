/*
 * Reuses ProfileInfoSetContract unchanged as a local profile info set, adding no members.
 */
using JaltaLin.Contracts;
using DorveRex.Core;

namespace DorveRex.Core
{
    public class ProfileInfoSet : ProfileInfoSetContract
    {
    }
}
