/*
 * Adds four permission flags, program ids and device settings to a profile that already carries
 * locations.
 */
using System;
using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    public class ProfileWithPermissionsContract : ProfileWithLocationsContract
    {
        public bool WriteCalendarPermission { get; set; }
        public bool WriteNotesPermission { get; set; }
        public bool ModifyEventStatusPermission { get; set; }
        public bool ReadPresencePermission { get; set; }

        /// <summary>
        /// Not initialized, so it is null until set, unlike the inherited location lists.
        /// </summary>
        public List<Guid> ProgramIds { get; set; }
        public DeviceSettingsContract DeviceSettings { get; set; }
    }
}
