/*
 * A login panel that shows buttons, a user list and an optional front-camera QR scanner, and
 * passes user taps and scanned codes to commands it finds by name on its BindingContext. The
 * scanner and its overlay are built the first time QRCodeEnabled becomes true and are kept after
 * that. Until then, changes to IsScanning have no effect. SetScanningState brings IsScanning and
 * QRCodeEnabled in line with the scanner and is called from both of their change handlers. A scan
 * turns analysis off, and only SetScanningState turns it back on. Button sizes follow the view's
 * height, and Title and LoginWithCyvimexButtonVisible are copied onto named XAML elements.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using DorveRex.Core;

namespace DorveRex.XForms
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ProfileScreenAdHocLoginView : AbsoluteLayout
    {
        #region Fields

        /// <summary>
        /// Stays null until QRCodeEnabled is first set true; every handler that touches the scanner
        /// either checks for null or runs only after it has been created.
        /// </summary>
        protected ZXingScannerView zxing;
        protected ZXingDefaultOverlay overlay;

        #endregion

        #region Bindable Properties

        /// <summary>
        /// Change callbacks run only when the value actually changes. Because the default is false,
        /// no scanner exists until something sets this property to true.
        /// </summary>
        public static BindableProperty QRCodeEnabledProperty = BindableProperty.Create(nameof(QRCodeEnabled), typeof(bool), typeof(ProfileScreenAdHocLoginView), false, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnQRCodeEnabledChanged(bindable, (bool)oldValue, (bool)newValue));
        public static BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ProfileScreenAdHocLoginView), false, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnIsScanningChanged(bindable, (bool)oldValue, (bool)newValue));
        /// <summary>
        /// Since the default is "", OnTitleChanged does not run until Title is set to other text,
        /// so TitleLabel keeps its XAML text until then.
        /// </summary>
        public static BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ProfileScreenAdHocLoginView), "", BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnTitleChanged(bindable, (string)oldValue, (string)newValue));
        public static BindableProperty LoginWithCyvimexButtonVisibleProperty = BindableProperty.Create(nameof(LoginWithCyvimexButtonVisible), typeof(bool), typeof(ProfileScreenAdHocLoginView), false, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnLoginWithCyvimexButtonVisibleChanged(bindable, (bool)oldValue, (bool)newValue));

        #region Property objects

        public bool QRCodeEnabled
        {
            get => (bool)GetValue(QRCodeEnabledProperty);
            set => SetValue(QRCodeEnabledProperty, value);
        }

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public bool LoginWithCyvimexButtonVisible
        {
            get => (bool)GetValue(LoginWithCyvimexButtonVisibleProperty);
            set => SetValue(LoginWithCyvimexButtonVisibleProperty, value);
        }

        #endregion

        #endregion

        #region Constructors

        public ProfileScreenAdHocLoginView()
        {
            InitializeComponent();
            // The image is read from an embedded resource, so the name must match the full
            // manifest name: the assembly's default namespace, then the folder path, then the file
            // name.
            CalendarBtn.Source = ImageSource.FromResource("DorveRex.XForms.Images.ModulesButtonDisplay.png");
            UsersList.ItemTapped += OnTapped;
            this.SizeChanged += OnSizeChanged;
        }

        #endregion

        /// <summary>
        /// Builds one list cell per item and binds the label text to the item itself ("."), so each
        /// item is shown as its string form.
        /// </summary>
        private object LoadUsersListItemTemplate()
        {
            StyledLabel label = new StyledLabel();
            label.TextColor = FormsParams.ProfileScreenPrimaryTextColor;
            label.SetBinding(Label.TextProperty, new Binding("."));
            label.FontNormalizedSize = 22;
            label.Margin = new Thickness(4, 0, 4, 0);

            ViewCell cell = new ViewCell();
            NameScope.SetNameScope(cell, new NameScope()); // If not set, the binding doesn't work - reason unknown https://forums.xamarin.com/discussion/50080/bindingcontext-is-null-sometimes-when-it-should-be-set
            cell.View = label;
            return cell;
        }

		#region Events

    	/// <summary>
    	/// The command is looked up by property name through reflection, so the binding context
    	/// needs no shared interface. If that property is absent, the tap only clears the
    	/// selection.
    	/// </summary>
    	public void OnTapped(object sender, ItemTappedEventArgs e)
    	{
			if (BindingContext != null)
			{
				// find the UserSelectedCommand for the binding context object
				PropertyInfo property = BindingContext.GetType().GetRuntimeProperty("UserSelectedCommand");

				if (property != null)
				{
					ICommand command = (ICommand)property.GetValue(BindingContext);

					// execute the command for the selected item
					if (command.CanExecute(e.Item))
					{
						command.Execute(e.Item);
					}
				}
			}

			// clear selected item
			var lv = sender as ListView;
			if (lv != null)
			{
				lv.SelectedItem = null;
			}
    	}

        /// <summary>
        /// Moves the work to the main thread before it touches the scanner or the binding context.
        /// The command receives only the decoded text, not the whole Result.
        /// </summary>
        private void OnScanned(global::ZXing.Result result)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Analysis is turned off before the command runs so the one-second continuous scan
                // does not raise the same code again. SetScanningState turns it back on when scanning
                // is started again.
                zxing.IsAnalyzing = false;

                //call the QRCodeFoundCommand on the VM
                object bindingContext = this.BindingContext;
                if (bindingContext != null)
                {
                    PropertyInfo property = bindingContext.GetType().GetRuntimeProperty("QRCodeFoundCommand");

                    if (property != null)
                    {
                        ICommand command = (ICommand)property.GetValue(bindingContext);
						if (command.CanExecute(result.Text)) 
						{
							command.Execute(result.Text);
						}
                    }
                }
            });
        }

        #endregion

        #region Methods

        /// <summary>
        /// Example: with Height 600, LoginBtn1 and LoginBtn3 become 60 high and 180 wide, and
        /// LoginBtn2 becomes 300 wide with its height unchanged. A Height of 0 or below, as before
        /// the first layout, is skipped.
        /// </summary>
        void OnSizeChanged(object sender, EventArgs e)
        {
            if (this.Height > 0)
            {
                LoginBtn1.HeightRequest = this.Height * 0.1;
                LoginBtn1.WidthRequest = LoginBtn1.HeightRequest * 3;

                LoginBtn2.WidthRequest = this.Height * 0.5;

                LoginBtn3.HeightRequest = this.Height * 0.1;
                LoginBtn3.WidthRequest = LoginBtn3.HeightRequest * 3;
            }
        }

        /// <summary>
        /// If IsScanning is set before the scanner exists, the change is not lost:
        /// OnQRCodeEnabledChanged calls SetScanningState once it creates the scanner.
        /// </summary>
        private static void OnIsScanningChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            ProfileScreenAdHocLoginView loginView = bindable as ProfileScreenAdHocLoginView;

            if (loginView != null)
            {
                if (loginView.zxing != null)
                {
                    loginView.SetScanningState();
                }
            }
        }

        /// <summary>
        /// Cases: if both flags are true, analysis is turned on and the camera starts if it is not
        /// already running. If IsScanning is false, the camera stops. If IsScanning is true but
        /// QRCodeEnabled is false, nothing changes here and the camera keeps its current state.
        /// </summary>
        private void SetScanningState()
        {
            if (IsScanning && QRCodeEnabled)
            {
                zxing.IsAnalyzing = true;
                if (!zxing.IsScanning)
                {
                    zxing.IsScanning = true;
                }
            }
            else if (!IsScanning)
            {
                zxing.IsScanning = false;
            }
        }

        private static void OnTitleChanged(BindableObject bindable, string oldValue, string newValue)
        {
            ProfileScreenAdHocLoginView loginView = bindable as ProfileScreenAdHocLoginView;

            if (loginView != null)
            {
                loginView.TitleLabel.Text = newValue;
            }
        }

        /// <summary>
        /// A new scanner prefers the front camera, looks only for QR codes and waits 1000 ms
        /// between continuous scans. Turning the property off only hides the scanner; the overlay's
        /// visibility is not changed here.
        /// </summary>
        private static void OnQRCodeEnabledChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            ProfileScreenAdHocLoginView loginView = bindable as ProfileScreenAdHocLoginView;

            if (loginView != null)
            {
                if (newValue && loginView.zxing == null)
                {
                    loginView.zxing = new ZXingScannerView
                    {
                        Options = new MobileBarcodeScanningOptions
                        {
                            UseFrontCameraIfAvailable = true,
                            PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE },
                            DelayBetweenContinuousScans = 1000
                        }
                    };

                    loginView.overlay = new ZXingDefaultOverlay
                    {
                        TopText = AppResourcesDisplay.PlaceQRCodeToCamera,
                        BottomText = AppResourcesDisplay.QRScanningHappenAutomatically,
                        AutomationId = "zxingDefaultOverlay"
                    };

                    // Proportional bounds (0, 0, 1, 1) make the scanner and the overlay fill
                    // QRCodeLayout. The overlay is added second, so it is drawn on top of the
                    // camera view.
                    AbsoluteLayout.SetLayoutBounds(loginView.zxing, new Rectangle(0, 0, 1, 1));
                    AbsoluteLayout.SetLayoutFlags(loginView.zxing, AbsoluteLayoutFlags.All);

                    AbsoluteLayout.SetLayoutBounds(loginView.overlay, new Rectangle(0, 0, 1, 1));
                    AbsoluteLayout.SetLayoutFlags(loginView.overlay, AbsoluteLayoutFlags.All);

                    // The handler is attached only once, because this block runs only while zxing
                    // is null.
                    loginView.zxing.OnScanResult += loginView.OnScanned;
                    loginView.QRCodeLayout.Children.Add(loginView.zxing);
                    loginView.QRCodeLayout.Children.Add(loginView.overlay);
                }

                if (loginView.zxing != null)
                {
                    loginView.zxing.IsVisible = newValue;
                    loginView.SetScanningState();
                }
            }
        }

        /// <summary>
        /// Both branches make the button 0.35 of the width and 0.1 of the height, placed at y
        /// 0.125. A proportional x places the button at (parent width minus button width) times x.
        /// Example: in a 1000-wide view the button is 350 wide, so x 0.1 puts it at 65, leaving
        /// room on its right, and x 0.5 puts it at 325, which centres it.
        /// </summary>
        private static void OnLoginWithCyvimexButtonVisibleChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            ProfileScreenAdHocLoginView loginView = bindable as ProfileScreenAdHocLoginView;

            if (loginView != null)
            {
                if (newValue == true)
                {
                    AbsoluteLayout.SetLayoutBounds(loginView.IslandLoginBtn, new Rectangle(0.1, 0.125, 0.35, 0.1));
                    AbsoluteLayout.SetLayoutFlags(loginView.IslandLoginBtn, AbsoluteLayoutFlags.All);
                }
                else
                {
                    AbsoluteLayout.SetLayoutBounds(loginView.IslandLoginBtn, new Rectangle(0.5, 0.125, 0.35, 0.1));
                    AbsoluteLayout.SetLayoutFlags(loginView.IslandLoginBtn, AbsoluteLayoutFlags.All);
                }
            }
        }

        #endregion
	}
}
