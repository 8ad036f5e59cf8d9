/*
 * Derives a subscription's licence status from a trial end date, a licence end date, a stored
 * state and a reference date, all fixed at construction. The constructor classifies the
 * subscription once as trial, free or in grace period. The other properties compute expiry and the
 * days left against the same reference date each time they are read.
 */
using JaltaLin.Contracts;
using System;

namespace JaltaLin.API.Utility.Subscriptions
{
    public class Subscriptions
    {
        private readonly DateTime? trialEndDate;
        private readonly DateTime? licenceEndDate;
        private readonly DateTime checkAgainstDate;

        protected Subscriptions() { }

        public Subscriptions(DateTime? trialEndDate, DateTime? licenceEndDate, SubscriptionState? subState, DateTime checkAgainstDate, int? licenceId = null)
        {
            this.trialEndDate = trialEndDate;
            this.licenceEndDate = licenceEndDate;
            this.SubscriptionState = subState;
            this.checkAgainstDate = checkAgainstDate;

            // A trial is any trial date without a licence date; when both dates are set, the
            // licence date wins and this stays false.
            this.IsTrialLicence = trialEndDate.HasValue && !licenceEndDate.HasValue;
            // Free needs a licence id with neither date set, so free and trial can never both be
            // true.
            this.IsFreeLicence = licenceId.HasValue && !licenceEndDate.HasValue && !trialEndDate.HasValue;
            // A null licenceEndDate makes the lifted comparison false, so the grace period needs a
            // real end date after the reference date as well as the InGracePeriod state.
            this.IsInGracePeriod = !this.IsFreeLicence && !this.IsTrialLicence && licenceEndDate > checkAgainstDate && subState == JaltaLin.Contracts.SubscriptionState.InGracePeriod;
        }

        public bool IsTrialLicence { get; private set; }

        public bool IsFreeLicence { get; private set; }

        public bool IsInGracePeriod { get; private set; }

        public DateTime? LicenceEndDate => this.IsTrialLicence ? this.trialEndDate : this.licenceEndDate;

        public SubscriptionState? SubscriptionState { get; private set; }

        public bool IsPaymentPendingState => this.SubscriptionState == JaltaLin.Contracts.SubscriptionState.OnHoldPendingPayment || this.SubscriptionState == JaltaLin.Contracts.SubscriptionState.OnHold;

        /// <summary>
        /// With no end date the comparison is false, so only the Expired state can mark the
        /// subscription as expired.
        /// </summary>
        public bool IsExpired => this.LicenceEndDate <= this.checkAgainstDate || this.SubscriptionState == JaltaLin.Contracts.SubscriptionState.Expired;

        /// <summary>
        /// Returns 0 when there is no end date or once the end date is reached. Otherwise it rounds
        /// the days left away from zero, so 2.5 days gives 3 and 0.4 days gives 0 while IsExpired
        /// is still false.
        /// </summary>
        public int CalculateDaysBeforeExpiry() => !this.LicenceEndDate.HasValue || this.checkAgainstDate >= this.LicenceEndDate.Value ? 0 : (int)Math.Round((this.LicenceEndDate.Value - this.checkAgainstDate).TotalDays, MidpointRounding.AwayFromZero);
    }
}
