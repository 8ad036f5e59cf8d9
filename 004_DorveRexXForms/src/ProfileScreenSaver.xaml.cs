/*
 * A full-screen overlay that fades in when the global screen control raises its show event and
 * fades out when it raises hide. Three bindable flags choose whether the clock, icon and note
 * appear, but each is shown only while the saver is on and only after the ten-second fade-in ends.
 * A hiding flag, set when a hide starts and cleared when its fade-out completes, stops a late
 * fade-in from bringing those extras back. ParentViewClosing detaches the event handler the
 * constructor attaches.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DorveRex.Core;
using static DorveRex.Core.Dependentor;

namespace DorveRex.XForms
{
	public partial class ProfileScreenSaver : AbsoluteLayout
	{
		#region Bindable Properties

		public static BindableProperty ShowNightTimeClockProperty = BindableProperty.Create(
		   propertyName: "ShowNightTimeClock",
		   returnType: typeof(bool),
		   declaringType: typeof(ProfileScreenSaver),
		   defaultValue: false,
		   propertyChanged: (bindable, oldValue, newValue) => OnShowNightTimeClockChanged(bindable, (bool)oldValue, (bool)newValue)
		, defaultBindingMode: BindingMode.TwoWay);
		/// <summary>
		/// The view becomes visible only if the saver is on, so setting true while it is off leaves
		/// it hidden; the value is read again when the next fade-in ends.
		/// </summary>
		private static void OnShowNightTimeClockChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            if (bindable is ProfileScreenSaver pss)
            {
                pss.ClockView.IsVisible = newValue && pss.screenSaverOn;
            }
        }
        public bool ShowNightTimeClock
        {
            get { return (bool)GetValue(ShowNightTimeClockProperty); }
            set { SetValue(ShowNightTimeClockProperty, value); }
        }
        #endregion

        #region Bindable Properties

        public static BindableProperty ShowNightTimeTextProperty = BindableProperty.Create(
           propertyName: "ShowNightTimeText",
           returnType: typeof(bool),
           declaringType: typeof(ProfileScreenSaver),
           defaultValue: false,
           propertyChanged: (bindable, oldValue, newValue) => OnShowNightTimeTextChanged(bindable, (bool)oldValue, (bool)newValue)
        , defaultBindingMode: BindingMode.TwoWay);
        private static void OnShowNightTimeTextChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            if (bindable is ProfileScreenSaver pss)
            {
                pss.NightNote.IsVisible = newValue && pss.screenSaverOn;
            }
        }
        public bool ShowNightTimeText
        {
            get { return (bool)GetValue(ShowNightTimeTextProperty); }
            set { SetValue(ShowNightTimeTextProperty, value); }
        }
        #endregion

        #region Bindable Properties

        public static BindableProperty ShowNightTimeIconProperty = BindableProperty.Create(
           propertyName: "ShowNightTimeIcon",
           returnType: typeof(bool),
           declaringType: typeof(ProfileScreenSaver),
           defaultValue: false,
           propertyChanged: (bindable, oldValue, newValue) => OnShowNightTimeIconChanged(bindable, (bool)oldValue, (bool)newValue)
        , defaultBindingMode: BindingMode.TwoWay);
        private static void OnShowNightTimeIconChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            if (bindable is ProfileScreenSaver pss)
            {
                pss.NightIcon.IsVisible = newValue && pss.screenSaverOn;
            }
        }
        public bool ShowNightTimeIcon
        {
            get { return (bool)GetValue(ShowNightTimeIconProperty); }
            set { SetValue(ShowNightTimeIconProperty, value); }
        }

        #endregion

        /// <summary>
        /// True from the start of a hide request until its fade-out completes; the fade-in
        /// continuation checks it before showing the extras.
        /// </summary>
        bool hiding = false;
        /// <summary>
        /// Last value received from the show event; the property callbacks use it to gate
        /// visibility.
        /// </summary>
        bool screenSaverOn = false;
        public ProfileScreenSaver()
		{
			InitializeComponent();

			// Paired with the unsubscribe in ParentViewClosing.
			ScreenControl.GlobalInstance.ShowScreenSaver += ShowScreenSaverChanged;
			// Starts transparent so the first show fades from 0 to 1.
			SaverView.Opacity = 0;
		}

        private void ShowScreenSaverChanged(object sender, bool show)
        {
            screenSaverOn = show;
            if (show)
            {
                // A show while already visible does nothing, so a repeated show never restarts the
                // fade.
                if (!IsVisible)
                {
                    // View changes are posted to the main thread rather than made on whatever
                    // thread raised the event.
                    Device.BeginInvokeOnMainThread(() =>
                    {
        				//start just the plain screensaver and fade in
						ClockView.IsVisible = false;
                        NightIcon.IsVisible = false;
                        NightNote.IsVisible = false;

						IsVisible = true;
                        // Linear fade over 10000 ms; ContinueWith may run off the UI thread, hence
                        // the second post inside it.
                        SaverView.FadeTo(1, 10000, Easing.Linear).ContinueWith(t =>
                        //when this is done show night time text
                        {
                            //sometimes the hiding would have started before this completed
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (!hiding)//still want to show this?
                                {
                                    ClockView.IsVisible = ShowNightTimeClock;
                                    NightIcon.IsVisible = ShowNightTimeIcon;
                                    NightNote.IsVisible = ShowNightTimeText;
                                }
                            });
                        });
                    });
                }
            }
            else
            {
                // Set before the extras are hidden so a fade-in still in progress sees it when it
                // completes and keeps them off.
                hiding = true;
                ClockView.IsVisible = false;
				NightIcon.IsVisible = false; 
				NightNote.IsVisible = false;
                // Already hidden means no fade-out is queued, so hiding is cleared straight away
                // instead of by a fade-out.
                if (IsVisible)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Two-second fade-out; afterwards opacity is reset to 0 so the next show
                        // fades from transparent again.
                        SaverView.FadeTo(0, 2000, Easing.Linear).ContinueWith(t =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
    							IsVisible = false;
                                SaverView.Opacity = 0;
                                hiding = false;//done
                            });
                        });
                    });
                }
                else
                {
                    hiding = false;
                }
            }
        }

        /// <summary>
        /// Without this the global instance keeps a reference to this view and keeps calling the
        /// handler after the parent closes.
        /// </summary>
        public void ParentViewClosing()
        {
            ScreenControl.GlobalInstance.ShowScreenSaver -= ShowScreenSaverChanged;
        }
    }
}
