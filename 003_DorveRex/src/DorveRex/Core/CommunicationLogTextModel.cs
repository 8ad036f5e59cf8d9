/*
 * Reuses QuickTextContract unchanged as the communication log text model, adding nothing.
 */
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    public class CommunicationLogTextModel : QuickTextContract
    {
    }
}
