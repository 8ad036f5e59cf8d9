/*
 * Holds the limits and feature flags of a licence as a table row, filled from a LicenceContract
 * through ModelHelper.CopySimpleProperties. The integer Id is a primary key without AutoIncrement,
 * so its value has to come from the contract or the caller. Only the internal FromContract and the
 * public FillFromContract exist; there is no conversion back to a contract.
 */
using JaltaLin.Contracts;
using SQLite;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class LicenceModel
    {
        public LicenceModel()
        {
        }

        [PrimaryKey]
        public int Id { get; set; }

        public string Name { get; set; }

        public int SMSMonthlyLimit { get; set; }

        public bool SMSUnlimited { get; set; }

        public int VideoCallsLimit { get; set; }

        public bool VideoCallsUnlimited { get; set; }

        /// <summary>
        /// PhotosLimit is the only limit here with no matching Unlimited flag beside it.
        /// </summary>
        public int PhotosLimit { get; set; }

        public int CarersLimit { get; set; }

        public bool CarersUnlimited { get; set; }

        public double PriceInEuro { get; set; }

        public bool GroupedEvents { get; set; }

        public bool InfoCards { get; set; }

        public bool HasGuestbook { get; set; }

        public bool HasGames { get; set; }

        public bool HasStreams { get; set; }

        public bool HasEventDisplayOptions { get; set; }

        public bool HasEventsSharing { get; set; }

        public bool HasCarerChangesEventsStatus { get; set; }

        public bool HasWeather { get; set; }

        public bool ActiveLicence { get; set; }

        public bool UnlimitedNumberOfProfiles { get; set; }

        public void FillFromContract(LicenceContract contract)
        {
            ModelHelper.CopySimpleProperties(contract, this);
        }

        internal static LicenceModel FromContract(LicenceContract licence)
        {
            var model = new LicenceModel();
            model.FillFromContract(licence);
            return model;
        }
    }
}
