/*
 * A header row (icon, bold title, info mark) sits above an indented body that holds the caller's
 * content, and the bindable properties copy their values straight into those private child views
 * through property-changed callbacks. Taps on the header route through OnHeaderTapped, which
 * chooses between the purchase and the header commands, while taps on the info mark go to
 * InfoIconTappedCommand. Both go through Run, so a null or non-executable command is ignored.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Section with a header (Icon, an embedded image name, and HeaderTitle) above its Content.
    /// A tap on the header runs HeaderTappedCommand, or NotPurchasedCommand while the feature is
    /// not purchased; nothing runs while IsReadOnly. The info icon, shown while InfoIconVisible,
    /// runs InfoIconTappedCommand.
    /// </summary>
    public class ExpandableLayout : ContentView
    {
        private readonly Image icon = new Image { WidthRequest = 30, HeightRequest = 30, VerticalOptions = LayoutOptions.Center };
        private readonly Label title = new Label { FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand };
        /// <summary>
        /// Starts hidden to match InfoIconVisible's default of false, since the change callback
        /// does not run for a property's default value.
        /// </summary>
        private readonly Label infoIcon = new Label { Text = "\u24D8", FontSize = 20, VerticalOptions = LayoutOptions.Center, IsVisible = false };
        /// <summary>
        /// Holds whatever is assigned to the Content property below, indented 36 units from the
        /// left.
        /// </summary>
        private readonly ContentView body = new ContentView { Padding = new Thickness(36, 0, 0, 0) };

        public static readonly BindableProperty HeaderTitleProperty =
            BindableProperty.Create(nameof(HeaderTitle), typeof(string), typeof(ExpandableLayout), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ExpandableLayout)bindable).title.Text = (string)newValue);

        public string HeaderTitle
        {
            get => (string)GetValue(HeaderTitleProperty);
            set => SetValue(HeaderTitleProperty, value);
        }

        /// <summary>
        /// A null or empty name clears the image; any other value is read as a manifest resource
        /// name from this assembly, not from the caller's.
        /// </summary>
        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(string), typeof(ExpandableLayout), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ExpandableLayout)bindable).icon.Source =
                    string.IsNullOrEmpty((string)newValue) ? null : ImageSource.FromResource((string)newValue, typeof(ExpandableLayout).Assembly));

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public static readonly BindableProperty HeaderTappedCommandProperty =
            BindableProperty.Create(nameof(HeaderTappedCommand), typeof(ICommand), typeof(ExpandableLayout), null);

        public ICommand HeaderTappedCommand
        {
            get => (ICommand)GetValue(HeaderTappedCommandProperty);
            set => SetValue(HeaderTappedCommandProperty, value);
        }

        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(ExpandableLayout), false);

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>
        /// While true, header taps go to NotPurchasedCommand even when IsReadOnly is also true.
        /// </summary>
        public static readonly BindableProperty NotPurchasedProperty =
            BindableProperty.Create(nameof(NotPurchased), typeof(bool), typeof(ExpandableLayout), false);

        public bool NotPurchased
        {
            get => (bool)GetValue(NotPurchasedProperty);
            set => SetValue(NotPurchasedProperty, value);
        }

        public static readonly BindableProperty NotPurchasedCommandProperty =
            BindableProperty.Create(nameof(NotPurchasedCommand), typeof(ICommand), typeof(ExpandableLayout), null);

        public ICommand NotPurchasedCommand
        {
            get => (ICommand)GetValue(NotPurchasedCommandProperty);
            set => SetValue(NotPurchasedCommandProperty, value);
        }

        public static readonly BindableProperty InfoIconVisibleProperty =
            BindableProperty.Create(nameof(InfoIconVisible), typeof(bool), typeof(ExpandableLayout), false,
                propertyChanged: (bindable, oldValue, newValue) => ((ExpandableLayout)bindable).infoIcon.IsVisible = (bool)newValue);

        public bool InfoIconVisible
        {
            get => (bool)GetValue(InfoIconVisibleProperty);
            set => SetValue(InfoIconVisibleProperty, value);
        }

        public static readonly BindableProperty InfoIconTappedCommandProperty =
            BindableProperty.Create(nameof(InfoIconTappedCommand), typeof(ICommand), typeof(ExpandableLayout), null);

        public ICommand InfoIconTappedCommand
        {
            get => (ICommand)GetValue(InfoIconTappedCommandProperty);
            set => SetValue(InfoIconTappedCommandProperty, value);
        }

        /// <summary>
        /// Hides ContentView.Content so that content set on this layout goes into the body below
        /// the header, rather than replacing the whole header-and-body stack held in base.Content.
        /// </summary>
        public new View Content
        {
            get => body.Content;
            set => body.Content = value;
        }

        public ExpandableLayout()
        {
            var header = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { icon, title, infoIcon } };
            // The whole header row, icon and title included, is the tap target.
            header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnHeaderTapped) });
            // The info mark's tap ignores NotPurchased and IsReadOnly.
            infoIcon.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Run(InfoIconTappedCommand)) });
            // Must assign base.Content: the hidden Content property would put the stack inside the
            // body instead.
            base.Content = new StackLayout { Spacing = 4, Children = { header, body } };
        }

        private void OnHeaderTapped()
        {
            // NotPurchased is checked first, so the purchase command wins; HeaderTappedCommand
            // runs only when the feature is purchased and the layout is not read-only, and
            // otherwise the tap does nothing.
            if (NotPurchased)
                Run(NotPurchasedCommand);
            else if (!IsReadOnly)
                Run(HeaderTappedCommand);
        }

        private static void Run(ICommand command)
        {
            // Commands run with a null parameter, and only if CanExecute(null) returns true; a
            // null command is skipped.
            if (command != null && command.CanExecute(null))
                command.Execute(null);
        }
    }
}
