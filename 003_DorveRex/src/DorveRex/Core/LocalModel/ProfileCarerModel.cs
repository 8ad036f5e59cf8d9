/*
 * Stores a carer's link to a profile as a local row, with write access and per-event email, SMS
 * and push notification flags. It converts to and from CarerContract. Modified and Deleted come
 * from IDeletableSynchronizable. Properties marked [Ignore] are not stored as table columns.
 * FillFromContract and ToContract still fill and read them through the reflective copy, so they
 * carry contract values in memory only.
 */
using System;
using JaltaLin.Contracts;
using SQLite;

namespace DorveRex.Core.LocalModel
{
    public class ProfileCarerModel : IDeletableSynchronizable
    {
        public string ProfileName { get; set; }

        /// <summary>
        /// With AutoIncrement, SQLite assigns this integer when the row is inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public Guid CarerId { get; set; }
        public Guid ProfileId { get; set; }
        public bool WriteAccess { get; set; }
        public bool Modified { get; set; }
        public bool Deleted { get; set; }
        public bool AllowVideo { get; set; }
        public bool AssistanceNeededNotifyEmail { get; set; }
        public bool AssistanceNeededNotifySMS { get; set; }
        public bool DisconnectedNotifyEmail { get; set; }
        public bool DisconnectedNotifySMS { get; set; }
        public bool EventMissedNotifyEmail { get; set; }
        public bool EventMissedNotifySMS { get; set; }
        public bool VisitNotifyEmail { get; set; }
        public bool VisitNotifySMS { get; set; }
        public bool JournalNotifyEmail { get; set; }
        public bool JournalNotifySMS { get; set; }
        public bool AssistanceNeededNotifyPush { get; set; }
        public bool DisconnectedNotifyPush { get; set; }
        public bool EventMissedNotifyPush { get; set; }
        public bool VisitNotifyPush { get; set; }
        public bool JournalNotifyPush { get; set; }
        public bool OrganizationUser { get; set; }

        [Ignore]
        public string Name { get; set; }
        [Ignore]
        public string VideoAccount { get; set; }
        [Ignore]
        public string Email { get; set; }
        [Ignore]
        public bool HasImage { get; set; }
        [Ignore]
        public string PhoneNumber { get; set; }
        [Ignore]
        public string PhoneNumberCountryCode { get; set; }

        [Ignore]
        public bool Registered { get; set; }
        [Ignore]
        public bool Guest { get; set; }
        [Ignore]
        public bool AccessLevelVisible { get; set; }
        [Ignore]
        public bool AccessLevelEditable { get; set; }
        [Ignore]
        public bool PrivateSettingsEditable { get; set; }
        [Ignore]
        public bool DeletionPermitted { get; set; }
        [Ignore]
        public bool NameEditable { get; set; }
        [Ignore]
        public bool IsSelfEditing { get; set; }
        [Ignore]
        public bool CanGuestBeInvited { get; set; }
        [Ignore]
        public bool CanBeReinvited { get; set; }

        [Ignore]
        public bool HasProperPermission { get; set; }

        /// <summary>
        /// This parameterless constructor satisfies the new() constraint of
        /// ModelHelper.CopySimpleProperties, which ToContract needs because it passes this instance
        /// as the source type.
        /// </summary>
        public ProfileCarerModel()
        {

        }

        public static ProfileCarerModel FromContract(CarerContract contract)
        {
            var result = new ProfileCarerModel();
            result.FillFromContract(contract);
            return result;
        }

        public void FillFromContract(CarerContract contract)
        {
            ModelHelper.CopySimpleProperties(contract, this);
            // ProfileId and CarerId are set after the copy, so they come from the contract even
            // where the reflective match would not pick them up.
            ProfileId = contract.ProfileId;
            CarerId = contract.CarerId;
        }

        public CarerContract ToContract()
        {
            var result = new CarerContract();
            ModelHelper.CopySimpleProperties(this, result);
            // CarerId is the only value set explicitly here; every other contract value, ProfileId
            // included, depends on the name-and-type match.
            result.CarerId = CarerId;
            return result;
        }

    }

}
