/*
 * Holds the bindable state of the profile screen's modules bar. SetModules works out each button's
 * visibility, and the bar's own, from a view settings record and a profile. The commands are
 * assigned from outside and are never touched here. Every visibility flag, NewGalleryPhoto and
 * SelectedModuleBarButton go through Set, which raises PropertyChanged only when the value really
 * changes. OnCalendarModule is a plain property that raises no notification.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    /// <summary>
    /// State of the modules bar on the profile screen: one command and one visibility flag per
    /// module button, the selected button and whether the calendar is the module showing.
    /// </summary>
    public class ProfileScreenModulesBarVM : INotifyPropertyChanged
    {
        public ICommand BackToCalendarCommand { get; set; }
        public ICommand PhotoGalleryCmd { get; set; }
        public ICommand ModuleVideoCallCmd { get; set; }
        public ICommand GuestBookCmd { get; set; }
        public ICommand AVStreamCmd { get; set; }
        public ICommand GamesCmd { get; set; }
        public ICommand CommLogCmd { get; set; }
        public ICommand WeatherCmd { get; set; }
        public ICommand InfoCardsCmd { get; set; }
        public ICommand LifeStoryCmd { get; set; }
        public ICommand QuickAddCmd { get; set; }
        public ICommand MenuCmd { get; set; }

        bool _GalleryBtnVisible;
        public bool GalleryBtnVisible { get => _GalleryBtnVisible; set => Set(ref _GalleryBtnVisible, value); }

        bool _ModuleCallBtnVisible;
        public bool ModuleCallBtnVisible { get => _ModuleCallBtnVisible; set => Set(ref _ModuleCallBtnVisible, value); }

        bool _GuestBookBtnVisible;
        public bool GuestBookBtnVisible { get => _GuestBookBtnVisible; set => Set(ref _GuestBookBtnVisible, value); }

        bool _AVStreamBtnVisible;
        public bool AVStreamBtnVisible { get => _AVStreamBtnVisible; set => Set(ref _AVStreamBtnVisible, value); }

        bool _GamesBtnVisible;
        public bool GamesBtnVisible { get => _GamesBtnVisible; set => Set(ref _GamesBtnVisible, value); }

        bool _CommLogBtnVisible;
        public bool CommLogBtnVisible { get => _CommLogBtnVisible; set => Set(ref _CommLogBtnVisible, value); }

        bool _WeatherBtnVisible;
        public bool WeatherBtnVisible { get => _WeatherBtnVisible; set => Set(ref _WeatherBtnVisible, value); }

        bool _InfoCardsBtnVisible;
        public bool InfoCardsBtnVisible { get => _InfoCardsBtnVisible; set => Set(ref _InfoCardsBtnVisible, value); }

        bool _LifeStoryBtnVisible;
        public bool LifeStoryBtnVisible { get => _LifeStoryBtnVisible; set => Set(ref _LifeStoryBtnVisible, value); }

        bool _QuickAddButtonVisible;
        public bool QuickAddButtonVisible { get => _QuickAddButtonVisible; set => Set(ref _QuickAddButtonVisible, value); }

        /// <summary>
        /// Starts true, unlike the other flags, so the menu button shows before SetModules runs; a
        /// SetModules call with a null view or profile turns it off.
        /// </summary>
        bool _MenuBtnVisible = true;
        public bool MenuBtnVisible { get => _MenuBtnVisible; set => Set(ref _MenuBtnVisible, value); }

        bool _ModulesBarVisible;
        public bool ModulesBarVisible { get => _ModulesBarVisible; set => Set(ref _ModulesBarVisible, value); }

        bool _NewGalleryPhoto;
        /// <summary>
        /// Marks the gallery button while a photo has come in that was not seen yet.
        /// </summary>
        public bool NewGalleryPhoto { get => _NewGalleryPhoto; set => Set(ref _NewGalleryPhoto, value); }

        /// <summary>
        /// Starts on the calendar button, in line with OnCalendarModule's default of true.
        /// </summary>
        ProfileScreenModulesBarButton _SelectedModuleBarButton = ProfileScreenModulesBarButton.CalendarButton;
        public ProfileScreenModulesBarButton SelectedModuleBarButton { get => _SelectedModuleBarButton; set => Set(ref _SelectedModuleBarButton, value); }

        /// <summary>
        /// A plain auto-property: changing it raises no PropertyChanged, so bindings to it do not
        /// update.
        /// </summary>
        public bool OnCalendarModule { get; set; } = true;

        /// <summary>
        /// Shows the buttons that the display's view settings turn on and the profile has the
        /// module for. The bar shows when the view settings turn it on.
        /// </summary>
        public void SetModules(ProfileViewModel view, ProfileModel profile)
        {
            // When either argument is null, has is false and every flag below is set to false,
            // including the bar itself and the menu button.
            var has = view != null && profile != null;
            GalleryBtnVisible = has && view.GalleryButtonVisible;
            // The call button needs the view switch plus both AllowVideo and VideoEnabled(); for
            // example, a profile with AllowVideo true but VideoEnabled() false keeps it hidden.
            ModuleCallBtnVisible = has && view.ModulesBarVideoButtonVisible && profile.AllowVideo && profile.VideoEnabled();
            GuestBookBtnVisible = has && view.GuestBookButtonVisible && profile.HasGuestbook;
            AVStreamBtnVisible = has && view.ModulesBarAVStreamsButtonVisible && profile.HasStreams;
            GamesBtnVisible = has && view.ModulesBarGamesButtonVisible && profile.HasGames;
            WeatherBtnVisible = has && view.ModulesBarWeatherButtonVisible && profile.HasWeather;
            InfoCardsBtnVisible = has && view.ModulesBarInfoCardsButtonVisible && profile.InfoCards;
            // Life story and the communication log depend only on the profile's modules; no view
            // setting gates them.
            LifeStoryBtnVisible = has && profile.HasLifeStory;
            CommLogBtnVisible = has && profile.HasCommunicationLog;
            QuickAddButtonVisible = has && view.QuickAddButtonVisible;
            MenuBtnVisible = has && view.ModulesBarMenuButtonVisible;
            ModulesBarVisible = has && view.ModulesBarVisible;
        }

        /// <summary>
        /// Shared setter for the notifying properties. Equals compares the boxed values, so
        /// assigning a flag its current value raises nothing. CallerMemberName fills in the calling
        /// property's name, for example "GamesBtnVisible".
        /// </summary>
        void Set<V>(ref V field, V value, [CallerMemberName] string propertyName = "")
        {
            if (!Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
