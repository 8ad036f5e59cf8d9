/*
 * Loads every profile's stream sources through the multi-profile service and shows the ones marked
 * Selected as tappable items. RefreshModel sets a loading status and the busy flag, then starts
 * the fetch. The continuation records any error and hands the rest to the UI-thread runner. There
 * it clears busy, builds the item view models, routes each tap to StreamSelected, gives items a
 * lazy image loader, and publishes the list with a flag for when it is empty.
 */
using DorveRex.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dependentor = DorveRex.Core.Dependentor;

namespace Cyvimex
{
    public class ProfileAVStreamsOverviewVM : ProfileModuleVM<Profile, IDBMultiProfileService>
    {
        /// <summary>
        /// Runs an action on the UI thread. The fetch continuation needs it because ContinueWith is
        /// given no scheduler.
        /// </summary>
        private Action<Action> uiThreadRunner;

        private string _Status;

        private IList<StreamItemVM> _AVStreams;

        public event EventHandler<StreamItemVM> StreamSelected;

        public ProfileAVStreamsOverviewVM(Action<Action> uiThreadRunner, Profile profile, IDBMultiProfileService dbService) : base(dbService)
        {
            Profile = profile;
            this.uiThreadRunner = uiThreadRunner;
        }

        public override void RefreshModel()
        {
            Status = AppResourcesDisplay.Loading;
            PageBusy = true;
            // PageBusy is an auto-property, so its change is raised by hand.
            NotifyPropertyChanged(nameof(PageBusy), true);
            dbService.GetProfileStreamSourcesAsync().ContinueWith(srvc_GetStreamSourcesCompleted);
        }

        private void srvc_GetStreamSourcesCompleted(Task<IEnumerable<WithProfileId<ProfileStreamSourceModel>>> task)
        {
            if (task.Status != TaskStatus.RanToCompletion)
            {
                // A cancelled task has a null Exception, so Status becomes null in that case.
                Status = task.Exception?.Message;
            }

            uiThreadRunner.Invoke(() =>
            {
                PageBusy = false;
                NotifyPropertyChanged(nameof(PageBusy), true);

                // Result is only read after a successful run, because reading it on a faulted task
                // throws.
                if (task.Status != TaskStatus.RanToCompletion)
                    return;

                // The owning profile id is kept with each item, because the image must be fetched
                // from that profile.
                var stream_vms = task.Result.Where(ps => ps.Item.Selected).Select(ps => new
                {
                    profileId = ps.ForProfileId,
                    stream = new StreamItemVM(ps.Item)
                }).ToList();

                foreach (var stream in stream_vms)
                {
                    stream.stream.StreamTappedCommand = new Command(p => StreamSelected?.Invoke(this, stream.stream));
                    if (stream.stream.HasImage)
                        stream.stream.Image = Dependentor.ImageUtility.GlobalInstance.ImageSourceFromStream(() => {
                            var image = dbService.SelectProfile(stream.profileId)
                                .GetStreamSourceImageAsync(stream.stream.Id).Result;

                            if (image != null)
                                image.Position = 0;

                            return image; 
                        });
                }

                AVStreams = stream_vms.Select(s => s.stream).ToList();
                // True when nothing is selected. For example, 4 results with none Selected give
                // Count 0, so the flag is true.
                StreamsInfoVisible = AVStreams.Count <= 0;  
                NotifyPropertyChanged(nameof(StreamsInfoVisible), true);
            });
        }

        public string Status
        {
            get { return _Status; }
            set { if (_Status != value) { _Status = value; NotifyPropertyChanged(nameof(Status), true); } }
        }

        public bool PageBusy { get; set; }

        public IList<StreamItemVM> AVStreams
        {
            get { return _AVStreams; }
            set { if (_AVStreams != value) { _AVStreams = value; NotifyPropertyChanged(nameof(AVStreams), true); } }
        }

        public bool StreamsInfoVisible { get; set; }
    }
}
