/*
 * Loads the info cards for one profile and exposes them, sorted and wrapped in item view models,
 * for binding. RefreshModel marks the page busy and requests the cards from the database service.
 * The continuation then hands its work to the caller-supplied runner, which updates the list, the
 * empty-state flags and each card's icon and warning command. The commands only change the page
 * title or raise events, leaving navigation and warnings to whoever subscribes.
 */
using DorveRex.Core;
using DorveRex.Core.LocalModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Cyvimex
{
    public class InfoCardsVM : EditViewModel<IDBMultiProfileService>, IModelRefresher
    {
        private readonly Profile profile;
        /// <summary>
        /// RefreshModel's continuation runs on whatever thread the task scheduler picks, so every
        /// bound-property update is passed through this delegate.
        /// </summary>
        private Action<Action> uiThreadRunner;
        private IList<InfoCardItemVM> _InfoCards;

        /// <summary>
        /// Raised by the commands below so the host view can navigate or show messages.
        /// </summary>
        public event EventHandler<InfoCardModel> InfoCardSelected;
        public event EventHandler InfoScreen;
        public event EventHandler InfoScreenBackPressed;
        public event EventHandler ToolbarMorePressed;
        public event EventHandler<string> OnWarningClicked;

        public InfoCardsVM(IDBMultiProfileService dbService, Profile profile, Action<Action> uiThreadRunner) : base(dbService)
        {
            this.profile = profile;
            this.uiThreadRunner = uiThreadRunner;
            this.PageTitle = AppResources.InfoCards;

            Initialize();
        }

        private void Initialize()
        {
            InfoCommand = new Command(p =>
            {
                // With no subscriber, the title stays unchanged and no notification is sent.
                if (InfoScreen != null)
                {
                    this.PageTitle = AppResources.InfoCardTitle; //page tital on the info screen needs to change
                    InfoScreen(this, EventArgs.Empty);
                    // PageTitle is a plain auto-property, so changes must be announced by hand
                    // after setting it.
                    this.NotifyPropertyChanged("PageTitle");
                }
            });

            InfoBackCommand = new Command(p =>
            {
                // The back event is raised before the title is restored to the card-list title.
                InfoScreenBackPressed?.Invoke(this, EventArgs.Empty);
                this.PageTitle = AppResources.InfoCards; //page tital on the info cards choice screen needs to change
                this.NotifyPropertyChanged("PageTitle");
            });

            InfoCardSelectedCommand = new Command(p =>
            {
                InfoCardSelected?.Invoke(this, (InfoCardModel)p);
            });

            MoreToolbarCommand = new Command(p =>
            {
                ToolbarMorePressed?.Invoke(this, EventArgs.Empty);
            });

            Modified = false;
        }

        public string PageTitle { get; set; }
        public IList<InfoCardItemVM> InfoCards
        {
            get { return _InfoCards; }
            set
            {
                // Assigning the same list reference again raises no change notification.
                if (_InfoCards != value)
                {
                    _InfoCards = value;
                    NotifyPropertyChanged(nameof(InfoCards));
                }
            }
        }

        public string InfoText
        {
            get; set;
        }

        #region List State
        public bool EmptyListInfoVisible
        {
            get; set;
        }

        public string EmptListInfoText
        {
            get
            {
                // Returns null while cards exist. With an empty list, the message depends on
                // network connectivity at the moment of each read, which is why it is re-notified
                // after every load.
                return EmptyListInfoVisible ?
                        DorveRex.Core.Dependentor.NetworkControl.GlobalInstance.Connected() ?
                            AppResources.NoInfocardAssociatedWithProfile :
                            AppResources.TurnOnInternetToSeeAvailableInfoCards : null;
            }
        }
        #endregion List State

        public void RefreshModel()
        {
            this.Status = AppResourcesDisplay.Loading;
            this.PageBusy = true;
            NotifyPropertyChanged(nameof(PageBusy));

            // A group-level profile passes null to fetch cards for the whole group; otherwise its
            // single ID filters them. ContinueWith fires whether the task succeeds, faults or is
            // cancelled.
            this.dbService.GetInfoCardsAsync(this.profile.QueryDataForGroup ? null : (Guid?)this.profile.ID.SingleId)
                .ContinueWith(this.srvc_GetInfoCardsCompleted);
        }

        private void srvc_GetInfoCardsCompleted(Task<IEnumerable<InfoCardModel>> task)
        {
            this.uiThreadRunner(() =>
            {
                this.PageBusy = false;

                // For a cancelled task Exception is null, so Status becomes null and the previous
                // list is kept.
                if (task.Status != TaskStatus.RanToCompletion)
                {
                    Status = task.Exception?.Message;
                    return;
                }

                EmptyListInfoVisible = !task.Result.Any();
                NotifyPropertyChanged(nameof(EmptyListInfoVisible));
                NotifyPropertyChanged(nameof(EmptListInfoText));

                // Cards are ordered ascending by SortOrder, e.g. orders 3, 1, 2 become 1, 2, 3.
                var selectedcards = task.Result.OrderBy(c => c.SortOrder).Select(c => new InfoCardItemVM(c){ ContainsMediaLink = InfoCardModel.HasValidMediaLink(c)}).ToList();

                InfoCards = selectedcards;

                //Fix any issues missed from getInfocards service
                Status = String.Empty;
                // The mime type is set first because the image is looked up from it.
                foreach (var card in InfoCards)
                {
                    card.Mimetype = InfoCardItemVM.GetCardMimeType(card);
                    card.Image = InfoCardItemVM.GetImeageResourceForMimeType(card.Mimetype);
                    // Each command captures its own card, and its can-execute check reads
                    // WarningIconVisible every time it is queried.
                    card.WarningCommand = new Command(p =>
                        {
                            this.OnWarningClicked?.Invoke(this, AppResources.InfoCardCorrupted);
                        }, p => card.WarningIconVisible);
                }
            });
        }

        public ICommand InfoCardSelectedCommand { get; set; }
        public ICommand InfoCommand { get; set; }
        public ICommand InfoBackCommand { get; set; }
        public ICommand MoreToolbarCommand { get; set; }
    }
}
