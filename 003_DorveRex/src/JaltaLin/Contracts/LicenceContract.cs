/*
 * Describes a licence plan: numeric limits, some with an unlimited flag beside them, feature
 * switches, a euro price, store product ids, per-language PayPal price and currency strings, and
 * its licence products.
 */
using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    public class LicenceContract
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// SMSMonthlyLimit, VideoCallsLimit and CarersLimit each have an Unlimited flag beside
        /// them; PhotosLimit has none and carries only the number.
        /// </summary>
        public int SMSMonthlyLimit { get; set; }
        public bool SMSUnlimited { get; set; }
        public int VideoCallsLimit { get; set; }
        public bool VideoCallsUnlimited { get; set; }
        public int PhotosLimit { get; set; }
        public int CarersLimit { get; set; }
        public bool CarersUnlimited { get; set; }
        public bool GroupedEvents { get; set; }
        public bool InfoCards { get; set; }
        public bool HasGuestbook { get; set; }
        public bool HasGames { get; set; }
        public bool HasStreams { get; set; }
        public bool HasEventDisplayOptions { get; set; }
        public bool HasEventsSharing { get; set; }
        public bool HasCarerChangesEventsStatus { get; set; }
        public bool ActiveLicence { get; set; }
        public double PriceInEuro { get; set; }
        public bool UnlimitedNumberOfProfiles { get; set; }
        public string ZohoProductId { get; set; }
        public string AndroidProductId { get; set; }
        public string IOSProductId { get; set; }
        public bool HasCommunicationLog { get; set; }
        public bool HasWeather { get; set; }

        /// <summary>
        /// Prices are strings kept per suffix Pl, Is and En, and each is paired with a currency
        /// string of the same suffix.
        /// </summary>
        public string PaypalPricePl { get; set; }
        public string PaypalPriceIs { get; set; }
        public string PaypalPriceEn { get; set; }

        public string PaypalCurrencyPl { get; set; }
        public string PaypalCurrencyIs { get; set; }
        public string PaypalCurrencyEn { get; set; }
        public List<LicenceProductContract> LicenceProducts { get; set; }
    }
}
