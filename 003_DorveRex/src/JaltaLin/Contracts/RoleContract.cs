/*
 * A role with a string id, an integer priority and a virtual, initially null list of permission
 * strings.
 */
using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    public class RoleContract
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public int Priority { get; set; }

        public virtual List<string> Permissions { get; set; }
    }
}
