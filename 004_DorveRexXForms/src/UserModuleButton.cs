/*
 * Module tile whose bindable properties feed a private Image and StyledLabel. Text is copied to
 * the label by its change callback, and every property that affects the picture or the background
 * calls UpdateView, which recomputes both from all current values rather than from the changed
 * one. IsEnabled has no callback of its own, so it is caught in OnPropertyChanged for the same
 * recompute. A tap runs OnTapped, which raises Clicked and then picks one of the two commands by
 * NotPurchased.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Tile of the modules screen: an embedded image over a caption. A tap raises Clicked and runs
    /// NotPurchasedCommand when the module is not purchased, TappedCommand otherwise. The tile is
    /// drawn in SelectedColor while IsSelected.
    /// </summary>
    public class UserModuleButton : ContentView
    {
        /// <summary>
        /// Both child views belong to this tile and change only through the property callbacks:
        /// ImageHeight writes the image's HeightRequest, and Text writes the label's Text.
        /// </summary>
        private readonly Image image = new Image { HorizontalOptions = LayoutOptions.Center };
        private readonly StyledLabel label = new StyledLabel { HorizontalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.WordWrap };

        public event EventHandler Clicked;

        /// <summary>
        /// The label is not bound to this property. The callback copies each new value across, and
        /// it runs only when the value actually changes.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(UserModuleButton), null,
                propertyChanged: (bindable, oldValue, newValue) => ((UserModuleButton)bindable).label.Text = (string)newValue);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// UpdateView reads this as an embedded-resource id in this class's assembly. A null or
        /// empty id clears the picture.
        /// </summary>
        public static readonly BindableProperty ImageResourceProperty =
            BindableProperty.Create(nameof(ImageResource), typeof(string), typeof(UserModuleButton), null,
                propertyChanged: (bindable, oldValue, newValue) => ((UserModuleButton)bindable).UpdateView());

        public string ImageResource
        {
            get => (string)GetValue(ImageResourceProperty);
            set => SetValue(ImageResourceProperty, value);
        }

        /// <summary>
        /// Shown instead of ImageResource while the module is not purchased or the tile is
        /// disabled. When it is empty, ImageResource is shown in those states as well.
        /// </summary>
        public static readonly BindableProperty DisabledImageResourceProperty =
            BindableProperty.Create(nameof(DisabledImageResource), typeof(string), typeof(UserModuleButton), null,
                propertyChanged: (bindable, oldValue, newValue) => ((UserModuleButton)bindable).UpdateView());

        public string DisabledImageResource
        {
            get => (string)GetValue(DisabledImageResourceProperty);
            set => SetValue(DisabledImageResourceProperty, value);
        }

        public static readonly BindableProperty NotPurchasedProperty =
            BindableProperty.Create(nameof(NotPurchased), typeof(bool), typeof(UserModuleButton), false,
                propertyChanged: (bindable, oldValue, newValue) => ((UserModuleButton)bindable).UpdateView());

        public bool NotPurchased
        {
            get => (bool)GetValue(NotPurchasedProperty);
            set => SetValue(NotPurchasedProperty, value);
        }

        public static readonly BindableProperty TappedCommandProperty =
            BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(UserModuleButton), null);

        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }

        public static readonly BindableProperty NotPurchasedCommandProperty =
            BindableProperty.Create(nameof(NotPurchasedCommand), typeof(ICommand), typeof(UserModuleButton), null);

        public ICommand NotPurchasedCommand
        {
            get => (ICommand)GetValue(NotPurchasedCommandProperty);
            set => SetValue(NotPurchasedCommandProperty, value);
        }

        /// <summary>
        /// The default -1 is HeightRequest's own unset value, so the image sizes itself until a
        /// height is given.
        /// </summary>
        public static readonly BindableProperty ImageHeightProperty =
            BindableProperty.Create(nameof(ImageHeight), typeof(double), typeof(UserModuleButton), -1.0,
                propertyChanged: (bindable, oldValue, newValue) => ((UserModuleButton)bindable).image.HeightRequest = (double)newValue);

        public double ImageHeight
        {
            get => (double)GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }

        /// <summary>
        /// Both colours start as Color.Default, so the tile keeps the platform's default background
        /// until UnSelectedColor or SelectedColor is set.
        /// </summary>
        public static readonly BindableProperty SelectedColorProperty =
            BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(UserModuleButton), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((UserModuleButton)bindable).UpdateView());

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public static readonly BindableProperty UnSelectedColorProperty =
            BindableProperty.Create(nameof(UnSelectedColor), typeof(Color), typeof(UserModuleButton), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((UserModuleButton)bindable).UpdateView());

        public Color UnSelectedColor
        {
            get => (Color)GetValue(UnSelectedColorProperty);
            set => SetValue(UnSelectedColorProperty, value);
        }

        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(UserModuleButton), false,
                propertyChanged: (bindable, oldValue, newValue) => ((UserModuleButton)bindable).UpdateView());

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public UserModuleButton()
        {
            label.TextColor = FormsParams.AppPrimaryTextColor;
            Content = new StackLayout { Padding = 4, Spacing = 4, Children = { image, label } };
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnTapped) });
        }

        private void OnTapped()
        {
            // A disabled tile ignores taps completely: it raises no Clicked and runs no command.
            if (!IsEnabled)
                return;
            Clicked?.Invoke(this, EventArgs.Empty);
            // There is no fallback between the two commands. With NotPurchased true and
            // NotPurchasedCommand null, Clicked is still raised but nothing runs, and
            // TappedCommand is not tried.
            ICommand command = NotPurchased ? NotPurchasedCommand : TappedCommand;
            if (command != null && command.CanExecute(null))
                command.Execute(null);
        }

        private void UpdateView()
        {
            // Example: NotPurchased true with DisabledImageResource set gives the disabled image.
            // NotPurchased true with DisabledImageResource empty gives ImageResource. Purchased
            // and enabled always gives ImageResource.
            string resource = (NotPurchased || !IsEnabled) && !string.IsNullOrEmpty(DisabledImageResource) ? DisabledImageResource : ImageResource;
            image.Source = string.IsNullOrEmpty(resource) ? null : ImageSource.FromResource(resource, typeof(UserModuleButton).Assembly);
            BackgroundColor = IsSelected ? SelectedColor : UnSelectedColor;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Recomputes the image when IsEnabled flips, since enabling or disabling swaps between
            // the normal and the disabled resource.
            if (propertyName == IsEnabledProperty.PropertyName)
                UpdateView();
        }
    }
}
