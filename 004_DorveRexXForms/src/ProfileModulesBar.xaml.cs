/*
 * Draws the profile screen's bar of module buttons and keeps the chosen one painted as pressed.
 * Taps reach ButtonPressed through the recognizers wired in InitViews. ButtonPressed repaints the
 * bar and writes the matching enum value to SelectedButton, whose change callback maps that value
 * back to a button Id and repaints through SetPressedState. The btnID field is the shared state:
 * it holds the pressed button's Id and stays null until a selection is first applied. Changes of
 * IsVisible are passed on to OnVisibilityChanged subscribers.
 */
using DorveRex.Core;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileModulesBar : StackLayout
    {
        /// <summary>
        /// Color for buttons that are not pressed, read by SetPressedState on every repaint. It has
        /// no change callback, and InitViews paints the first backgrounds from FormsParams, so a
        /// new value only shows at the next repaint.
        /// </summary>
        public static BindableProperty ButtonBackgroundColorProperty = BindableProperty.Create(
                  nameof(ButtonBackgroundColor), typeof(Color), typeof(ProfileModulesBar), FormsParams.ProfileScreenModulesBarBackgroundColor);

        public Color ButtonBackgroundColor
        {
            get => (Color)GetValue(ButtonBackgroundColorProperty);
            set => SetValue(ButtonBackgroundColorProperty, value);
        }

        /// <summary>
        /// Color for the pressed button. A change set on the property runs
        /// OnButtonPressedColorChanged, but the default value alone does not trigger it.
        /// </summary>
        public static BindableProperty ButtonPressedColorProperty = BindableProperty.Create(
                nameof(ButtonPressedColor), typeof(Color), typeof(ProfileModulesBar), FormsParams.ProfileScreenPrimaryBackgroundColor, defaultBindingMode: BindingMode.OneWay, propertyChanged: OnButtonPressedColorChanged);

        public Color ButtonPressedColor
        {
            get => (Color)GetValue(ButtonPressedColorProperty);
            set => SetValue(ButtonPressedColorProperty, value);
        }

        private static void OnButtonPressedColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if(bindable is ProfileModulesBar thisClass)
            {
                thisClass.SetButtonPressedColour((Color)newValue);
            }
        }

        /// <summary>
        /// SetPressedState reads ButtonPressedColor, which already holds newValue when this runs,
        /// so a full repaint is enough.
        /// </summary>
        private void SetButtonPressedColour(Color newValue)
        {
            // While btnID is null no selection has been applied yet, and only the calendar button
            // is painted as pressed, by InitViews, so only it takes the new color.
            if (btnID != null)
                SetPressedState(btnID.Value, ButtonsContainer);
            else
                CalendarBtn.BackgroundColor = newValue;
        }

        /// <summary>
        /// Gets or sets the selected button. This is a bindable property.
        /// </summary>
        public static BindableProperty SelectedButtonProperty = BindableProperty.Create(
                 nameof(SelectedButton), typeof(ProfileScreenModulesBarButton), typeof(ProfileModulesBar), ProfileScreenModulesBarButton.CalendarButton, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnSelectedButtonChanged(bindable, (ProfileScreenModulesBarButton)oldValue, (ProfileScreenModulesBarButton)newValue), null, null, null);

        /// <summary>
        /// Setting this moves the pressed state to the matching button. ButtonPressed also sets it
        /// on each tap, and the TwoWay default mode pushes that value back to a bound source.
        /// </summary>
        public ProfileScreenModulesBarButton SelectedButton
        {
            get => (ProfileScreenModulesBarButton)GetValue(SelectedButtonProperty);
            set => SetValue(SelectedButtonProperty, value);
        }

        /// <summary>
        /// A public delegate field raised with the new IsVisible value whenever visibility changes.
        /// </summary>
        public EventHandler<bool> OnVisibilityChanged;

        /// <summary>
        /// The Id of the button which is currently selected
        /// </summary>
        Guid? btnID;

        public ProfileModulesBar()
        {
            // Must run first, so the named buttons and ButtonsContainer from the XAML exist before
            // InitViews uses them.
            InitializeComponent();
            InitViews();
            PropertyChanged += ProfileModulesBar_PropertyChanged;
        }

        private void ProfileModulesBar_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsVisible changes are forwarded; every other property change is ignored.
            if(e.PropertyName == IsVisibleProperty.PropertyName)
            {
                OnVisibilityChanged?.Invoke(this, IsVisible);
            }
        }

        /// <summary>
        /// Gets the bottom of the screen module view, either the menu or quick add button
        /// </summary>
        /// <returns>The bottom module view.</returns>
        public View GetBottomModuleView()
        {
            // The menu button wins when both bottom buttons are visible, and null is returned when
            // neither is.
            if(MenuBtn.IsVisible)
            {
                return MenuBtn;
            }
            else if(QuickAddBtn.IsVisible)
            {
                return QuickAddBtn;
            }
            else
            {
                return null;
            }
        }
        public View GetTopModuleView()
        {
            // Always the calendar button, whatever its visibility.
            return CalendarBtn;
        }

        void InitViews()
        {
            // take the images in code behind and assign them to buttons dynamically
            CalendarBtn.Source = ImageSource.FromResource("DorveRex.XForms.Images.ModulesButtonDisplay.png");
            GalleryBtn.Source = ImageSource.FromResource("DorveRex.XForms.Images.ModulesButtonGallery.png");
            GuestbookBtn.Source = ImageSource.FromResource("DorveRex.XForms.Images.ModulesButtonGuestbook.png");
            QuickAddBtn.Source = ImageSource.FromResource("DorveRex.XForms.Images.ModulesButtonQuickAdd.png");
            AVStreamBtn.Source = ImageSource.FromResource("DorveRex.XForms.Images.ModulesButtonAVStreamSmall.png");
            GamesBtn.Source = ImageSource.FromResource("DorveRex.XForms.Images.ModulesButtonGamesSmall.png");
            CommLogBtn.Source = ImageSource.FromResource("DorveRex.XForms.Images.ModulesButtonCommLog.png");
            MenuBtn.Source = ImageSource.FromResource("DorveRex.XForms.Images.ModulesButtonMenu.png");
            WeatherBtn.Source = ImageSource.FromResource("DorveRex.XForms.Images.ModulesButtonWeather.png");
            InfoCardsBtn.Source = ImageSource.FromResource("DorveRex.XForms.Images.InfoCard.png");
            LifeStoryBtn.Source = ImageSource.FromResource("DorveRex.XForms.Images.ModulesButtonLifeStory.png");
            
            // Wires taps and sets the unpressed color on every leaf before the calendar is painted
            // as pressed. In the other order the pressed color would be overwritten.
            SetTapGestureAndBkgColor(ButtonsContainer);
            //show the calendar module as pressed
            CalendarBtn.BackgroundColor = ButtonPressedColor;
        }

        /// <summary>
        /// Recurses into nested layouts so buttons at any depth of ButtonsContainer are reached.
        /// Only leaf views are wired and colored.
        /// </summary>
        void SetTapGestureAndBkgColor(Layout<View> layout)
        {
            foreach (var child in layout.Children)
            {
                if (child is Layout<View>)
                {
                    SetTapGestureAndBkgColor(child as Layout<View>);
                }
                else
                {
                    // Only the first gesture recognizer of each leaf is used, and it is treated as
                    // a TapGestureRecognizer. A leaf with no recognizers only gets its background
                    // set.
                    var gesture = child.GestureRecognizers.GetEnumerator();
                    if (gesture.MoveNext())
                        (gesture.Current as TapGestureRecognizer).Tapped += ButtonPressed;
                    child.BackgroundColor = FormsParams.ProfileScreenModulesBarBackgroundColor;
                }
            }

        }

        /// <summary>
        /// Walks the same tree as SetTapGestureAndBkgColor. The leaf whose Id equals id gets
        /// ButtonPressedColor and TapGestureDisabled set; every other leaf gets
        /// ButtonBackgroundColor and TapGestureDisabled cleared. Each leaf is treated as a
        /// ModuleButton.
        /// </summary>
        void SetPressedState(Guid id , Layout<View> layout)
        {
            foreach (var child in layout.Children)
            {
                if (child is Layout<View>)
                {
                    SetPressedState(id,child as Layout<View>);
                }
                else
                {
                   // Get the view's ID and check which button it is        
                    if (child.Id == id)
                    {
                        child.BackgroundColor = ButtonPressedColor;
                        (child as ModuleButton).TapGestureDisabled = true;
                        // btnID changes only on a match, so an id found nowhere in the tree leaves
                        // the previous value in place.
                        btnID = child.Id;
                    }
                    else
                    {
                        child.BackgroundColor = ButtonBackgroundColor;
                        (child as ModuleButton).TapGestureDisabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the background colour of the pressed button
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void ButtonPressed(object sender, EventArgs e)
        {
            // The sender is the view whose tap recognizer fired. The bar is repainted here first.
            // Setting SelectedButton below runs OnSelectedButtonChanged only if the value differs,
            // and that callback repaints again with the same result.
            Guid id = (sender as View).Id;
            // reset background of all other buttons
            SetPressedState(id, ButtonsContainer);
            // Get the view's ID and check which button it is                      
            if (CalendarBtn.Id == id)
                SelectedButton = ProfileScreenModulesBarButton.CalendarButton;
            else if (GalleryBtn.Id == id)
                SelectedButton = ProfileScreenModulesBarButton.GalleryButton;
            else if (GuestbookBtn.Id == id)
                SelectedButton = ProfileScreenModulesBarButton.GuestBookButton;
            else if (QuickAddBtn.Id == id)
                SelectedButton = ProfileScreenModulesBarButton.QuickAddButton;
            else if (VideoCallBtn.Id == id)
                SelectedButton = ProfileScreenModulesBarButton.VideoCallButton;
            else if (AVStreamBtn.Id == id)
                SelectedButton = ProfileScreenModulesBarButton.AVStreamButton;
            else if (GamesBtn.Id == id)
                SelectedButton = ProfileScreenModulesBarButton.GamesButton;
            else if (CommLogBtn.Id == id)
                SelectedButton = ProfileScreenModulesBarButton.CommunicationLogButton;
            else if (WeatherBtn.Id == id)
                SelectedButton = ProfileScreenModulesBarButton.WeatherButton;
            else if (MenuBtn.Id == id)
                SelectedButton = ProfileScreenModulesBarButton.MenuButton;
             else if (InfoCardsBtn.Id == id)
                SelectedButton = ProfileScreenModulesBarButton.InfoCardsButton;
            else if (LifeStoryBtn.Id == id)
                SelectedButton = ProfileScreenModulesBarButton.LifeStoryButton;
        }

        /// <summary>
        /// Static callback from SelectedButtonProperty. It routes the new value to the instance
        /// that changed.
        /// </summary>
        private static void OnSelectedButtonChanged(BindableObject bindable, ProfileScreenModulesBarButton oldvalue, ProfileScreenModulesBarButton newvalue)
        {
            if (bindable is ProfileModulesBar thisClass)
            {
                thisClass.SetSelectedButton(newvalue);
            }
        }

        internal void SetSelectedButton(ProfileScreenModulesBarButton newvalue)
        {
            // Preset to the calendar button so btnID is never null when SetPressedState runs
            // below. The default branch does the same for enum values with no button.
            btnID = CalendarBtn.Id;
            // For example, GamesButton sets btnID to GamesBtn.Id, and the repaint then marks
            // GamesBtn pressed and every other leaf unpressed.
            switch (newvalue)
            {
                case ProfileScreenModulesBarButton.CalendarButton:
                    btnID = CalendarBtn.Id;
                    break;
                case ProfileScreenModulesBarButton.GalleryButton:
                    btnID = GalleryBtn.Id;
                    break;
                case ProfileScreenModulesBarButton.GuestBookButton:
                    btnID = GuestbookBtn.Id;
                    break;
                case ProfileScreenModulesBarButton.QuickAddButton:
                    btnID = QuickAddBtn.Id;
                    break;
                case ProfileScreenModulesBarButton.VideoCallButton:
                    btnID = VideoCallBtn.Id;
                    break;
                case ProfileScreenModulesBarButton.AVStreamButton:
                    btnID = AVStreamBtn.Id;
                    break;
                case ProfileScreenModulesBarButton.GamesButton:
                    btnID = GamesBtn.Id;
                    break;
                case ProfileScreenModulesBarButton.CommunicationLogButton:
                    btnID = CommLogBtn.Id;
                    break;
                case ProfileScreenModulesBarButton.WeatherButton:
                    btnID = WeatherBtn.Id;
                    break;
                case ProfileScreenModulesBarButton.MenuButton:
                    btnID = MenuBtn.Id;
                    break;
                case ProfileScreenModulesBarButton.InfoCardsButton:
                    btnID = InfoCardsBtn.Id;
                    break;
                case ProfileScreenModulesBarButton.LifeStoryButton:
                    btnID = LifeStoryBtn.Id;
                    break;
                default:
                    btnID = CalendarBtn.Id;
                    break;
            }
            // Runs for every value set from outside as well as for taps, keeping the painted state
            // in line with SelectedButton.
            SetPressedState(btnID.Value, ButtonsContainer);
        }
    }
}
