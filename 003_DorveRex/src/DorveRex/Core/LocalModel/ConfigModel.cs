/*
 * Local SQLite row of settings and sync bookkeeping: config and gallery versions, modification
 * flags, the last sync time, the database version, the own profile, the language and device-lock
 * options. SQLite generates the Id on insert, so the constructor sets nothing.
 */
using System;
using SQLite;
using JaltaLin.Contracts;

namespace DorveRex.Core.LocalModel
{
    public class ConfigModel
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        public int UserConfigVersion { get; set; }
        public int OrganizationGalleryImageVersion { get; set; }
        public bool ProfilesModified { get; set; }
        public bool UserConfigModified { get; set; }
        public bool DataModified { get; set; }
        public DateTime? LastSynced { get; set; }
        public int DbVersion { get; set; }
        public Guid? OwnProfileId { get; set; }
        public string PreferredLanguage { get; set; }
        public bool AskedForSettingPINDevice { get; set; }
        public DeviceLockTimeout? AccessLockTimeout { get; set; }
        public bool LockWhenTheDeviceIsLockedByUser { get; set; }

        public ConfigModel()
        {
        } 
    }
}
