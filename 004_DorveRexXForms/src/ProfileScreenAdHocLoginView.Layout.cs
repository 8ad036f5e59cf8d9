/*
 * Builds the ad hoc login screen in code: a top bar, an account login grid, a QR code area, a PIN
 * panel and a remembered-users list. Each part is placed by proportional bounds and driven by
 * bindings to the view model's flags and commands.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using UsingResxLocalization;
using ZXing;

namespace DorveRex.XForms
{
	public partial class ProfileScreenAdHocLoginView : AbsoluteLayout
	{
		private ModuleButton CalendarBtn;
		private StyledLabel TitleLabel;
		private ProfileScreenButton IslandLoginBtn;
		private ProfileScreenButton LoginWithCyvimexBtn;
		private StyledEntry UserNameEntry;
		private StyledEntry OTPEntry;
		private ProfileScreenButton LoginBtn1;
		private ProfileScreenButton LoginBtn2;
		private AbsoluteLayout QRCodeLayout;
		private ProfileScreenButton LoginBtn3;
		private StyledListView UsersList;

		/// <summary>
		/// The account, QR and PIN panels overlap; which one shows depends only on the bound flags.
		/// </summary>
		private void InitializeComponent()
		{
			CalendarBtn = new ModuleButton();
			TitleLabel = new StyledLabel();
			IslandLoginBtn = new ProfileScreenButton();
			LoginWithCyvimexBtn = new ProfileScreenButton();
			UserNameEntry = new StyledEntry();
			OTPEntry = new StyledEntry();
			LoginBtn1 = new ProfileScreenButton();
			LoginBtn2 = new ProfileScreenButton();
			QRCodeLayout = new AbsoluteLayout();
			LoginBtn3 = new ProfileScreenButton();
			UsersList = new StyledListView();

			this.SetBinding(TitleProperty, new Binding("Title"));
			this.SetBinding(LoginWithCyvimexButtonVisibleProperty, new Binding("LoginWithCyvimexButtonVisible"));

			// Top bar
			CalendarBtn.SetBinding(ModuleButton.TappedCommandProperty, new Binding("BackToCalendarCommand"));
			AbsoluteLayout.SetLayoutBounds(CalendarBtn, new Rectangle(0, 0, 0.06, 0.1));
			AbsoluteLayout.SetLayoutFlags(CalendarBtn, AbsoluteLayoutFlags.All);
			CalendarBtn.SetBinding(VisualElement.IsVisibleProperty, new Binding("CalendarButtonVisible"));
			Children.Add(CalendarBtn);

			var backLabel = new StyledLabel();
			backLabel.Text = Translate("Back");
			backLabel.SetValue(StyledLabel.FontNormalizedSizeProperty, 32f);
			AbsoluteLayout.SetLayoutBounds(backLabel, new Rectangle(0.08, 0, 0.2, 0.1));
			AbsoluteLayout.SetLayoutFlags(backLabel, AbsoluteLayoutFlags.All);
			backLabel.VerticalTextAlignment = TextAlignment.Center;
			backLabel.FontAttributes = FontAttributes.Bold;
			backLabel.TextColor = FormsParams.ProfileScreenPrimaryTextColor;
			backLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("CalendarButtonVisible"));
			var backTap = new TapGestureRecognizer();
			backTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BackToCalendarCommand"));
			backLabel.GestureRecognizers.Add(backTap);
			Children.Add(backLabel);

			TitleLabel.TextColor = FormsParams.ProfileScreenPrimaryTextColor;
			TitleLabel.FontAttributes = FontAttributes.Bold;
			TitleLabel.SetValue(StyledLabel.FontNormalizedSizeProperty, 34f);
			TitleLabel.HorizontalTextAlignment = TextAlignment.Center;
			TitleLabel.VerticalTextAlignment = TextAlignment.Center;
			AbsoluteLayout.SetLayoutBounds(TitleLabel, new Rectangle(0.5, 0, 0.5, 0.12));
			AbsoluteLayout.SetLayoutFlags(TitleLabel, AbsoluteLayoutFlags.All);
			Children.Add(TitleLabel);

			var closeBtn = new ProfileScreenButton();
			closeBtn.Style = (Style)FindResource("ProfileScreen_Button");
			closeBtn.Text = Translate("Close");
			closeBtn.SetBinding(Button.CommandProperty, new Binding("BackToCalendarCommand"));
			AbsoluteLayout.SetLayoutBounds(closeBtn, new Rectangle(0.998, 0.001, 0.18, 0.1));
			AbsoluteLayout.SetLayoutFlags(closeBtn, AbsoluteLayoutFlags.All);
			closeBtn.SetValue(StyledButton.FontNormalizedSizeProperty, 34f);
			Children.Add(closeBtn);

			AbsoluteLayout.SetLayoutFlags(IslandLoginBtn, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(IslandLoginBtn, new Rectangle(0.5, 0.125, 0.35, 0.1));
			IslandLoginBtn.Style = (Style)FindResource("ProfileScreen_Button");
			IslandLoginBtn.Text = Translate("LoginWithIslandIs");
			IslandLoginBtn.SetBinding(Button.CommandProperty, new Binding("ExternalLoginCommand"));
			IslandLoginBtn.SetValue(StyledButton.FontNormalizedSizeProperty, 26f);
			Children.Add(IslandLoginBtn);

			AbsoluteLayout.SetLayoutFlags(LoginWithCyvimexBtn, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(LoginWithCyvimexBtn, new Rectangle(0.9, 0.125, 0.35, 0.1));
			LoginWithCyvimexBtn.SetBinding(VisualElement.IsVisibleProperty, new Binding("LoginWithCyvimexButtonVisible"));
			LoginWithCyvimexBtn.Style = (Style)FindResource("ProfileScreen_Button");
			LoginWithCyvimexBtn.Text = Translate("LoginWithCyvimexAccount");
			LoginWithCyvimexBtn.SetBinding(Button.CommandProperty, new Binding("ToggleEmailLoginCommand"));
			LoginWithCyvimexBtn.SetValue(StyledButton.FontNormalizedSizeProperty, 26f);
			Children.Add(LoginWithCyvimexBtn);

			// Account login
			var loginLayout = new AbsoluteLayout();
			AbsoluteLayout.SetLayoutBounds(loginLayout, new Rectangle(0, 1, 1, 0.76));
			AbsoluteLayout.SetLayoutFlags(loginLayout, AbsoluteLayoutFlags.All);

			var loginGrid = new Grid();
			AbsoluteLayout.SetLayoutBounds(loginGrid, new Rectangle(0.5, 0, 0.66, 0.96));
			AbsoluteLayout.SetLayoutFlags(loginGrid, AbsoluteLayoutFlags.All);
			loginGrid.Padding = new Thickness(0);
			loginGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			loginGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			loginGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			loginGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			loginGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			loginGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
			loginGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			loginGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			loginGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
			loginGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			loginGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
			loginGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			loginGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			loginGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var emailLabel = new StyledLabel();
			emailLabel.Text = Translate("Email");
			Grid.SetRow(emailLabel, 0);
			Grid.SetColumn(emailLabel, 0);
			emailLabel.SetValue(StyledLabel.FontNormalizedSizeProperty, 26f);
			emailLabel.TextColor = FormsParams.ProfileScreenPrimaryTextColor;
			emailLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("LoginDetailsNeeded"));
			emailLabel.VerticalOptions = LayoutOptions.Center;
			loginGrid.Children.Add(emailLabel);

			Grid.SetRow(UserNameEntry, 0);
			Grid.SetColumn(UserNameEntry, 1);
			UserNameEntry.Keyboard = Keyboard.Email;
			UserNameEntry.SetBinding(Entry.TextProperty, new Binding("UserName"));
			UserNameEntry.Placeholder = Translate("UserName");
			UserNameEntry.SetValue(StyledEntry.FontNormalizedSizeProperty, 28f);
			UserNameEntry.BackgroundColor = FormsParams.AppDefaultBackgroundColor;
			UserNameEntry.SetBinding(VisualElement.IsFocusedProperty, new Binding("UserEntryFocused"));
			UserNameEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("LoginDetailsNeeded"));
			loginGrid.Children.Add(UserNameEntry);

			var spacer = new BoxView();
			spacer.HeightRequest = 30;
			spacer.SetBinding(VisualElement.IsVisibleProperty, new Binding("PINNeeded"));
			loginGrid.Children.Add(spacer);

			var passwordLabel = new StyledLabel();
			Grid.SetRow(passwordLabel, 1);
			Grid.SetColumn(passwordLabel, 0);
			passwordLabel.Text = Translate("Password");
			passwordLabel.SetValue(StyledLabel.FontNormalizedSizeProperty, 26f);
			passwordLabel.TextColor = FormsParams.ProfileScreenPrimaryTextColor;
			passwordLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("PasswordVisisble"));
			passwordLabel.VerticalOptions = LayoutOptions.Center;
			loginGrid.Children.Add(passwordLabel);

			var passwordEntry = new StyledEntry();
			Grid.SetRow(passwordEntry, 1);
			Grid.SetColumn(passwordEntry, 1);
			passwordEntry.IsPassword = true;
			passwordEntry.SetBinding(Entry.TextProperty, new Binding("Password"));
			passwordEntry.Placeholder = Translate("Password");
			passwordEntry.SetValue(StyledEntry.FontNormalizedSizeProperty, 28f);
			passwordEntry.SetBinding(StyledEntry.CompletedCommandProperty, new Binding("PasswordCompletedCommand"));
			passwordEntry.BackgroundColor = FormsParams.AppDefaultBackgroundColor;
			passwordEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("PasswordVisisble"));
			loginGrid.Children.Add(passwordEntry);

			var smsCodeLabel = new StyledLabel();
			Grid.SetRow(smsCodeLabel, 2);
			Grid.SetColumn(smsCodeLabel, 0);
			smsCodeLabel.Text = Translate("SMSCode");
			smsCodeLabel.SetValue(StyledLabel.FontNormalizedSizeProperty, 26f);
			smsCodeLabel.TextColor = FormsParams.ProfileScreenPrimaryTextColor;
			smsCodeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("OTPNeeded"));
			smsCodeLabel.VerticalOptions = LayoutOptions.Center;
			loginGrid.Children.Add(smsCodeLabel);

			OTPEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("OTPNeeded"));
			Grid.SetRow(OTPEntry, 2);
			Grid.SetColumn(OTPEntry, 1);
			OTPEntry.Keyboard = Keyboard.Numeric;
			OTPEntry.SetBinding(Entry.TextProperty, new Binding("OTP"));
			OTPEntry.Placeholder = Translate("SMSCode");
			OTPEntry.SetValue(StyledEntry.FontNormalizedSizeProperty, 28f);
			OTPEntry.BackgroundColor = FormsParams.AppDefaultBackgroundColor;
			loginGrid.Children.Add(OTPEntry);

			var statusLabel = new StyledLabel();
			statusLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("WithQRCode", converter: (IValueConverter)FindResource("Invert")));
			Grid.SetRow(statusLabel, 3);
			Grid.SetColumnSpan(statusLabel, 2);
			statusLabel.SetBinding(Label.TextProperty, new Binding("Status"));
			statusLabel.SetValue(StyledLabel.FontNormalizedSizeProperty, 24f);
			statusLabel.TextColor = FormsParams.ErrorRedColor;
			statusLabel.HorizontalOptions = LayoutOptions.Center;
			loginGrid.Children.Add(statusLabel);

			LoginBtn1.SetBinding(VisualElement.IsVisibleProperty, new Binding("WithQRCode", converter: (IValueConverter)FindResource("Invert")));
			Grid.SetRow(LoginBtn1, 4);
			LoginBtn1.Style = (Style)FindResource("ProfileScreen_Button");
			LoginBtn1.Text = Translate("Login");
			LoginBtn1.SetBinding(Button.CommandProperty, new Binding("LoginCommand"));
			LoginBtn1.SetValue(StyledButton.FontNormalizedSizeProperty, 30f);
			LoginBtn1.HorizontalOptions = LayoutOptions.Center;
			Grid.SetColumnSpan(LoginBtn1, 2);
			loginGrid.Children.Add(LoginBtn1);

			var qrStatusLayout = new AbsoluteLayout();
			qrStatusLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("WithQRCode"));
			Grid.SetRow(qrStatusLayout, 3);
			Grid.SetColumnSpan(qrStatusLayout, 2);
			AbsoluteLayout.SetLayoutFlags(qrStatusLayout, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(qrStatusLayout, new Rectangle(0, 0, 0, 1));
			qrStatusLayout.HeightRequest = 200;

			var qrStatusLabel = new StyledLabel();
			AbsoluteLayout.SetLayoutFlags(qrStatusLabel, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(qrStatusLabel, new Rectangle(0, 0.05, 0.4, 0.4));
			qrStatusLabel.SetBinding(Label.TextProperty, new Binding("Status"));
			qrStatusLabel.SetValue(StyledLabel.FontNormalizedSizeProperty, 24f);
			qrStatusLabel.TextColor = FormsParams.ErrorRedColor;
			qrStatusLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("PINNeeded", converter: (IValueConverter)FindResource("Invert")));
			qrStatusLayout.Children.Add(qrStatusLabel);

			AbsoluteLayout.SetLayoutFlags(LoginBtn2, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(LoginBtn2, new Rectangle(0, 0.65, 0.4, 0.4));
			LoginBtn2.Style = (Style)FindResource("ProfileScreen_Button");
			LoginBtn2.Text = Translate("Login");
			LoginBtn2.SetBinding(Button.CommandProperty, new Binding("LoginCommand"));
			LoginBtn2.SetValue(StyledButton.FontNormalizedSizeProperty, 30f);
			LoginBtn2.SetBinding(VisualElement.IsVisibleProperty, new Binding("PINNeeded", converter: (IValueConverter)FindResource("Invert")));
			qrStatusLayout.Children.Add(LoginBtn2);

			loginGrid.Children.Add(qrStatusLayout);
			loginLayout.Children.Add(loginGrid);
			Children.Add(loginLayout);

			// QR code
			QRCodeLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("WithQRCode"));
			AbsoluteLayout.SetLayoutFlags(QRCodeLayout, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(QRCodeLayout, new Rectangle(0.9, 0.9, 0.4, 0.5));
			Children.Add(QRCodeLayout);

			// PIN login
			var pinLayout = new AbsoluteLayout();
			AbsoluteLayout.SetLayoutBounds(pinLayout, new Rectangle(0, 1, 1, 0.76));
			AbsoluteLayout.SetLayoutFlags(pinLayout, AbsoluteLayoutFlags.All);
			pinLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("PINNeeded"));

			var pinGrid = new Grid();
			AbsoluteLayout.SetLayoutBounds(pinGrid, new Rectangle(0.5, 0, 0.66, 0.96));
			AbsoluteLayout.SetLayoutFlags(pinGrid, AbsoluteLayoutFlags.All);
			pinGrid.Padding = new Thickness(0);
			pinGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			pinGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			pinGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });
			pinGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			pinGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			pinGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) });
			pinGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
			pinGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45, GridUnitType.Star) });

			var pinLabel = new StyledLabel();
			Grid.SetRow(pinLabel, 0);
			pinLabel.Text = Translate("PIN");
			pinLabel.SetValue(StyledLabel.FontNormalizedSizeProperty, 26f);
			pinLabel.TextColor = FormsParams.ProfileScreenPrimaryTextColor;
			pinGrid.Children.Add(pinLabel);

			var pinEntry = new StyledEntry();
			Grid.SetRow(pinEntry, 1);
			Grid.SetColumnSpan(pinEntry, 3);
			pinEntry.IsPassword = true;
			pinEntry.Keyboard = Keyboard.Numeric;
			pinEntry.SetBinding(Entry.TextProperty, new Binding("PIN"));
			pinEntry.Placeholder = Translate("PIN");
			pinEntry.SetValue(StyledEntry.FontNormalizedSizeProperty, 28f);
			pinEntry.SetBinding(StyledEntry.CompletedCommandProperty, new Binding("PasswordCompletedCommand"));
			pinEntry.BackgroundColor = FormsParams.AppDefaultBackgroundColor;
			pinEntry.SetBinding(StyledEntry.SetFocusedProperty, new Binding("PINFocused"));
			pinGrid.Children.Add(pinEntry);

			Grid.SetRow(LoginBtn3, 3);
			LoginBtn3.Style = (Style)FindResource("ProfileScreen_Button");
			LoginBtn3.Text = Translate("Login");
			LoginBtn3.SetBinding(Button.CommandProperty, new Binding("LoginCommand"));
			LoginBtn3.SetValue(StyledButton.FontNormalizedSizeProperty, 30f);
			pinGrid.Children.Add(LoginBtn3);

			var pinStatusLabel = new StyledLabel();
			Grid.SetRow(pinStatusLabel, 4);
			Grid.SetColumnSpan(pinStatusLabel, 2);
			pinStatusLabel.SetBinding(Label.TextProperty, new Binding("Status"));
			pinStatusLabel.SetValue(StyledLabel.FontNormalizedSizeProperty, 24f);
			pinStatusLabel.TextColor = FormsParams.ErrorRedColor;
			pinStatusLabel.Margin = new Thickness(0, 10, 0, 0);
			pinGrid.Children.Add(pinStatusLabel);

			pinLayout.Children.Add(pinGrid);
			Children.Add(pinLayout);

			// Remembered users
			UsersList.SetBinding(ListView.ItemsSourceProperty, new Binding("UserEmails"));
			UsersList.SeparatorVisibility = SeparatorVisibility.None;
			UsersList.SetBinding(VisualElement.IsVisibleProperty, new Binding("EmailsVisible"));
			AbsoluteLayout.SetLayoutBounds(UsersList, new Rectangle(0.5, 0.39, 0.66, 0.26));
			AbsoluteLayout.SetLayoutFlags(UsersList, AbsoluteLayoutFlags.All);
			UsersList.BackgroundColor = FormsParams.AppDefaultBackgroundColor;
			UsersList.ItemTemplate = new DataTemplate(LoadUsersListItemTemplate);
			Children.Add(UsersList);
		}

		private static string Translate(string key)
		{
			// Passing a null service provider lets this run outside XAML.
			return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
		}

		private static object FindResource(string key)
		{
			// Looks only in application-level resources, so the styles and converters used here
			// must be defined there.
			return Application.Current.Resources[key];
		}
	}
}
