/*
 * An info card snapshot extended with a system start time and the modifying organization user,
 * both by id and by name.
 */
using System;

namespace JaltaLin.Contracts
{
    public class InfoCardHistoryContract : InfoCardContract
    {
        public DateTime SysStartTime { get; set; }
        public Guid? ModifiedByOrganizationUserId { get; set; }
        public string ModifiedByOrganizationUser { get; set; }
    }
}
