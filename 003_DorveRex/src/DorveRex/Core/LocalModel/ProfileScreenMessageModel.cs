/*
 * Links a screen message to a profile as a local row with its own Guid key and Modified and
 * Deleted flags. It converts to and from ProfileScreenMessageContract. The contract's ProfileId is
 * nullable while the local one is not, so that value is moved by hand.
 */
using System;
using JaltaLin.Contracts;
using SQLite;

namespace DorveRex.Core.LocalModel
{
    public class ProfileScreenMessageModel : IDeletableSynchronizable
    {
        public ProfileScreenMessageModel()
        {
            // A new instance gets a fresh key; the contract's Id may replace it during the
            // reflective copy if name and type match.
            Id = Guid.NewGuid();
        }

        public static ProfileScreenMessageModel FromContract(ProfileScreenMessageContract contract)
        {
            var result = new ProfileScreenMessageModel();
            result.FillFromContract(contract);
            return result;
        }

        public void FillFromContract(ProfileScreenMessageContract contract)
        {
            ModelHelper.CopySimpleProperties(contract, this);
            // The nullable contract ProfileId does not match this Guid in the reflective copy;
            // null leaves the current value.
            if (contract.ProfileId.HasValue)
            {
                ProfileId = contract.ProfileId.Value;
            }
        }

        public ProfileScreenMessageContract ToContract()
        {
            var result = new ProfileScreenMessageContract();
            ModelHelper.CopySimpleProperties(this, result);
            result.ProfileId = ProfileId;
            return result;
        }

        public bool Modified { get; set; }
        public bool Deleted { get; set; }
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid ScreenMessageId { get; set; }
        public Guid ProfileId { get; set; }
    }
}
