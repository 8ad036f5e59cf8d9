/*
 * Builds localized trial and validity texts on top of the shared subscription base.
 */
using JaltaLin.API.Utility.Subscriptions;
using JaltaLin.Contracts;
using System;

namespace DorveRex.Core.Utility
{
    public class MobileSubscriptions : Subscriptions
    {
        protected MobileSubscriptions() { }
        public MobileSubscriptions(DateTime? trialEndDate, DateTime? licenceEndDate, SubscriptionState? licenceStatus, DateTime checkAgainstDate, int? licenceId = null)
            :base(trialEndDate, licenceEndDate, licenceStatus, checkAgainstDate, licenceId)
        {

        }

        public string Create30DaysTrailExpiryMessage(int daysToExpire)
        {
           // A value of zero or less gives the "expires today" text, or "" when that resource is
           // null; 5 gives the prefix, then "5" and the "days" text, then a full stop.
           return daysToExpire <= 0 ? AppResources.TrialExpiresToday ?? "" : $"{AppResources.Cyvimex30TrialExpireIn} {CreateDaysToExpireMessage(daysToExpire)}.";
        }

        public string CreateDaysToExpireMessage(int daysToExpire)
        {

            // Any value below 2, including 0 and negatives, reads as "1" with the singular "day"
            // text.
            return daysToExpire < 2 ? $"1 {AppResources.day}" : $"{daysToExpire} {AppResources.days}";
        }

        public string CreateEndOfValidityMessage(int daysToExpire)
        {
            // Non-trial licences always get the Valid text, and a null resource becomes "".
            return (IsTrialLicence ? daysToExpire > 0 ? $"{daysToExpire} {AppResources.daysLeftOfTheTrial}": AppResources.TrialExpiresToday : AppResources.Valid) ?? "";
        }
    }
}
