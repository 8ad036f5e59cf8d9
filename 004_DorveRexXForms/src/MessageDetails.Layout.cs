/*
 * Builds the message editor in code, binding every control to the binding context and swapping
 * birthday fields against date and time fields.
 */
using System;
using Xamarin.Forms;
using UsingResxLocalization;

namespace DorveRex.XForms
{
	public partial class MessageDetails : Xamarin.Forms.ScrollView
	{
		private StyledEditor MsgEntry;
		private StyledEditor NoteEntry;
		private StyledEditor Days;
		private StyledEditor Year;

		private static string Translate(string key)
		{
			// Runs the markup extension directly, with no service provider, to get the localized
			// text.
			return (string)((Xamarin.Forms.Xaml.IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
		}

		private void InitializeComponent()
		{
			Color accentColor = FormsParams.AppAccentLightColor;
			Color textColor = FormsParams.AppDefaultBackgroundColor;
			var invert = (IValueConverter)Application.Current.Resources["Invert"];
			var allTrue = (IMultiValueConverter)Application.Current.Resources["AllTrueConverter"];

			Padding = new Thickness(0);

			var root = new StackLayout
			{
				WidthRequest = 600,
				HorizontalOptions = LayoutOptions.Center,
				Padding = new Thickness(0)
			};

			var details = new StackLayout
			{
				Padding = new Thickness(6),
				Spacing = 0,
				BackgroundColor = accentColor
			};

			// Message type selection
			var typeLayout = new StackLayout();
			typeLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("CreatingNewMessage"));
			typeLayout.Children.Add(new Label
			{
				Text = Translate("Type"),
				TextColor = textColor,
				VerticalOptions = LayoutOptions.End
			});
			var typeButtons = new SegmentedButtonView();
			typeButtons.SetBinding(SegmentedButtonView.ItemsProperty, new Binding("MessageTypes"));
			typeButtons.SetBinding(SegmentedButtonView.SelectedIndexProperty, new Binding("SelectedMessagageIndex"));
			typeButtons.HeightRequest = 40;
			typeButtons.VerticalOptions = LayoutOptions.Fill;
			typeButtons.HorizontalOptions = LayoutOptions.Center;
			typeButtons.BackgroundColor = textColor;
			typeLayout.Children.Add(typeButtons);
			details.Children.Add(typeLayout);

			// Message label with validation
			var titleLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Margin = new Thickness(0, 0, 0, 6)
			};
			var messageLabel = new Label
			{
				TextColor = textColor,
				VerticalOptions = LayoutOptions.End
			};
			messageLabel.SetBinding(Label.TextProperty, new Binding("MessageLabel"));
			titleLayout.Children.Add(messageLabel);
			var titleValidation = new ValidationLabel();
			titleValidation.SetBinding(ValidationLabel.ValidatedProperty, new Binding("TitleValidated"));
			titleValidation.VerticalOptions = LayoutOptions.Start;
			titleLayout.Children.Add(titleValidation);
			details.Children.Add(titleLayout);

			// Message text
			MsgEntry = new StyledEditor();
			MsgEntry.SetBinding(Editor.TextProperty, new Binding("MessageContent"));
			MsgEntry.SetBinding(Editor.PlaceholderProperty, new Binding("MessagePlaceholder"));
			MsgEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
			MsgEntry.SetValue(StyledEditor.IsInBackgroundColorProperty, true);
			MsgEntry.VerticalOptions = LayoutOptions.Center;
			MsgEntry.SetValue(Editor.TextColorProperty, textColor);
			MsgEntry.SetValue(Editor.PlaceholderColorProperty, textColor);
			MsgEntry.SetValue(StyledEditor.ReturnKeyProperty, StyledEditor.ReturnKeyType.Done);
			MsgEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBirthdayMessage", converter: invert));
			MsgEntry.SetBinding(InputView.IsReadOnlyProperty, new Binding("CanEdit", converter: invert));
			var msgValidator = new MessageLengthValidator();
			msgValidator.SetBinding(MessageLengthValidator.MaxLengthProperty, new Binding("MaxMessageLength"));
			msgValidator.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: MsgEntry));
			MsgEntry.Behaviors.Add(msgValidator);
			details.Children.Add(MsgEntry);

			// Birthday name
			NoteEntry = new StyledEditor();
			NoteEntry.SetBinding(Editor.TextProperty, new Binding("Birthname"));
			NoteEntry.SetBinding(Editor.PlaceholderProperty, new Binding("BirthdayPlaceholder"));
			NoteEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
			NoteEntry.SetValue(StyledEditor.IsInBackgroundColorProperty, true);
			NoteEntry.VerticalOptions = LayoutOptions.Center;
			NoteEntry.SetValue(Editor.TextColorProperty, textColor);
			NoteEntry.SetValue(Editor.PlaceholderColorProperty, textColor);
			NoteEntry.SetValue(StyledEditor.ReturnKeyProperty, StyledEditor.ReturnKeyType.Done);
			NoteEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBirthdayMessage"));
			NoteEntry.SetBinding(InputView.IsReadOnlyProperty, new Binding("CanEdit", converter: invert));
			var noteValidator = new MessageLengthValidator();
			noteValidator.SetValue(MessageLengthValidator.MaxLengthProperty, 40);
			NoteEntry.Behaviors.Add(noteValidator);
			details.Children.Add(NoteEntry);

			// Birthdate
			var birthdayLayout = new StackLayout();
			birthdayLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBirthdayMessage"));

			var birthGrid = new Grid();
			birthGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			birthGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			birthGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			birthGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			birthGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			birthGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var birthdateTitle = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 6, 0, 0) : new Thickness(0)
			};
			Grid.SetColumnSpan(birthdateTitle, 2);
			birthdateTitle.Children.Add(new Label
			{
				Text = Translate("Birthdate"),
				VerticalOptions = LayoutOptions.End,
				TextColor = textColor
			});
			var dateValidation = new ValidationLabel();
			dateValidation.SetBinding(ValidationLabel.ValidatedProperty, new Binding("DateValidated"));
			dateValidation.VerticalOptions = LayoutOptions.Start;
			birthdateTitle.Children.Add(dateValidation);
			birthGrid.Children.Add(birthdateTitle);

			Days = new StyledEditor();
			Days.SetBinding(Editor.TextProperty, new Binding("BirthDay"));
			Days.SetValue(StyledEditor.IsInBackgroundColorProperty, true);
			Days.VerticalOptions = LayoutOptions.Center;
			Days.Placeholder = Translate("Date");
			Days.SetValue(Editor.PlaceholderColorProperty, textColor);
			Days.SetValue(Editor.TextColorProperty, textColor);
			Days.SetValue(StyledEditor.ReturnKeyProperty, StyledEditor.ReturnKeyType.Done);
			Days.Keyboard = Keyboard.Numeric;
			Grid.SetColumn(Days, 0);
			Grid.SetRow(Days, 1);
			Days.SetBinding(InputView.IsReadOnlyProperty, new Binding("CanEdit", converter: invert));
			var daysValidator = new MessageLengthValidator();
			daysValidator.SetValue(MessageLengthValidator.MaxLengthProperty, 2);
			Days.Behaviors.Add(daysValidator);
			birthGrid.Children.Add(Days);

			var monthPicker = new BindablePicker();
			monthPicker.Title = "Month of birth:";
			monthPicker.SetValue(BindablePicker.IsInBackgroundColorProperty, true);
			monthPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("Months"));
			monthPicker.SetBinding(Picker.SelectedIndexProperty, new Binding("BirthMonth"));
			monthPicker.SetValue(Picker.TextColorProperty, textColor);
			Grid.SetColumn(monthPicker, 1);
			Grid.SetRow(monthPicker, 1);
			monthPicker.SetBinding(VisualElement.InputTransparentProperty, new Binding("CanEdit", converter: invert));
			birthGrid.Children.Add(monthPicker);

			Year = new StyledEditor();
			Year.SetBinding(Editor.TextProperty, new Binding("BirthYear"));
			Year.Placeholder = Translate("IDontKnowTheBirthyear");
			Year.SetValue(Editor.PlaceholderColorProperty, textColor);
			Year.SetValue(StyledEditor.IsInBackgroundColorProperty, true);
			Year.VerticalOptions = LayoutOptions.Center;
			Year.SetValue(Editor.TextColorProperty, textColor);
			Year.SetValue(StyledEditor.ReturnKeyProperty, StyledEditor.ReturnKeyType.Done);
			Year.Keyboard = Keyboard.Numeric;
			Grid.SetColumn(Year, 2);
			Grid.SetRow(Year, 1);
			Year.SetBinding(InputView.IsReadOnlyProperty, new Binding("CanEdit", converter: invert));
			var yearValidator = new MessageLengthValidator();
			yearValidator.SetValue(MessageLengthValidator.MaxLengthProperty, 4);
			Year.Behaviors.Add(yearValidator);
			birthGrid.Children.Add(Year);

			var showAge = new CheckBoxView();
			showAge.SetBinding(CheckBoxView.CheckedProperty, new Binding("ShowAge"));
			showAge.VerticalOptions = LayoutOptions.Center;
			showAge.SetValue(CheckBoxView.BorderColorProperty, Color.White);
			showAge.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowAgeCheckBoxEnabled"));
			showAge.SetBinding(VisualElement.InputTransparentProperty, new Binding("CanEdit", converter: invert));
			showAge.DefaultText = Translate("ShowAge");
			Grid.SetRow(showAge, 2);
			Grid.SetColumnSpan(showAge, 2);
			showAge.SetValue(CheckBoxView.TextColorProperty, textColor);
			birthGrid.Children.Add(showAge);

			birthdayLayout.Children.Add(birthGrid);
			details.Children.Add(birthdayLayout);

			// Date and times
			double timeRowSpacing = 0;
			if (Device.RuntimePlatform == Device.iOS)
				timeRowSpacing = 6;
			else if (Device.RuntimePlatform == Device.Android)
				timeRowSpacing = 2;

			var timeGrid = new Grid
			{
				Margin = new Thickness(0, 6, 0, 0),
				RowSpacing = timeRowSpacing
			};
			timeGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBirthdayMessage", converter: invert));
			timeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			timeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			timeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			timeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			timeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			timeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			var datePicker = new StyledDatePicker();
			datePicker.SetBinding(DatePicker.DateProperty, new Binding("DateValidFrom"));
			datePicker.VerticalOptions = LayoutOptions.Center;
			datePicker.Format = "ddd, d MMM yyyy";
			datePicker.SetValue(StyledDatePicker.IsInBackgroundColorProperty, true);
			datePicker.SetValue(DatePicker.TextColorProperty, textColor);
			datePicker.HorizontalOptions = LayoutOptions.FillAndExpand;
			datePicker.SetBinding(VisualElement.InputTransparentProperty, new Binding("CanEdit", converter: invert));
			timeGrid.Children.Add(datePicker);

			var startLabel = new StyledLabel();
			Grid.SetColumn(startLabel, 2);
			startLabel.SetBinding(Label.TextProperty, new Binding("StartTimeLabel"));
			startLabel.VerticalOptions = LayoutOptions.Center;
			startLabel.SetValue(Label.TextColorProperty, textColor);
			startLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("FullDay", converter: invert));
			timeGrid.Children.Add(startLabel);

			var startPicker = new StyledTimePicker();
			Grid.SetColumn(startPicker, 3);
			startPicker.SetBinding(TimePicker.TimeProperty, new Binding("StartTime"));
			startPicker.VerticalOptions = LayoutOptions.Center;
			startPicker.SetValue(StyledTimePicker.IsInBackgroundColorProperty, true);
			startPicker.SetValue(TimePicker.TextColorProperty, textColor);
			startPicker.SetBinding(VisualElement.InputTransparentProperty, new Binding("CanEdit", converter: invert));
			startPicker.SetBinding(VisualElement.IsVisibleProperty, new MultiBinding
			{
				Converter = allTrue,
				Bindings =
				{
					new Binding("IsMenuMessage", converter: invert),
					new Binding("FullDay", converter: invert)
				}
			});
			timeGrid.Children.Add(startPicker);

			var endLabel = new StyledLabel();
			Grid.SetRow(endLabel, 1);
			Grid.SetColumn(endLabel, 2);
			endLabel.SetBinding(Label.TextProperty, new Binding("EndTimeLabel"));
			endLabel.VerticalOptions = LayoutOptions.Center;
			endLabel.SetValue(Label.TextColorProperty, textColor);
			endLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("FullDay", converter: invert));
			endLabel.HorizontalOptions = LayoutOptions.End;
			timeGrid.Children.Add(endLabel);

			var endPicker = new StyledTimePicker();
			Grid.SetRow(endPicker, 1);
			Grid.SetColumn(endPicker, 3);
			endPicker.SetBinding(TimePicker.TimeProperty, new Binding("EndTime"));
			endPicker.VerticalOptions = LayoutOptions.Center;
			endPicker.SetValue(StyledTimePicker.IsInBackgroundColorProperty, true);
			endPicker.SetValue(TimePicker.TextColorProperty, textColor);
			endPicker.SetBinding(VisualElement.InputTransparentProperty, new Binding("CanEdit", converter: invert));
			endPicker.SetBinding(VisualElement.IsVisibleProperty, new MultiBinding
			{
				Converter = allTrue,
				Bindings =
				{
					new Binding("IsMenuMessage", converter: invert),
					new Binding("FullDay", converter: invert)
				}
			});
			timeGrid.Children.Add(endPicker);

			var wholeDay = new CheckBoxView();
			wholeDay.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsMenuMessage", converter: invert));
			Grid.SetRow(wholeDay, 1);
			Grid.SetColumnSpan(wholeDay, 2);
			wholeDay.SetBinding(CheckBoxView.CheckedProperty, new Binding("FullDay"));
			wholeDay.VerticalOptions = LayoutOptions.Center;
			wholeDay.SetValue(CheckBoxView.BorderColorProperty, Color.White);
			wholeDay.SetBinding(VisualElement.InputTransparentProperty, new Binding("CanEdit", converter: invert));
			wholeDay.SetValue(CheckBoxView.TextColorProperty, textColor);
			wholeDay.DefaultText = Translate("WholeDay");
			timeGrid.Children.Add(wholeDay);

			details.Children.Add(timeGrid);
			root.Children.Add(details);

			// Repetition and sharing sections
			var sections = new StackLayout
			{
				Padding = new Thickness(5),
				Spacing = 0
			};

			var recurrence = new ExpandableLayout();
			recurrence.HeaderTitle = Translate("REPETITION");
			recurrence.SetValue(ExpandableLayout.IconProperty, "DorveRex.XForms.Images.EventSectionRecurrence.png");
			recurrence.SetBinding(ExpandableLayout.HeaderTappedCommandProperty, new Binding("RecurrenceTappedCommand"));
			recurrence.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBirthdayMessage", converter: invert));
			recurrence.SetBinding(ExpandableLayout.IsReadOnlyProperty, new Binding("CanEdit", converter: invert));
			var recurrenceLabel = new Label { LineBreakMode = LineBreakMode.WordWrap };
			recurrenceLabel.SetBinding(Label.TextProperty, new Binding("RecurrenceTypeLabel"));
			recurrence.Content = recurrenceLabel;
			sections.Children.Add(recurrence);

			var sharing = new ExpandableLayout();
			sharing.HeaderTitle = Translate("SHARING");
			sharing.SetValue(ExpandableLayout.IconProperty, "DorveRex.XForms.Images.EventSectionSharring.png");
			sharing.SetBinding(ExpandableLayout.HeaderTappedCommandProperty, new Binding("ShareMsgCommand"));
			sharing.SetValue(ExpandableLayout.InfoIconVisibleProperty, true);
			sharing.SetBinding(ExpandableLayout.NotPurchasedProperty, new Binding("HasEventsSharingNot"));
			sharing.SetBinding(ExpandableLayout.NotPurchasedCommandProperty, new Binding("NotPurchasedCommand"));
			sharing.SetBinding(ExpandableLayout.InfoIconTappedCommandProperty, new Binding("InfoSharringCommand"));
			sharing.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowEventsSharing"));
			sharing.SetBinding(ExpandableLayout.IsReadOnlyProperty, new Binding("CanEdit", converter: invert));
			var sharedProfilesLabel = new Label { LineBreakMode = LineBreakMode.WordWrap };
			sharedProfilesLabel.SetBinding(Label.TextProperty, new Binding("SharedProfilesText"));
			sharing.Content = sharedProfilesLabel;
			sections.Children.Add(sharing);

			root.Children.Add(sections);

			var modifiedLabel = new Label();
			modifiedLabel.SetBinding(Label.TextProperty, new Binding("ModifiedText"));
			root.Children.Add(modifiedLabel);

			Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
			Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
			nameScope.RegisterName("MsgEntry", MsgEntry);
			nameScope.RegisterName("NoteEntry", NoteEntry);
			nameScope.RegisterName("Days", Days);
			nameScope.RegisterName("Year", Year);

			Content = root;
		}
	}
}
