/*
 * Builds the settings page in code: local styles, a title bar, a toolbar and two expandable
 * sections, with controls bound by property name to the page's binding context.
 */
using UsingResxLocalization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	public partial class SettingsPage : NotifyContentPage
	{
		private Grid KnownAsGrid;

		private void InitializeComponent()
		{
			var cellStyleSmall = new Style(typeof(StackLayout));
			cellStyleSmall.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = FormsParams.SettingsCellPaddingSmall });
			cellStyleSmall.Setters.Add(new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal });
			cellStyleSmall.Setters.Add(new Setter { Property = StackLayout.SpacingProperty, Value = 4d });

			var cellStyle = new Style(typeof(StackLayout));
			cellStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = FormsParams.SettingsCellPadding });
			cellStyle.Setters.Add(new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal });
			cellStyle.Setters.Add(new Setter { Property = StackLayout.SpacingProperty, Value = 4d });

			var cellSeparatorStyle = new Style(typeof(BoxView));
			cellSeparatorStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 1d });
			cellSeparatorStyle.Setters.Add(new Setter { Property = BoxView.ColorProperty, Value = FormsParams.AppPrimaryTextColor });

			var subSectionHeaderStyle = new Style(typeof(Grid));
			subSectionHeaderStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 30d });
			subSectionHeaderStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FormsParams.SettingsSubsectionHeaderColor });

			var subSectionHeaderTitleStyle = new Style(typeof(Label));
			subSectionHeaderTitleStyle.Setters.Add(new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.TailTruncation });
			subSectionHeaderTitleStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
			subSectionHeaderTitleStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(6, 0, 0, 0) });
			subSectionHeaderTitleStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FormsParams.AppPrimaryInputTextColor });

			Resources = new ResourceDictionary
			{
				{ "CellStyleSmall", cellStyleSmall },
				{ "CellStyle", cellStyle },
				{ "CellSeparatorStyle", cellSeparatorStyle },
				{ "SubSectionHeaderStyle", subSectionHeaderStyle },
				{ "SubSectionHeaderTitleStyle", subSectionHeaderTitleStyle }
			};

			NavigationPage.SetHasBackButton(this, false);
			Style = GetAppResource<Style>("DefaultBackgroundColor");
			Padding = new Thickness(4);

			// Title bar
			var backButton = new Xamarin.Forms.ImageButton
			{
				BackgroundColor = Color.Transparent,
				Rotation = 90,
				WidthRequest = 30,
				Source = (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = "DorveRex.XForms.Images.IconArrowDown.png" }).ProvideValue(null)
			};
			backButton.SetBinding(Xamarin.Forms.ImageButton.CommandProperty, "CancelAndCloseCommand");

			var titleLabel = new StyledLabel
			{
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White
			};
			titleLabel.SetBinding(Label.TextProperty, "PageTitle");
			titleLabel.SetValue(StyledLabel.FontNamedSizeProperty, NamedSize.Medium);

			var titleView = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				Spacing = 10
			};
			titleView.Children.Add(backButton);
			titleView.Children.Add(titleLabel);
			NavigationPage.SetTitleView(this, titleView);

			// Toolbar
			var infoItem = new ToolbarItem { Text = Translate("Info"), Order = ToolbarItemOrder.Primary };
			infoItem.SetValue(MenuItem.IconProperty, (FileImageSource)"toolbar_info");
			infoItem.SetBinding(MenuItem.CommandProperty, "InfoCommand");
			ToolbarItems.Add(infoItem);

			var saveItem = new ToolbarItem { Text = Translate("Save"), Order = ToolbarItemOrder.Primary };
			saveItem.SetValue(MenuItem.IconProperty, (FileImageSource)"toolbar_save");
			saveItem.SetBinding(MenuItem.CommandProperty, "SaveCommand");
			ToolbarItems.Add(saveItem);

			var invert = GetAppResource<IValueConverter>("Invert");

			// User information section
			var userInfoLayout = new StackLayout();

			var photoGrid = new Grid
			{
				ColumnSpacing = 20,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = new GridLength(120) },
					new ColumnDefinition { Width = GridLength.Star }
				},
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(50) },
					new RowDefinition { Height = new GridLength(50) },
					new RowDefinition { Height = new GridLength(50) },
					new RowDefinition { Height = GridLength.Star },
					new RowDefinition { Height = new GridLength(1) }
				}
			};

			var photo = new CircleImage
			{
				WidthRequest = 150,
				HeightRequest = 150,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRowSpan(photo, 4);
			photo.SetBinding(CircleImage.ImgSourceProperty, "Photo");
			photo.SetBinding(CircleImage.EmbeddedSourceProperty, "EmbeddedPhoto");
			photoGrid.Children.Add(photo);

			var cameraButton = new StyledButton
			{
				Text = Translate("Camera"),
				ImageSource = "toolbar_add_camera",
				Padding = new Thickness(10, 1, 10, 1)
			};
			Grid.SetRow(cameraButton, 0);
			Grid.SetColumn(cameraButton, 1);
			cameraButton.SetBinding(Button.CommandProperty, "AddCameraPhotoCommand");
			photoGrid.Children.Add(cameraButton);

			var galleryButton = new StyledButton
			{
				Text = Translate("Gallery"),
				ImageSource = "toolbar_add_gallery",
				Padding = new Thickness(10, 1, 10, 1)
			};
			Grid.SetRow(galleryButton, 1);
			Grid.SetColumn(galleryButton, 1);
			galleryButton.SetBinding(Button.CommandProperty, "AddGalleryPhotoCommand");
			photoGrid.Children.Add(galleryButton);

			var clearButton = new StyledButton
			{
				Text = Translate("Clear"),
				ImageSource = "toolbar_cancel",
				Padding = new Thickness(10, 1, 10, 1)
			};
			Grid.SetRow(clearButton, 2);
			Grid.SetColumn(clearButton, 1);
			clearButton.SetBinding(Button.CommandProperty, "ClearPhotoCommand");
			clearButton.SetBinding(VisualElement.IsVisibleProperty, "ClearPhotoBtnVisibility");
			photoGrid.Children.Add(clearButton);

			userInfoLayout.Children.Add(photoGrid);
			userInfoLayout.Children.Add(new BoxView { Style = cellSeparatorStyle });

			// Display name
			var nameCell = new StackLayout
			{
				Style = cellStyleSmall,
				Orientation = StackOrientation.Vertical,
				Spacing = 2
			};
			nameCell.Children.Add(new Label { Text = Translate("MyName") });
			var nameEntry = new StyledEntry();
			nameEntry.SetBinding(Entry.TextProperty, "DisplayName");
			nameCell.Children.Add(nameEntry);
			userInfoLayout.Children.Add(nameCell);

			userInfoLayout.Children.Add(new BoxView { Style = cellSeparatorStyle });

			// Phone number
			var phoneGrid = new Grid
			{
				Padding = FormsParams.SettingsCellPadding,
				ColumnSpacing = 10,
				RowSpacing = 2,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto }
				},
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = new GridLength(6) },
					new RowDefinition { Height = GridLength.Auto }
				}
			};

			phoneGrid.Children.Add(new Label { Text = Translate("PhoneNumberColon") });

			var countryCodeEntry = new StyledEntry
			{
				Placeholder = Translate("CountryCode"),
				Keyboard = Keyboard.Telephone,
				WidthRequest = 100
			};
			Grid.SetRow(countryCodeEntry, 1);
			Grid.SetColumn(countryCodeEntry, 0);
			countryCodeEntry.SetBinding(Entry.TextProperty, "PhoneCountryCode");
			var countryCodeValidator = new PhoneCountryCodeValidator();
			countryCodeValidator.SetValue(PhoneCountryCodeValidator.MaxLengthProperty, 5);
			countryCodeEntry.Behaviors.Add(countryCodeValidator);
			phoneGrid.Children.Add(countryCodeEntry);

			var phoneNumberEntry = new StyledEntry
			{
				Placeholder = Translate("PhoneNumber"),
				Keyboard = Keyboard.Telephone,
				WidthRequest = 200
			};
			Grid.SetRow(phoneNumberEntry, 1);
			Grid.SetColumn(phoneNumberEntry, 1);
			phoneNumberEntry.SetBinding(Entry.TextProperty, "PhoneNumber");
			phoneGrid.Children.Add(phoneNumberEntry);

			var testSmsLink = new LinkLabel
			{
				Text = Translate("SendMeTestSMS"),
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			Grid.SetRow(testSmsLink, 3);
			Grid.SetColumn(testSmsLink, 1);
			testSmsLink.SetValue(LinkLabel.IsUnderlineProperty, true);
			testSmsLink.SetBinding(LinkLabel.TappedCommandProperty, "TestSmsCommand");
			testSmsLink.SetBinding(VisualElement.IsEnabledProperty, "TestSmsEnabled");
			phoneGrid.Children.Add(testSmsLink);

			userInfoLayout.Children.Add(phoneGrid);
			userInfoLayout.Children.Add(new BoxView { Style = cellSeparatorStyle });

			// Email, editable for external accounts
			var emailEditCell = new StackLayout
			{
				Style = cellStyleSmall,
				Orientation = StackOrientation.Vertical,
				Spacing = 2
			};
			emailEditCell.SetBinding(VisualElement.IsVisibleProperty, "ExternalAccount");
			emailEditCell.Children.Add(new Label { Text = Translate("Email") });
			var emailEntry = new StyledEntry
			{
				Placeholder = Translate("Email"),
				Keyboard = Keyboard.Email
			};
			emailEntry.SetBinding(Entry.TextProperty, "Email");
			emailEditCell.Children.Add(emailEntry);
			var testEmailLink = new LinkLabel
			{
				Text = Translate("SendMeTestEmail"),
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			testEmailLink.SetValue(LinkLabel.IsUnderlineProperty, true);
			testEmailLink.SetBinding(LinkLabel.TappedCommandProperty, "TestEmailCommand");
			testEmailLink.SetBinding(VisualElement.IsEnabledProperty, "TestEmailEnabled");
			emailEditCell.Children.Add(testEmailLink);
			userInfoLayout.Children.Add(emailEditCell);

			// Email, read-only otherwise
			var emailReadOnlyCell = new StackLayout { Style = cellStyle };
			emailReadOnlyCell.SetBinding(VisualElement.IsVisibleProperty, new Binding("ExternalAccount", converter: invert));
			emailReadOnlyCell.Children.Add(new Label
			{
				Text = Translate("Email"),
				VerticalOptions = LayoutOptions.Center
			});
			var emailValueLabel = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			emailValueLabel.SetBinding(Label.TextProperty, "Email");
			emailReadOnlyCell.Children.Add(emailValueLabel);
			userInfoLayout.Children.Add(emailReadOnlyCell);

			var emailSeparator = new BoxView { Style = cellSeparatorStyle };
			emailSeparator.SetBinding(VisualElement.IsVisibleProperty, new Binding("ExternalAccount", converter: invert));
			userInfoLayout.Children.Add(emailSeparator);

			// Language
			var languageCell = new StackLayout { Style = cellStyleSmall };
			languageCell.Children.Add(new Label
			{
				Text = Translate("Language"),
				VerticalOptions = LayoutOptions.Center
			});
			var languagePicker = new BindablePicker
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.Center
			};
			languagePicker.SetBinding(Picker.ItemsSourceProperty, "Languages");
			languagePicker.SetBinding(Picker.SelectedItemProperty, "SelectedLanguageItem");
			languageCell.Children.Add(languagePicker);
			userInfoLayout.Children.Add(languageCell);

			userInfoLayout.Children.Add(new BoxView { Style = cellSeparatorStyle });

			// Account actions
			var accountCell = new StackLayout
			{
				Style = cellStyle,
				Orientation = StackOrientation.Vertical
			};

			var deleteAccountLink = new LinkLabel
			{
				Text = Translate("DeleteMyAccount"),
				Margin = new Thickness(0, 0, 0, 20)
			};
			deleteAccountLink.SetBinding(LinkLabel.TappedCommandProperty, "DeleteAccountCommand");
			deleteAccountLink.SetValue(LinkLabel.IsUnderlineProperty, true);
			deleteAccountLink.SetBinding(VisualElement.IsVisibleProperty, "DeleteAccountBtnVisibile");
			accountCell.Children.Add(deleteAccountLink);

			var changePasswordLink = new LinkLabel
			{
				Text = Translate("ChangePassword"),
				Margin = new Thickness(0, 0, 0, 10)
			};
			changePasswordLink.SetBinding(LinkLabel.TappedCommandProperty, "ChangePasswordCommand");
			changePasswordLink.SetValue(LinkLabel.IsUnderlineProperty, true);
			changePasswordLink.SetBinding(VisualElement.IsVisibleProperty, new Binding("ExternalAccount", converter: invert));
			accountCell.Children.Add(changePasswordLink);

			var setupPinLink = new LinkLabel
			{
				Text = Translate("SetupDeviceForPIN"),
				Margin = new Thickness(0, 0, 0, 10)
			};
			setupPinLink.SetBinding(LinkLabel.TappedCommandProperty, "SetupPINDeviceCommand");
			setupPinLink.SetValue(LinkLabel.IsUnderlineProperty, true);
			setupPinLink.SetBinding(VisualElement.IsVisibleProperty, "CanEnablePINDevice");
			accountCell.Children.Add(setupPinLink);

			var changePinLink = new LinkLabel
			{
				Text = Translate("ChangePIN"),
				Margin = new Thickness(0, 0, 0, 10)
			};
			changePinLink.SetBinding(LinkLabel.TappedCommandProperty, "SetPINCommand");
			changePinLink.SetValue(LinkLabel.IsUnderlineProperty, true);
			changePinLink.SetBinding(VisualElement.IsVisibleProperty, "UsesPIN");
			accountCell.Children.Add(changePinLink);

			var pinLoginCell = new StackLayout { Orientation = StackOrientation.Horizontal };
			pinLoginCell.SetBinding(VisualElement.IsVisibleProperty, "UsesPIN");
			var pinLoginTap = new TapGestureRecognizer();
			pinLoginTap.SetBinding(TapGestureRecognizer.CommandProperty, "EnableDevicePINLoginCommand");
			pinLoginCell.GestureRecognizers.Add(pinLoginTap);
			pinLoginCell.Children.Add(new StyledLabel
			{
				Text = Translate("LoginPInOnDevice"),
				VerticalOptions = LayoutOptions.Center
			});
			var pinLoginCheckBox = new CheckBoxView
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.Center
			};
			pinLoginCheckBox.SetBinding(CheckBoxView.CheckedProperty, "EnableDevicePINLogin");
			pinLoginCell.Children.Add(pinLoginCheckBox);
			accountCell.Children.Add(pinLoginCell);

			userInfoLayout.Children.Add(accountCell);

			var userInfoSection = new SettingsExpandableLayout { Title = Translate("USER_INFORMATION") };
			userInfoSection.SetValue(SettingsExpandableLayout.IsExpandedProperty, true);
			userInfoSection.Content = userInfoLayout;

			// Known-as section
			KnownAsGrid = new Grid
			{
				Padding = FormsParams.SettingsCellPadding,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = new GridLength(30) },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto }
				}
			};

			var knownAsSection = new SettingsExpandableLayout { Title = Translate("I_AM_KNOWN_AS") };
			knownAsSection.SetValue(SettingsExpandableLayout.IsExpandedProperty, true);
			knownAsSection.Content = KnownAsGrid;

			var mainLayout = new StackLayout { Spacing = 0 };
			mainLayout.Children.Add(userInfoSection);
			mainLayout.Children.Add(knownAsSection);

			Content = new ScrollView
			{
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 600,
				Content = mainLayout
			};
		}

		private static string Translate(string key)
		{
			return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
		}

		private static T GetAppResource<T>(string key)
		{
			object value;
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
				return (T)value;
			// Returns the type's default, such as null for a Style, when no application is running
			// or the key is missing.
			return default(T);
		}
	}
}
