namespace JaltaLin.Contracts
{
    /// <summary>
    /// One carer of a profile with what the current user may see and change about them.
    /// </summary>
    public class CarerPermissionsContract : CarerContract
    {
        public bool AccessLevelVisible { get; set; }
        public bool AccessLevelEditable { get; set; }
        public bool PrivateSettingsEditable { get; set; }
        public bool DeletionPermitted { get; set; }
        public bool NameEditable { get; set; }
        public bool IsSelfEditing { get; set; }
        public bool CanGuestBeInvited { get; set; }
        public bool CanBeReinvited { get; set; }
        public bool HasProperPermission { get; set; }
    }
}
