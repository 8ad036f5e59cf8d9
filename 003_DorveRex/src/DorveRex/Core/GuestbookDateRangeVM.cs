/*
 * A guestbook view model that lists visits over a span of months, grouped by calendar day, and
 * pages that span backward or forward by a fixed number of months. The constructor records the
 * starting date, the fetch direction and the month interval, then runs base initialization. Each
 * paging command moves BeginDate and EndDate, refreshes the title, and asks dbService for the
 * visits in that range. The continuation then switches to the main thread and rebuilds Visits from
 * the result. Paging against the fetch direction cannot cross the starting date: the range snaps
 * back to it and ChangePreviousModel or ChangeNextModel is raised.
 */
using DorveRex.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace DorveRex.Core
{
    public class GuestbookDateRangeVM : GuestbookDayVM
    {
        public ObservableCollection<Grouping<DateTime, GuestbookEntryVM>> Visits { get; set; }

        public bool DateNavigationVisible { get; set; }

        protected bool fetchForward;
        /// <summary>
        /// The constructor's start date, kept fixed as the paging boundary, unlike the BeginDate
        /// property, which moves.
        /// </summary>
        protected DateTime beginDate;
        /// <summary>
        /// How many months each page covers and how far each paging step moves.
        /// </summary>
        protected int monthFetchInterval;
        public EventHandler ChangeNextModel;
        public EventHandler ChangePreviousModel;

        public GuestbookDateRangeVM(IDBMultiProfileService dbService, Profile profile, DateTime startDate, DateTime endDate, bool fetchForward, int monthInterval = 1) : base(dbService, profile, startDate, endDate)
        {
            this.fetchForward = fetchForward;
            beginDate = startDate;
            this.monthFetchInterval = monthInterval;

            Initialize();
        }

        protected void Initialize()
        {
            base.Initialize();
        }

        protected override void SetDateLabel()
        {
            // Builds the title from both ends of the range, using the Icelandic "d. MMM yyyy" form
            // when that culture is active.
            TitleDate = $"{ BeginDate.ToString(CultureSettings.IsIcelandic ? "d. MMM yyyy" : "dd MMM yyyy", CultureSettings.CurrentCulture)}" + " - " + 
                        $"{ EndDate.ToString(CultureSettings.IsIcelandic ? "d. MMM yyyy" : "dd MMM yyyy", CultureSettings.CurrentCulture)}";
        }

        protected override void srvc_GetVisistsCompleted(Task<IEnumerable<WithProfileId<VisitModel>>> task)
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                // A failed or canceled fetch only shows the hint text and leaves the previous
                // Visits in place.
                if (task.Status != TaskStatus.RanToCompletion)
                {
                    HintTextVisible = true;
                }
                else
                {
                    ObservableCollection<GuestbookEntryVM> localVisits =
                        new ObservableCollection<GuestbookEntryVM>
                            (from ev in task.Result
                             select CreateEntryVM(ev.Item, ev.ForProfileId));
                    GroupVisists(localVisits);
                }
                PageBusy = false;
            });
        }

        private void GroupVisists(IEnumerable<GuestbookEntryVM> visits)
        {
            // Groups by the date part of Time, so visits at any hour of the same day share one
            // group. Groups follow the order in which each day first appears in the result.
            IEnumerable<Grouping<DateTime, GuestbookEntryVM>> sortedByDate =
            from visitsGrouped in visits.GroupBy(v => v.Time.Date)
            select new Grouping<DateTime, GuestbookEntryVM>(visitsGrouped.Key, visitsGrouped)
            {
                GroupDate = visitsGrouped.Key.ToString(CultureSettings.IsIcelandic ? "dddd d. MMMMM" : "dddd dd MMMMM", CultureSettings.CurrentCulture)
            };

            Visits = new ObservableCollection<Grouping<DateTime, GuestbookEntryVM>>(sortedByDate);
            // The hint shows whenever the range yields no groups.
            HintTextVisible = ((Visits == null) || (Visits.Count() == 0));
            NotifyPropertyChanged("Visits");
        }

        #region commands

        public override void PreviousVisits()
        {
            if (!fetchForward)
            {
                // Example with interval 1: a range beginning 1 Mar becomes 1 Feb through the last
                // day of February, because EndDate is one interval past BeginDate minus one day.
                BeginDate = BeginDate.AddMonths(-1 * monthFetchInterval);
                EndDate = BeginDate.AddMonths(monthFetchInterval).AddDays(-1);
            }
            else
            {
                // In forward mode, paging back stops at the starting date. With a start of 1 Jan,
                // BeginDate 1 Feb and interval 2, the step would reach 1 Dec, so the range snaps
                // to 1 Jan through the end of February.
                if (((BeginDate.AddMonths(-1 * monthFetchInterval)) >= beginDate))
                {
                    BeginDate = BeginDate.AddMonths(-1 * monthFetchInterval);
                    EndDate = BeginDate.AddMonths(monthFetchInterval).AddDays(-1);
                }
                else
                {
                    BeginDate = beginDate;
                    EndDate = BeginDate.AddMonths(monthFetchInterval).AddDays(-1);
                    if (ChangePreviousModel != null)
                        ChangePreviousModel(this, EventArgs.Empty);
                }
                
            }

            SetDateLabel();
            // The fetch is asynchronous; the results reach the view through
            // srvc_GetVisistsCompleted on the main thread.
            dbService.GetVisits(BeginDate, EndDate)
                                .ContinueWith(srvc_GetVisistsCompleted);
        }

        public override void NextVisits()
        {
            if (fetchForward)
            {
                BeginDate = BeginDate.AddMonths(monthFetchInterval);
                EndDate = BeginDate.AddMonths(monthFetchInterval).AddDays(-1);
            }
            else
            {
                // In backward mode, paging forward may land on the starting date but never pass
                // it; otherwise the range resets to it and ChangeNextModel fires.
                if ((BeginDate.AddMonths(monthFetchInterval) <= beginDate))
                {
                    BeginDate = BeginDate.AddMonths(monthFetchInterval);
                    EndDate = BeginDate.AddMonths(monthFetchInterval).AddDays(-1);
                }
                else
                {
                    BeginDate = beginDate;
                    EndDate = BeginDate.AddMonths(monthFetchInterval).AddDays(-1);
                    if (ChangeNextModel != null)
                        ChangeNextModel(this, EventArgs.Empty);
                }
            }

            SetDateLabel();
            dbService.GetVisits(BeginDate, EndDate)
                                .ContinueWith(srvc_GetVisistsCompleted);
        }
        #endregion
    }
}
