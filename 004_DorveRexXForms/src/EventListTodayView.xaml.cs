/*
 * Builds today's event screen in code and binds its elements to the inherited binding context. A
 * module bar and a screen layout with bound bounds come first. Full-screen overlays for the
 * wizard, preview, event popups, quick-add, expired licence and screen saver follow.
 */
using Xamarin.Forms;
using UsingResxLocalization;

namespace DorveRex.XForms
{	
	public partial class EventListTodayView : AbsoluteLayout
	{	
		private ProfileModulesBar ModulesBar;
		private CircleImage Photo;
		private ClockView ClockLayout;
		private DayTimeInfo DayTimeInfoLayout;
		private WeatherInfo WeatherInfoLayout;
		private AbsoluteLayout RightPanel;
		private StyledListView list;
		private ProfileScreenButton VCallButtton;
		private ProfileScreenButton WeekButtton;
		private ProfileScreenButton TomorrowButtton;
		private MessageBox Messages;
		private SecretButton TopLeft;
		private SecretButton BottomRight;
		private SecretButton TopLeftPreview;
		private SecretButton BottomRightPreview;
		private ContentView WizardCView;
		private StyledLabel DisplayPreview;
		private ProfileGroupedEventDetails GroupedEventPopup;
		private ProfileEventDetails EventPopup;
		private DisplayQuickAddActionView QuickAddPopup;
		private SecretButton TopLeftSecretLicenceBtn;
		private SecretButton TopRightSecretLicenceBtn;
		private Image LicenceExpiredImage;
		private LicenceExpiredView ExpiredInfoView;

		/// <summary>
		/// Later children draw on top, so the overlays must stay after the screen layout. All
		/// bounds are proportional: the module bar's (0, 0, 0.05, 1) spans the left 5% at full
		/// height.
		/// </summary>
		private void InitializeComponent()
		{
			this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.SetBinding(EventListTodayView.LicenceExpiredProperty, new Binding("LicenceExpired"));
            this.SetBinding(EventListTodayView.ShowSecretButtonsProperty, new Binding("SecretButtonsVisible"));
            this.SetBinding(EventListTodayView.ProfileWizardStepDirectionToNextProperty, new Binding("ProfileWizardStepNextDirection"));
            this.SetBinding(EventListTodayView.ProfileWizardCurrentViewProperty, new Binding("ProfileWizzardStepView"));
            this.SetBinding(EventListTodayView.UserInactivityProperty, new Binding("NoTouchFromUser"));
            this.SetBinding(EventListTodayView.ProfilePhotoVisibleProperty, new Binding("PhotoVisible"));
            this.SetBinding(EventListTodayView.WeatherInfoVisibleProperty, new Binding("WeatherInfoVisible"));
            this.SetBinding(EventListTodayView.ExpireLicenceMessageVisibleProperty, new Binding("ExpireLicenceMessageVisible"));

            ModulesBar = new ProfileModulesBar();
            ModulesBar.Style = (Style)Application.Current.Resources["ProfileScreen_ModuleButton"];
            ModulesBar.SetBinding(ProfileModulesBar.ButtonPressedColorProperty, new Binding("DayBackgroundColour"));
            ModulesBar.SetBinding(ProfileModulesBar.SelectedButtonProperty, new Binding("SelectedModuleBarButton"));
            ModulesBar.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.0, 0.0, 0.05, 1.0));
            ModulesBar.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            this.Children.Add(ModulesBar);

            AbsoluteLayout screenLayout = new AbsoluteLayout();
            screenLayout.SetBinding(AbsoluteLayout.LayoutBoundsProperty, new Binding("ScreenBounds"));
            screenLayout.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);

            AbsoluteLayout leftPanel = new AbsoluteLayout();
            leftPanel.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.0, 0.03, 0.31, 0.79));
            leftPanel.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);

            StyledLabel nameLabel = new StyledLabel();
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            nameLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Center);
            nameLabel.SetValue(StyledLabel.FontNormalizedSizeProperty, 40f);
            nameLabel.SetValue(Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
            nameLabel.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.0, 0.0, 1.0, 0.1));
            nameLabel.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            nameLabel.Style = (Style)Application.Current.Resources["ProfileScreen_PrimaryLabel"];
            var invertConverter = (IValueConverter)Application.Current.Resources["Invert"];
            nameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ProfileSetupWizardVisible", BindingMode.Default, invertConverter));
            leftPanel.Children.Add(nameLabel);

            StyledLabel typedNameLabel = new StyledLabel();
            typedNameLabel.SetBinding(Label.TextProperty, new Binding("TypedProfileName"));
            typedNameLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Center);
            typedNameLabel.SetValue(StyledLabel.FontNormalizedSizeProperty, 40f);
            typedNameLabel.SetValue(Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
            typedNameLabel.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.0, 0.0, 1.0, 0.1));
            typedNameLabel.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            typedNameLabel.Style = (Style)Application.Current.Resources["ProfileScreen_PrimaryLabel"];
            typedNameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ProfileSetupWizardVisible"));
            leftPanel.Children.Add(typedNameLabel);

            Photo = new CircleImage();
            Photo.SetBinding(CircleImage.ImgSourceProperty, new Binding("Photo"));
            Photo.SetBinding(CircleImage.EmbeddedSourceProperty, new Binding("EmbeddedPhoto"));
            Photo.SetValue(CircleImage.StrokeColorProperty, FormsParams.ProfileScreenSecondaryBackgroundColor);
            Photo.SetValue(CircleImage.NormalizedSizeProperty, (double)new OnPlatform<double>
            {
                Android = 0.0,
                iOS = 230.0,
                WinPhone = 0.0
            });
            leftPanel.Children.Add(Photo);

            ClockLayout = new ClockView();
            ClockLayout.SetBinding(ClockView.ClockTypeProperty, new Binding("ClockType"));
            ClockLayout.SetValue(ClockView.DigitalClockFontSizeProperty, 76f);
            leftPanel.Children.Add(ClockLayout);

            DayTimeInfoLayout = new DayTimeInfo();
            DayTimeInfoLayout.LabelStyle = (Style)Application.Current.Resources["ProfileScreen_PrimaryLabel"];
            DayTimeInfoLayout.SetValue(DayTimeInfo.FontNormalizedSizeProperty, 39f);
            leftPanel.Children.Add(DayTimeInfoLayout);

            WeatherInfoLayout = new WeatherInfo();
            WeatherInfoLayout.SetBinding(BindableObject.BindingContextProperty, new Binding("WeatherInfoDataContext"));
            leftPanel.Children.Add(WeatherInfoLayout);
            screenLayout.Children.Add(leftPanel);

            RightPanel = new AbsoluteLayout();
            RightPanel.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(1.0, 0.03, 0.69, 0.79));
            RightPanel.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            RightPanel.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(2.0));

            list = new StyledListView();
            list.SetBinding(ListView.ItemsSourceProperty, new Binding("EventsFiltered"));
            list.ItemTapped += this.OnTapped;
            list.SetBinding(StyledListView.ScrollToItemProperty, new Binding("NextEvent"));
            list.SetValue(VisualElement.BackgroundColorProperty, FormsParams.ProfileScreenSecondaryBackgroundColor);
            list.SetValue(ListView.SeparatorColorProperty, FormsParams.ProfileScreenSecondaryTextColor);
            list.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.5, 0.0, 1.0, 0.85));
            list.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            RightPanel.Children.Add(list);

            AbsoluteLayout rightBottom = new AbsoluteLayout();
            rightBottom.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.0, 1.0, 1.0, 0.15));
            rightBottom.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            rightBottom.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0.0, 6.0, 0.0, 0.0));

            VCallButtton = new ProfileScreenButton();
            VCallButtton.Style = (Style)Application.Current.Resources["ProfileScreen_Button"];
            VCallButtton.SetValue(StyledButton.FontNormalizedSizeProperty, 34f);
            VCallButtton.Text = (string)new TranslateExtension { Text = "VideoCallButton" }.ProvideValue(null);
            VCallButtton.SetBinding(Button.CommandProperty, new Binding("VideoCallCmd"));
            VCallButtton.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.0, 0.0, 0.325, 1.0));
            VCallButtton.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            VCallButtton.SetBinding(VisualElement.IsVisibleProperty, new Binding("VCallBtnVisible"));
            rightBottom.Children.Add(VCallButtton);

            WeekButtton = new ProfileScreenButton();
            WeekButtton.Style = (Style)Application.Current.Resources["ProfileScreen_Button"];
            WeekButtton.Text = (string)new TranslateExtension { Text = "Week" }.ProvideValue(null);
            WeekButtton.SetBinding(Button.CommandProperty, new Binding("WeekCmd"));
            WeekButtton.SetBinding(VisualElement.IsVisibleProperty, new Binding("WeekBtnVisible"));
            WeekButtton.SetValue(StyledButton.FontNormalizedSizeProperty, 34f);
            WeekButtton.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.5, 0.0, 0.325, 1.0));
            WeekButtton.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            rightBottom.Children.Add(WeekButtton);

            TomorrowButtton = new ProfileScreenButton();
            TomorrowButtton.Style = (Style)Application.Current.Resources["ProfileScreen_Button"];
            TomorrowButtton.SetValue(StyledButton.FontNormalizedSizeProperty, 34f);
            TomorrowButtton.Text = (string)new TranslateExtension { Text = "Tomorrow" }.ProvideValue(null);
            TomorrowButtton.SetBinding(Button.CommandProperty, new Binding("TomorrowCmd"));
            TomorrowButtton.SetBinding(VisualElement.IsVisibleProperty, new Binding("TomorrowBtnVisible"));
            TomorrowButtton.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(1.0, 0.0, 0.325, 1.0));
            TomorrowButtton.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            rightBottom.Children.Add(TomorrowButtton);
            RightPanel.Children.Add(rightBottom);

            StyledLabel noEventsLabel = new StyledLabel();
            noEventsLabel.Text = (string)new TranslateExtension { Text = "NoEventsForSelectedDay" }.ProvideValue(null);
            noEventsLabel.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
            noEventsLabel.SetValue(StyledLabel.FontNormalizedSizeProperty, 48f);
            noEventsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("EventsLabelVisibility"));
            noEventsLabel.Style = (Style)Application.Current.Resources["ProfileScreen_SecondaryLabel"];
            noEventsLabel.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.5, 0.0, 1.0, 0.85));
            noEventsLabel.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            noEventsLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
            noEventsLabel.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
            noEventsLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Center);
            RightPanel.Children.Add(noEventsLabel);
            screenLayout.Children.Add(RightPanel);

            AbsoluteLayout messagesLayout = new AbsoluteLayout();
            messagesLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("DayBackgroundColour"));
            messagesLayout.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(1.0, 1.0, 1.0, 0.2));
            messagesLayout.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            messagesLayout.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(2.0));

            Messages = new MessageBox();
            Messages.SetValue(VisualElement.BackgroundColorProperty, FormsParams.ProfileScreenSecondaryBackgroundColor);
            Messages.SetBinding(MessageBox.TopMessageProperty, new Binding("TopMessageData"));
            Messages.SetBinding(MessageBox.BottomMessageProperty, new Binding("BottomMessageData"));
            Messages.SetBinding(MessageBox.SelectedMessageCmdProperty, new Binding("MessageSelectedCmnd"));
            Messages.LabelStyle = (Style)Application.Current.Resources["ProfileScreen_SecondaryLabel"];
            Messages.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.5, 0.5, 1.0, 1.0));
            Messages.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            messagesLayout.Children.Add(Messages);
            screenLayout.Children.Add(messagesLayout);

            CircleView offlineStatus = new CircleView();
            offlineStatus.SetValue(CircleView.ColorProperty, new Color(1.0, 0.0, 0.0, 1.0));
            offlineStatus.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.01, 0.99, 0.008, 0.01));
            offlineStatus.SetBinding(VisualElement.IsVisibleProperty, new Binding("OfflineStatusVisible"));
            offlineStatus.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            offlineStatus.SetValue(VisualElement.WidthRequestProperty, (double)new OnPlatform<double> { iOS = 10.0 });
            offlineStatus.SetValue(VisualElement.HeightRequestProperty, (double)new OnPlatform<double> { iOS = 10.0 });
            screenLayout.Children.Add(offlineStatus);

            CircleView onlineStatus = new CircleView();
            onlineStatus.SetValue(CircleView.ColorProperty, new Color(0.0, 1.0, 0.0, 1.0));
            onlineStatus.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.01, 0.99, 0.008, 0.01));
            onlineStatus.SetBinding(VisualElement.IsVisibleProperty, new Binding("OnlineStatusVisible"));
            onlineStatus.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            onlineStatus.SetValue(VisualElement.WidthRequestProperty, (double)new OnPlatform<double> { iOS = 10.0 });
            onlineStatus.SetValue(VisualElement.HeightRequestProperty, (double)new OnPlatform<double> { iOS = 10.0 });
            screenLayout.Children.Add(onlineStatus);

            TopLeft = new SecretButton();
            TopLeft.SetBinding(Button.CommandProperty, new Binding("SecretButton1Command"));
            TopLeft.SetValue(SecretButton.WrapWordProperty, true);
            TopLeft.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.0, 0.0, 0.15, 0.15));
            TopLeft.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            TopLeft.Text = (string)new TranslateExtension { Text = "TouchHereToExit" }.ProvideValue(null);
            TopLeft.IsVisible = false;
            screenLayout.Children.Add(TopLeft);

            BottomRight = new SecretButton();
            BottomRight.SetBinding(Button.CommandProperty, new Binding("SecretButton2Command"));
            BottomRight.SetValue(SecretButton.WrapWordProperty, true);
            BottomRight.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(1.0, 1.0, 0.15, 0.15));
            BottomRight.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            BottomRight.Text = (string)new TranslateExtension { Text = "TouchHereToExit" }.ProvideValue(null);
            BottomRight.IsVisible = false;
            screenLayout.Children.Add(BottomRight);

            TopLeftPreview = new SecretButton();
            TopLeftPreview.SetBinding(Button.CommandProperty, new Binding("SecretButton1Command"));
            TopLeftPreview.SetValue(SecretButton.WrapWordProperty, true);
            TopLeftPreview.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.0, 0.0, 0.15, 0.15));
            TopLeftPreview.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            TopLeftPreview.Text = (string)new TranslateExtension { Text = "TouchHereToExit" }.ProvideValue(null);
            TopLeftPreview.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplayPreview"));
            screenLayout.Children.Add(TopLeftPreview);

            BottomRightPreview = new SecretButton();
            BottomRightPreview.SetBinding(Button.CommandProperty, new Binding("SecretButton2Command"));
            BottomRightPreview.SetValue(SecretButton.WrapWordProperty, true);
            BottomRightPreview.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(1.0, 1.0, 0.15, 0.15));
            BottomRightPreview.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            BottomRightPreview.Text = (string)new TranslateExtension { Text = "TouchHereToExit" }.ProvideValue(null);
            BottomRightPreview.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplayPreview"));
            screenLayout.Children.Add(BottomRightPreview);
            this.Children.Add(screenLayout);

            WizardCView = new ContentView();
            WizardCView.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.0, 0.0, 1.0, 1.0));
            WizardCView.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            WizardCView.SetValue(VisualElement.BackgroundColorProperty, new Color(0.0, 0.0, 0.0, 0.8156862854957581));
            WizardCView.SetBinding(VisualElement.IsVisibleProperty, new Binding("ProfileSetupWizardVisible"));
            this.Children.Add(WizardCView);

            DisplayPreview = new StyledLabel();
            DisplayPreview.Text = (string)new TranslateExtension { Text = "DisplayPreview" }.ProvideValue(null);
            DisplayPreview.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
            DisplayPreview.SetValue(StyledLabel.FontNormalizedSizeProperty, 130f);
            DisplayPreview.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplayPreview"));
            DisplayPreview.SetValue(VisualElement.InputTransparentProperty, true);
            DisplayPreview.SetValue(Label.TextColorProperty, Color.Red);
            DisplayPreview.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Center);
            DisplayPreview.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
            DisplayPreview.SetValue(VisualElement.OpacityProperty, 0.75);
            DisplayPreview.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.0, 0.0, 1.0, 1.0));
            DisplayPreview.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            this.Children.Add(DisplayPreview);

            AbsoluteLayout groupedEventLayout = new AbsoluteLayout();
            groupedEventLayout.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(1.0, 0.5, 1.0, 1.0));
            groupedEventLayout.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            groupedEventLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("GroupReminderVisible"));
            groupedEventLayout.SetValue(VisualElement.BackgroundColorProperty, new Color(0.0, 0.0, 0.0, 0.6666666865348816));

            GroupedEventPopup = new ProfileGroupedEventDetails();
            GroupedEventPopup.SetBinding(BindableObject.BindingContextProperty, new Binding("SelectedGroupingEvent"));
            GroupedEventPopup.SetBinding(ProfileGroupedEventDetails.GroupedEventsProperty, new Binding("SubEvents"));
            GroupedEventPopup.SetBinding(ProfileGroupedEventDetails.EventDoneProperty, new Binding("Done"));
            GroupedEventPopup.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.95, 0.5, 0.7, 0.9));
            GroupedEventPopup.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            groupedEventLayout.Children.Add(GroupedEventPopup);
            this.Children.Add(groupedEventLayout);

            AbsoluteLayout eventLayout = new AbsoluteLayout();
            eventLayout.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(1.0, 0.5, 1.0, 1.0));
            eventLayout.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            eventLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReminderVisible"));
            eventLayout.SetValue(VisualElement.BackgroundColorProperty, new Color(0.0, 0.0, 0.0, 0.6666666865348816));

            EventPopup = new ProfileEventDetails();
            EventPopup.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.9, 0.5, 0.7, 0.9));
            EventPopup.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            EventPopup.SetBinding(BindableObject.BindingContextProperty, new Binding("SelectedEvent"));
            EventPopup.SetBinding(ProfileEventDetails.EventDoneProperty, new Binding("Done"));
            eventLayout.Children.Add(EventPopup);
            this.Children.Add(eventLayout);

            AbsoluteLayout quickAddLayout = new AbsoluteLayout();
            quickAddLayout.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.0, 0.0, 1.0, 1.0));
            quickAddLayout.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            quickAddLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("QuickAddPopupVisible"));
            quickAddLayout.SetValue(VisualElement.BackgroundColorProperty, new Color(0.0, 0.0, 0.0, 0.6666666865348816));

            QuickAddPopup = new DisplayQuickAddActionView();
            QuickAddPopup.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.5, 0.5, 0.85, 0.51));
            QuickAddPopup.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            QuickAddPopup.SetBinding(DisplayQuickAddActionView.ViewTypeProperty, new Binding("QuickAddViewType"));
            QuickAddPopup.SetBinding(DisplayQuickAddActionView.CommLogEnabledProperty, new Binding("QuickAddCommLogButtonVisible"));
            QuickAddPopup.SetBinding(DisplayQuickAddActionView.IncludeUsersProperty, new Binding("QuickAddUsersButtonVisible"));
            QuickAddPopup.SetBinding(DisplayQuickAddActionView.PhotoEnabledProperty, new Binding("QuickAddPhotoButtonVisible"));
            quickAddLayout.Children.Add(QuickAddPopup);
            this.Children.Add(quickAddLayout);

            AbsoluteLayout licenceExpiredLayout = new AbsoluteLayout();
            licenceExpiredLayout.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.0, 0.0, 1.0, 1.0));
            licenceExpiredLayout.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            licenceExpiredLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("LicenceExpired"));
            licenceExpiredLayout.SetValue(VisualElement.InputTransparentProperty, false);
            TapGestureRecognizer recognizer = new TapGestureRecognizer();
            recognizer.SetValue(TapGestureRecognizer.NumberOfTapsRequiredProperty, 1);
            recognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ExpiredLicenceLayoutTappedCommand"));
            licenceExpiredLayout.GestureRecognizers.Add(recognizer);

            TopLeftSecretLicenceBtn = new SecretButton();
            TopLeftSecretLicenceBtn.SetBinding(Button.CommandProperty, new Binding("SecretButton1Command"));
            TopLeftSecretLicenceBtn.SetValue(SecretButton.WrapWordProperty, true);
            TopLeftSecretLicenceBtn.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.0, 0.0, 0.15, 0.15));
            TopLeftSecretLicenceBtn.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            TopLeftSecretLicenceBtn.Text = (string)new TranslateExtension { Text = "TouchHereToExit" }.ProvideValue(null);
            licenceExpiredLayout.Children.Add(TopLeftSecretLicenceBtn);

            TopRightSecretLicenceBtn = new SecretButton();
            TopRightSecretLicenceBtn.SetBinding(Button.CommandProperty, new Binding("SecretButton2Command"));
            TopRightSecretLicenceBtn.SetValue(SecretButton.WrapWordProperty, true);
            TopRightSecretLicenceBtn.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(1.0, 1.0, 0.15, 0.15));
            TopRightSecretLicenceBtn.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            TopRightSecretLicenceBtn.Text = (string)new TranslateExtension { Text = "TouchHereToExit" }.ProvideValue(null);
            licenceExpiredLayout.Children.Add(TopRightSecretLicenceBtn);

            LicenceExpiredImage = new Image();
            LicenceExpiredImage.SetValue(VisualElement.InputTransparentProperty, true);
            LicenceExpiredImage.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.0, 0.0, 1.0, 1.0));
            LicenceExpiredImage.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            LicenceExpiredImage.SetValue(Image.AspectProperty, Aspect.AspectFill);
            licenceExpiredLayout.Children.Add(LicenceExpiredImage);

            ExpiredInfoView = new LicenceExpiredView();
            ExpiredInfoView.SetValue(LicenceExpiredView.FontSizeProperty, 68f);
            ExpiredInfoView.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.5, 0.5, 0.9, 0.86));
            ExpiredInfoView.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            ExpiredInfoView.SetValue(LicenceExpiredView.IsCloseButtonVisibleProperty, true);
            ExpiredInfoView.SetValue(LicenceExpiredView.SetupLicenceButtonsVisibleProperty, false);
            licenceExpiredLayout.Children.Add(ExpiredInfoView);
            this.Children.Add(licenceExpiredLayout);

            ProfileScreenSaver screenSaver = new ProfileScreenSaver();
            screenSaver.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.0, 0.0, 1.0, 1.0));
            screenSaver.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            this.Children.Add(screenSaver);
		}
	}
}
