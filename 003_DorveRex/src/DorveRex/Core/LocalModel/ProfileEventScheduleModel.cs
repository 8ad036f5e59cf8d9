/*
 * Links an event schedule to a profile as a local row with its own Guid key, and converts it to
 * and from ProfileEventScheduleContract. The contract's ProfileId is nullable while the local one
 * is not, so that value is moved by hand.
 */
using JaltaLin.Contracts;
using SQLite;
using System;

namespace DorveRex.Core.LocalModel
{
    public class ProfileEventScheduleModel
    {
        public ProfileEventScheduleModel()
        {
            // Each new instance gets a fresh key; FillFromContract's copy may replace it when the
            // contract has an Id of the same name and type.
            Id = Guid.NewGuid();
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        /// <summary>
        /// The index is not unique, so many rows may share one EventScheduleId.
        /// </summary>
        [Indexed(Unique = false)]
        public Guid EventScheduleId { get; set; }
        public Guid ProfileId { get; set; }

        public static ProfileEventScheduleModel FromContract(ProfileEventScheduleContract contract)
        {
            var result = new ProfileEventScheduleModel();
            result.FillFromContract(contract);
            return result;
        }

        public void FillFromContract(ProfileEventScheduleContract contract)
        {
            ModelHelper.CopySimpleProperties(contract, this);
            // Guid? on the contract and Guid here do not match in the reflective copy; a null
            // ProfileId leaves the current value, which is Guid.Empty on a new instance.
            if (contract.ProfileId.HasValue)
            {
                ProfileId = contract.ProfileId.Value;
            }
        }

        public ProfileEventScheduleContract ToContract()
        {
            var result = new ProfileEventScheduleContract();
            ModelHelper.CopySimpleProperties(this, result);
            result.ProfileId = ProfileId;
            return result;
        }
    }
}
