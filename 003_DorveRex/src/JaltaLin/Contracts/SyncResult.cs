/*
 * Pairs a result version number with a sequence of items of type parameter C.
 */
using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    public class SyncResult<C>
    {
        public int resultVersion { get; set; }
        public IEnumerable<C> items { get; set; }
    }
}
