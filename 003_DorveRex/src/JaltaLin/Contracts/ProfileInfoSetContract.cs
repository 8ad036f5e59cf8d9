/*
 * Groups the field definitions of one profile information set under an integer Id, with a name,
 * info type, version number and lock flag.
 */
using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    public class ProfileInfoSetContract
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public IEnumerable<ProfileInfoFieldContract> ProfileInfoFields { get; set; }
        public bool Locked { get; set; }
        public ProfileInfoType InfoType { get; set; }
        public int VersionNumber { get; set; }
    }
}
