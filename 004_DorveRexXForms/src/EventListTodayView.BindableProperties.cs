/*
 * Holds the bindable properties of the today event list and connects each one to parts of its
 * layout. Most of them are two-way booleans whose static change handlers switch the IsVisible of
 * one or two named parts. The wizard property puts a view into a content host, and the inactivity
 * flag scrolls the list back to the context's next event. The constructor builds the list's row
 * template after the layout is loaded and sets the clock, and OnTapped runs a command found by
 * reflection on the tapped item itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventListTodayView : AbsoluteLayout
    {
        #region Bindable properties
        /// <summary>
        /// Default false and two-way, so a value set here can flow back to a bound source. Handlers
        /// run only when the stored value really changes, so the expired image keeps the visibility
        /// it has in the layout until the flag first becomes true.
        /// </summary>
        public static BindableProperty LicenceExpiredProperty = BindableProperty.Create(
                                                                                        nameof(LicenceExpired),
                                                                                        typeof(bool),
                                                                                        typeof(EventListTodayView),
                                                                                        false,
                                                                                        BindingMode.TwoWay, 
                                                                                        propertyChanged: (bo, o, v) => { OnLicenceExpiredChanged(bo, (bool)o, (bool)v); });

        /// <summary>
        /// Drives the visibility of the expired information panel; setting the same value twice
        /// does not call the handler again.
        /// </summary>
        public static BindableProperty ExpireLicenceMessageVisibleProperty = BindableProperty.Create(
                                                                                             nameof(ExpireLicenceMessageVisible),
                                                                                             typeof(bool),
                                                                                             typeof(EventListTodayView),
                                                                                             false,
                                                                                             BindingMode.TwoWay, 
                                                                                             propertyChanged: (bo, o, v) => { OnExpireLicenceMessageVisibleChanged(bo, (bool)o, (bool)v); });
        
        /// <summary>
        /// One flag for both corner buttons, so they are shown or hidden together.
        /// </summary>
        public static BindableProperty ShowSecretButtonsProperty  = BindableProperty.Create(
                                                                                            nameof(ShowSecretButtons), 
                                                                                            typeof(bool), 
                                                                                            typeof(EventListTodayView), 
                                                                                            false, 
                                                                                            BindingMode.TwoWay, 
                                                                                            propertyChanged: (bo, o, v) => { OnShowSecretButtonsChanged(bo, (bool)o, (bool)v); });

        /// <summary>
        /// Typed as object, so any value can be bound here; the handler decides what is actually
        /// shown.
        /// </summary>
        public static BindableProperty ProfileWizardCurrentViewProperty  = BindableProperty.Create(
                                                                                                    nameof(ProfileWizardCurrentView), 
                                                                                                    typeof(object), 
                                                                                                    typeof(EventListTodayView), 
                                                                                                    null, 
                                                                                                    BindingMode.TwoWay, 
                                                                                                    propertyChanged: (bo, o, v) => { OnProfileWizardCurrentViewChanged(bo, o, v); });

        /// <summary>
        /// Default true and no change handler: setting it only stores the value and changes nothing
        /// on screen through this file.
        /// </summary>
        public static BindableProperty ProfileWizardStepDirectionToNextProperty = BindableProperty.Create(
                                                                                                            nameof(ProfileWizardStepDirectionToNext), 
                                                                                                            typeof(bool),
                                                                                                            typeof(EventListTodayView),
                                                                                                            true, 
                                                                                                            BindingMode.TwoWay);

        /// <summary>
        /// Only a change from false to true has an effect, so the flag must go back to false before
        /// the next true can scroll the list again.
        /// </summary>
        public static BindableProperty UserInactivityProperty = BindableProperty.Create(
                                                                                        nameof(UserInactivity), 
                                                                                        typeof(bool),
                                                                                        typeof(EventListTodayView),
                                                                                        false, 
                                                                                        BindingMode.TwoWay,
                                                                                        propertyChanged: (bo, o, v) => { OnUserInactivityChanged(bo, (bool)o, (bool)v); });

        /// <summary>
        /// Default false, so the weather part keeps its layout visibility until the first change.
        /// </summary>
        public static BindableProperty WeatherInfoVisibleProperty = BindableProperty.Create(
                                                                                             nameof(WeatherInfoVisible),
                                                                                             typeof(bool),
                                                                                             typeof(EventListTodayView),
                                                                                             false, 
                                                                                             BindingMode.TwoWay, 
                                                                                             propertyChanged: (bo, o, v) => { OnWeatherInfoVisibleChanged(bo, (bool)o, (bool)v); });

        /// <summary>
        /// Default true, unlike the other visibility flags, so setting true at start calls no
        /// handler; only false hides the photo.
        /// </summary>
        public static BindableProperty ProfilePhotoVisibleProperty = BindableProperty.Create(
                                                                                              nameof(ProfilePhotoVisible),
                                                                                              typeof(bool),
                                                                                              typeof(EventListTodayView),
                                                                                              true, 
                                                                                              BindingMode.TwoWay, 
                                                                                              propertyChanged: (bo, o, v) => { OnProfilePhotoVisibleChanged(bo, (bool)o, (bool)v); });
        #endregion

        /// <summary>
        /// Order matters here: the template needs the parts created by InitializeComponent.
        /// </summary>
        public EventListTodayView()
        {
			InitializeComponent();

            // The factory runs for each row the list creates, so every row gets its own template
            // instance and its own bindings.
            list.ItemTemplate = new DataTemplate(() =>
            {
                var v = new EventItemTemplate();
                          
                // Paths are resolved against each row's binding context, the event item, so the
                // item type needs Done and GroupedEvent; a missing property leaves the target at
                // its default instead of throwing.
                v.SetBinding(EventItemTemplate.DoneProperty, "Done");
                v.SetBinding(EventItemTemplate.AdditionalLeftMarginProperty, "GroupedEvent");

                  // The style is the application's, as for the other labels of this view.
                  v.LabelStyle = (Style)Application.Current.Resources["ProfileScreen_SecondaryLabel"];
           
                // A fixed size for every row, unlike the title font, which is bound per item.
                v.FontNormalizedSize = 34;

                // Per-item switch for the larger title font, read from LargeFontForEventTitle on
                // the row's item.
                v.SetBinding(EventItemTemplate.LargeFonteventTitleProperty, "LargeFontForEventTitle");

                // Example: on iOS the category text gets size 32.0; on any other platform it gets
                // 0.0.
                v.CategoryNormalizedSize = (Device.RuntimePlatform == Device.iOS) ? 32.0 : 0.0;

                        return v;

            });

            // The clock starts from the current moment when the view opens.
            ClockLayout.Hours = DateTime.Now;
        }

        #region Property changed handlers
        /// <summary>
        /// The type pattern turns the handler into a no-op for any bindable that is not this view,
        /// so no cast can throw; the same guard opens each handler below.
        /// </summary>
        private static void OnLicenceExpiredChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            if (bindable is EventListTodayView view)
                view.LicenceExpiredImage.IsVisible = newValue;
        }

        private static void OnExpireLicenceMessageVisibleChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            if (bindable is EventListTodayView view)
                view.ExpiredInfoView.IsVisible = newValue;
        }

        private static void OnShowSecretButtonsChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            if (bindable is EventListTodayView view)
            {
                view.TopLeftSecretLicenceBtn.IsVisible = newValue;
                view.TopRightSecretLicenceBtn.IsVisible = newValue;
            }
        }

        /// <summary>
        /// The step view is shown in the wizard panel; a step that is not a view clears it.
        /// </summary>
        private static void OnProfileWizardCurrentViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // An as cast rather than a hard cast, so an unsuitable value cannot throw here; the
            // previous content is simply replaced.
            if (bindable is EventListTodayView view)
                view.WizardCView.Content = newValue as View;
        }

        /// <summary>
        /// After a while without touches the list goes back to the next event.
        /// </summary>
        private static void OnUserInactivityChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            // All three must hold: the sender is this view, the new value is true, and a context
            // is set. Setting the flag back to false does nothing.
            if (bindable is EventListTodayView view && newValue && view.BindingContext != null)
            {
                // NextEvent is looked up by name at run time, so any context type works; if the
                // type has no such property, or its value is null, the chain yields null and no
                // scroll happens. Renaming that property on the context silently stops the scroll.
                object next = view.BindingContext.GetType().GetRuntimeProperty("NextEvent")?.GetValue(view.BindingContext);
                if (next != null)
                    view.list.ScrollTo(next, ScrollToPosition.Start, false);
            }
        }

        private static void OnWeatherInfoVisibleChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            if (bindable is EventListTodayView view)
                view.WeatherInfoLayout.IsVisible = newValue;
        }

        private static void OnProfilePhotoVisibleChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            if (bindable is EventListTodayView view)
                view.Photo.IsVisible = newValue;
        }

        /// <summary>
        /// Same rule as the other calendar lists: a tapped event runs its own ClickedCommand.
        /// </summary>
        private void OnTapped(object sender, ItemTappedEventArgs e)
        {
            // Reflection by name again: a null item, an item without ClickedCommand, or a value
            // that is not an ICommand all give null. An item whose command reports CanExecute
            // false is ignored.
            ICommand command = e.Item?.GetType().GetRuntimeProperty("ClickedCommand")?.GetValue(e.Item) as ICommand;
            // The item itself is the parameter for both CanExecute and Execute, so the command
            // receives the event it belongs to.
            if (command != null && command.CanExecute(e.Item))
                command.Execute(e.Item);
        }
        #endregion

        #region Bindable properties set/get
        /// <summary>
        /// Setting through this wrapper goes through SetValue, so the change handler above runs
        /// just as it does for a binding.
        /// </summary>
        public bool LicenceExpired
        {
            get { return (bool)GetValue(LicenceExpiredProperty); }
            set { SetValue(LicenceExpiredProperty, value); }
        }

        public bool ExpireLicenceMessageVisible 
        {
            get { return (bool)GetValue(ExpireLicenceMessageVisibleProperty); }
            set { SetValue(ExpireLicenceMessageVisibleProperty, value); }
        }
        
        public bool ShowSecretButtons 
        {
            get { return (bool)GetValue(ShowSecretButtonsProperty); }
            set { SetValue(ShowSecretButtonsProperty, value); } 
        }
        
        public object ProfileWizardCurrentView 
        {
            // The cast is to object, so any stored value, null included, is returned as is.
            get { return (object)GetValue(ProfileWizardCurrentViewProperty); }
            set { SetValue(ProfileWizardCurrentViewProperty, value); }
        }
        
        public bool ProfileWizardStepDirectionToNext 
        {
            get { return (bool)GetValue(ProfileWizardStepDirectionToNextProperty); }
            set{ SetValue(ProfileWizardStepDirectionToNextProperty, value); }
        }
        
        public bool UserInactivity 
        {
            get { return (bool)GetValue(UserInactivityProperty); }
            set { SetValue(UserInactivityProperty, value); }
        }
        
        public bool WeatherInfoVisible 
        {
            get { return (bool)GetValue(WeatherInfoVisibleProperty); }
            set { SetValue(WeatherInfoVisibleProperty, value); }
        }
        
        public bool ProfilePhotoVisible 
        {
            get { return (bool)GetValue(ProfilePhotoVisibleProperty); }
            set { SetValue(ProfilePhotoVisibleProperty, value); }
        }
        #endregion
    }
}
