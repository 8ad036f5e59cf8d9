/*
 * Builds a list cell that shows an event's title, a category icon and a status marker, with
 * bindable properties that push their values into child views declared in XAML. Each property's
 * change callback casts the bindable to this cell and, if the cast succeeds, updates a named
 * child: the label style and normalized font size go to TitleLabel, and the category size goes to
 * CategoryIcon. Done and ShowDoneMarkerAlways both go through RefreshDoneStatus, which picks an
 * image and chooses which of the two status images is visible. The constructor must call
 * InitializeComponent first, because every later step touches the named children it creates.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DorveRex.Core;

namespace DorveRex.XForms {
	public partial class GroupedEventItemTemplate : ViewCell {
		

		/// <summary>
		/// Sets the starting marker state directly, because change callbacks do not run for a
		/// property's default value. Until Done is first set, the not-done image is the visible
		/// one.
		/// </summary>
		public GroupedEventItemTemplate () {
			InitializeComponent ();

			this.InfoCardIcon.Source = ImageSource.FromResource ("DorveRex.XForms.Images.InfoCard.png");
			this.StatusDoneImage.Source = ImageSource.FromResource ("DorveRex.XForms.Images.GroupEventDone.png");
			this.StatusNotDoneImage.Source = ImageSource.FromResource ("DorveRex.XForms.Images.GroupEventNotDone.png");
			this.StatusNotDoneImage.IsVisible = true;
			this.StatusDoneImage.IsVisible = false;

			// On other platforms the icon's whole box is proportional. In a 400 by 60 layout it is
			// 20 wide and 30 high, placed at x 0 and y (60 - 30) * 0.5 = 15, so it sits vertically
			// centred at the left edge.
			if (Device.RuntimePlatform == Device.iOS) {
				AbsoluteLayout.SetLayoutFlags (this.CategoryIcon, AbsoluteLayoutFlags.PositionProportional);
				AbsoluteLayout.SetLayoutBounds (this.CategoryIcon, new Rectangle (0.0, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize)); // custom-sized icon is not scaling in iOS
			} else {
				AbsoluteLayout.SetLayoutFlags (this.CategoryIcon, AbsoluteLayoutFlags.All);
				AbsoluteLayout.SetLayoutBounds (this.CategoryIcon, new Rectangle (0, 0.5, 0.05, 0.5));
			}
		}


		static void OnLabelStyleChanged (BindableObject bindable, Style oldvalue, Style newvalue) {
			GroupedEventItemTemplate control = bindable as GroupedEventItemTemplate;
			// A null style is ignored, so clearing LabelStyle leaves TitleLabel with the last
			// style it was given.
			if (newvalue != null && control != null) {
				control.TitleLabel.Style = newvalue;
			}
		}

		public Style LabelStyle {
			get { return (Style)GetValue (LabelStyleProperty); }
			set { SetValue (LabelStyleProperty, value); }
		}


		public static BindableProperty LabelStyleProperty = BindableProperty.Create ("LabelStyle", typeof(Style), typeof(GroupedEventItemTemplate), 
			propertyChanged: (bindable, oldValue, newValue) => {
				OnLabelStyleChanged (bindable, (Style)oldValue, (Style)newValue);
			}
		);


		public static readonly BindableProperty FontNormalizedSizeProperty = BindableProperty.Create (
			propertyName: "FontNormalizedSize",
			returnType: typeof(float),
			declaringType: typeof(GroupedEventItemTemplate),
			defaultValue: 0.0f,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: (bindable, oldValue, newValue) => {
				OnFontSizeChanged(bindable, (float)oldValue, (float)newValue);
			}
		);

		/// <summary>
		/// Forwards every new size, including 0, to TitleLabel unchanged. The title label itself
		/// decides how the normalized value becomes a font size.
		/// </summary>
		static void OnFontSizeChanged (BindableObject bindable, float oldvalue, float newvalue) {
			GroupedEventItemTemplate control = bindable as GroupedEventItemTemplate;
			if (control != null) {
				control.TitleLabel.FontNormalizedSize = (float)newvalue;
			}
		}
		public float FontNormalizedSize {
			get { return (float)GetValue(FontNormalizedSizeProperty); }
			set { SetValue(FontNormalizedSizeProperty, value); }
		}


		public static readonly BindableProperty CategoryNormalizedSizeProperty = BindableProperty.Create(
			propertyName: "CategoryNormalizedSize",
			returnType: typeof(double),
			declaringType: typeof(GroupedEventItemTemplate),
			defaultValue: 0.0,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: (bindable, oldValue, newValue) => {
				OnCategoryNormalizedSizeChanged(bindable, (double)oldValue, (double)newValue);
			}
		);

		/// <summary>
		/// The value is passed to CategoryIcon as is. The zero default reaches the icon only
		/// through an explicit set, since defaults do not trigger this callback.
		/// </summary>
		static void OnCategoryNormalizedSizeChanged(BindableObject bindable, double oldvalue, double newvalue) {
			GroupedEventItemTemplate control = bindable as GroupedEventItemTemplate;
			if (control != null)
			{
				control.CategoryIcon.NormalizedSize = (double)newvalue;
			}
		}
		public double CategoryNormalizedSize{
			get { return (double)GetValue(CategoryNormalizedSizeProperty); }
			set { SetValue(CategoryNormalizedSizeProperty, value); }
		}


		public static readonly BindableProperty DoneProperty = BindableProperty.Create (
			propertyName: "Done",
			returnType: typeof(EventDoneStatus),
			declaringType: typeof(GroupedEventItemTemplate),
			defaultValue: EventDoneStatus.Future,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: (bindable, oldValue, newValue) => {
				OnDoneChanged(bindable, (EventDoneStatus)oldValue, (EventDoneStatus)newValue);
			}
		);

		/// <summary>
		/// The old value is not used; only the new status decides the marker.
		/// </summary>
		static void OnDoneChanged(BindableObject bindable, EventDoneStatus oldvalue, EventDoneStatus newvalue){
			GroupedEventItemTemplate control = bindable as GroupedEventItemTemplate;	
			if (control != null)
			{
				RefreshDoneStatus(control, newvalue);
			}
		}

		public EventDoneStatus Done{
			get{ return (EventDoneStatus)GetValue(DoneProperty); }
			set{ SetValue(DoneProperty, value); }
		}


		public static readonly BindableProperty ShowDoneMarkerAlwaysProperty = BindableProperty.Create (
			propertyName: "ShowDoneMarkerAlways",
			returnType:  typeof(bool),
			declaringType: typeof(GroupedEventItemTemplate),
			defaultValue: false,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: (bindable, oldValue, newValue) => {
				OnShowDoneMarkerAlwaysChanged(bindable, (bool)oldValue, (bool)newValue);
			}
		);

		static void OnShowDoneMarkerAlwaysChanged(BindableObject bindable, bool oldValue, bool newValue) {
			GroupedEventItemTemplate control = bindable as GroupedEventItemTemplate;
			if (control != null) {
				// The NotDone image depends on this flag, so the current Done value is redrawn
				// whenever the flag changes.
				RefreshDoneStatus(control, control.Done);
			}
		}


		public bool ShowDoneMarkerAlways{
			get { return (bool)GetValue(ShowDoneMarkerAlwaysProperty); }
			set { SetValue(ShowDoneMarkerAlwaysProperty, value); }
		}


		/// <summary>
		/// After each call, exactly one of the two status images is visible. The done slot only
		/// ever shows the done picture, and every other status reuses the not-done slot with a
		/// different picture.
		/// </summary>
		static void RefreshDoneStatus(GroupedEventItemTemplate layout, EventDoneStatus status) {
			switch(status){
				case EventDoneStatus.Done:
					layout.StatusDoneImage.Source = ImageSource.FromResource ("DorveRex.XForms.Images.GroupEventDone.png");
					layout.StatusNotDoneImage.IsVisible = false;
					layout.StatusDoneImage.IsVisible = true;
					break;
				case EventDoneStatus.NotDoneWithConfirmation:
					layout.StatusNotDoneImage.Source = ImageSource.FromResource ("DorveRex.XForms.Images.GroupEventNotDone.png");
					layout.StatusDoneImage.IsVisible = false;
					layout.StatusNotDoneImage.IsVisible = true;
					break;
				case EventDoneStatus.NotDone:
					// With ShowDoneMarkerAlways false, a plain NotDone event shows the future
					// picture, so it looks like an event not yet due. With the flag true, it shows
					// the not-done picture, the same as NotDoneWithConfirmation.
					layout.StatusNotDoneImage.Source = layout.ShowDoneMarkerAlways ? 
						ImageSource.FromResource ("DorveRex.XForms.Images.GroupEventNotDone.png") :
						ImageSource.FromResource ("DorveRex.XForms.Images.GroupEventFuture.png");
					layout.StatusDoneImage.IsVisible = false;
					layout.StatusNotDoneImage.IsVisible = true;
					break;
				// Cancelled reuses the not-done image slot with the cancelled picture, so tapping
				// it still runs DoneCommand.
				case EventDoneStatus.Cancelled:
					layout.StatusNotDoneImage.Source = ImageSource.FromResource ("DorveRex.XForms.Images.eventCancelled.png");
					layout.StatusDoneImage.IsVisible = false;
					layout.StatusNotDoneImage.IsVisible = true;					break;
				// Future, the default Done value, and any other status land here. They look like
				// a future event but still take the tap as DoneCommand.
				default:
					layout.StatusNotDoneImage.Source = ImageSource.FromResource ("DorveRex.XForms.Images.GroupEventFuture.png");
					layout.StatusNotDoneImage.IsVisible = true;
					layout.StatusDoneImage.IsVisible = false;
					break;
			}
		}

	}
}
