using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DorveRex.Utilities;
using DorveRex.XForms.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventListTodayView : AbsoluteLayout
    {
        #region Bindable properties
        /// <summary>
        /// Starts false and is two-way, so a bound view model can push an expiry in and read it
        /// back; the change handler runs only when the value actually differs.
        /// </summary>
        public static BindableProperty LicenceExpiredProperty = BindableProperty.Create(
                                                                                        nameof(LicenceExpired),
                                                                                        typeof(bool),
                                                                                        typeof(EventListTodayView),
                                                                                        false,
                                                                                        BindingMode.TwoWay, 
                                                                                        propertyChanged: (bo, o, v) => { OnLicenceExpiredChanged(bo, (bool)o, (bool)v); });

        public static BindableProperty ExpireLicenceMessageVisibleProperty = BindableProperty.Create(
                                                                                             nameof(ExpireLicenceMessageVisible),
                                                                                             typeof(bool),
                                                                                             typeof(EventListTodayView),
                                                                                             false,
                                                                                             BindingMode.TwoWay, 
                                                                                             propertyChanged: (bo, o, v) => { OnExpireLicenceMessageVisibleChanged(bo, (bool)o, (bool)v); });
        
        /// <summary>
        /// Hidden buttons stay off until something sets this true, because the default is false.
        /// </summary>
        public static BindableProperty ShowSecretButtonsProperty  = BindableProperty.Create(
                                                                                            nameof(ShowSecretButtons), 
                                                                                            typeof(bool), 
                                                                                            typeof(EventListTodayView), 
                                                                                            false, 
                                                                                            BindingMode.TwoWay, 
                                                                                            propertyChanged: (bo, o, v) => { OnShowSecretButtonsChanged(bo, (bool)o, (bool)v); });

        /// <summary>
        /// Typed as object so any wizard step view can be bound; null means no step is showing, and
        /// the handler gets both the old and new values.
        /// </summary>
        public static BindableProperty ProfileWizardCurrentViewProperty  = BindableProperty.Create(
                                                                                                    nameof(ProfileWizardCurrentView), 
                                                                                                    typeof(object), 
                                                                                                    typeof(EventListTodayView), 
                                                                                                    null, 
                                                                                                    BindingMode.TwoWay, 
                                                                                                    propertyChanged: (bo, o, v) => { OnProfileWizardCurrentViewChanged(bo, o, v); });

        /// <summary>
        /// Has no change handler, so setting it does nothing here by itself; it defaults to true,
        /// so the direction is forward unless a binding says otherwise.
        /// </summary>
        public static BindableProperty ProfileWizardStepDirectionToNextProperty = BindableProperty.Create(
                                                                                                            nameof(ProfileWizardStepDirectionToNext), 
                                                                                                            typeof(bool),
                                                                                                            typeof(EventListTodayView),
                                                                                                            true, 
                                                                                                            BindingMode.TwoWay);

        public static BindableProperty UserInactivityProperty = BindableProperty.Create(
                                                                                        nameof(UserInactivity), 
                                                                                        typeof(bool),
                                                                                        typeof(EventListTodayView),
                                                                                        false, 
                                                                                        BindingMode.TwoWay,
                                                                                        propertyChanged: (bo, o, v) => { OnUserInactivityChanged(bo, (bool)o, (bool)v); });

        public static BindableProperty WeatherInfoVisibleProperty = BindableProperty.Create(
                                                                                             nameof(WeatherInfoVisible),
                                                                                             typeof(bool),
                                                                                             typeof(EventListTodayView),
                                                                                             false, 
                                                                                             BindingMode.TwoWay, 
                                                                                             propertyChanged: (bo, o, v) => { OnWeatherInfoVisibleChanged(bo, (bool)o, (bool)v); });

        /// <summary>
        /// Unlike the other visibility flags this one defaults to true, so the photo shows until it
        /// is turned off.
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
        /// Order matters here: the template and clocks need the parts created by
        /// InitializeComponent, and the module bar reads the current patient from
        /// PermissionsHelper, which must already be set.
        /// </summary>
        public EventListTodayView()
        {
			InitializeComponent();

            // The template runs once for each row, so every row gets its own bindings against that
            // row's event.
            list.ItemTemplate = new DataTemplate(() =>
            {
                var v = new EventItemTemplate();
                          
                v.SetBinding(EventItemTemplate.DoneProperty, "Done");
                // GroupedEvent is bound to the extra left margin, so events inside a group sit
                // further in than single ones.
                v.SetBinding(EventItemTemplate.AdditionalLeftMarginProperty, "GroupedEvent");

                  // Resources is looked up by key, so a style with this name must exist in the
                  // view's resources or the lookup fails when the template is built.
                  v.LabelStyle = (Style)Resources["ProfileScreen_SecondaryLabel"];
           
                v.FontNormalizedSize = 34;

                v.SetBinding(EventItemTemplate.LargeFonteventTitleProperty, "LargeFontForEventTitle");

                // The category text only gets a size on iOS; on other platforms it is sized 0.
                v.CategoryNormalizedSize = (Device.RuntimePlatform == Device.iOS) ? 32.0 : 0.0;

                        return v;

            });

            // Both clocks start from the same moment, so they show matching times when the view
            // opens.
            DayTimeInfoLayout.Hours = DateTime.Now;
            ClockLayout.Hours = DateTime.Now;

            // The handler is added after the clock's first value is set, so setting that value
            // does not fire it.
            ClockLayout.PropertyChanged += OnClockLayoutPropertyChanged;

            // The list takes the expiry flag from stored settings, not from the LicenceExpired
            // bindable property.
            list.LicenceExpired = ValueAccessor.GetSetting<bool>(SettingsKeys.HasLicenceExpired);
            VCallButtton.IsVisible     = CheckServerVersionAndPermissions(new ProfilePage());
            // This runs in the constructor, while LicenceExpired still holds its default of false,
            // so the call button starts on; later changes go through the property's change
            // handler.
            VCallButtton.On            = !(LicenceExpired);

            // Carer access is true only if one of the patient's server keys has the full-care
            // request permission name.
            VCallButtton.CarersAccess = PermissionsHelper.Instance().CurrentPatient.ServerKeys.Any(k => k.Action == ProfilePage.GetCarerRequestFullCarePermissionName());

            ImWell.IsVisible           = SettingsManager.Current.IsImWellEnabled;

            // No modules, or an empty module set, passes a null patient, so only the standard
            // pages are shown; otherwise the patient is passed along with those pages.
            if (PermissionsHelper.Instance().CurrentPatient.Modules == null || PermissionsHelper.Instance().CurrentPatient.Modules.ModuleSet.Count() == 0)
            {
                Messages.SetModules(PagesLoadManager.StandardPages.ToList(), null, new List<string>());
            }
            else
                Messages.SetModules(PagesLoadManager.StandardPages.ToList(), PermissionsHelper.Instance().CurrentPatient, new List<string>());

            // Checked once at construction, so older messages waiting for action are flagged as
            // soon as the view appears.
            HasOldMessagesToAct();
        }

        #region Bindable properties set/get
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
