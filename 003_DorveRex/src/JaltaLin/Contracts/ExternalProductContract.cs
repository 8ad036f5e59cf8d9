/*
 * Pairs a set of external product identifiers with a numeric licence id.
 */
using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    public class ExternalProductContract
    {
        public IEnumerable<string> ProductIds { get; set; }
        public int LicenceId { get; set; }
    }
}
