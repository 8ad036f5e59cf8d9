/*
 * Presents one event as a list cell with a title label, a category icon, a status icon and two
 * group triangle images loaded from embedded resources. Each of the six bindable properties has a
 * static changed callback that pushes its value onto a named child view. The title font size
 * depends on both FontNormalizedSize and LargeFonteventTitle, and each of their callbacks
 * recomputes it from the current pair, so the order in which they are set does not matter. Label
 * and icon positions are reapplied whenever the binding context or AdditionalLeftMargin changes.
 */
using DorveRex.Core;
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	public partial class EventItemTemplate : ViewCell
	{
		#region CTOR
		public EventItemTemplate()
		{
			InitializeComponent();

			// Property-changed callbacks do not run for a default value, so AdditionalLeftMargin
			// left at false never calls its callback. Re-running SetLabelProperties on each new
			// binding context makes sure the horizontal bounds are applied anyway.
			this.BindingContextChanged += EventItemTemplate_BindingContextChanged;

			// The resource IDs are namespace-qualified manifest names, looked up in the assembly
			// that contains this type.
			GroupClosedImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.DownTriangle.png", typeof(EventItemTemplate).GetTypeInfo().Assembly);
			GroupOpenedImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.UpTriangle.png", typeof(EventItemTemplate).GetTypeInfo().Assembly);

			// On iOS the icon keeps its natural size and is centred vertically at Y 0.5. On other
			// platforms every bound is proportional, so the icon takes 5% of the cell width and
			// half its height.
			if (Device.RuntimePlatform == Device.iOS)
			{
				AbsoluteLayout.SetLayoutFlags(CategoryIcon, AbsoluteLayoutFlags.PositionProportional);
				AbsoluteLayout.SetLayoutBounds(CategoryIcon, new Rectangle(0, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			}
			else
			{
				AbsoluteLayout.SetLayoutFlags(CategoryIcon, AbsoluteLayoutFlags.All);
				// UWP pins the icon to the top edge (Y 0), and the other non-iOS platforms centre
				// it.
				AbsoluteLayout.SetLayoutBounds(CategoryIcon, new Rectangle(0, 
					Device.RuntimePlatform == Device.UWP ? 0 : 0.5 /* center the cat color icon vertically*/, 0.05, 0.5));
			}
		}
		#endregion/CTOR

		#region EVENTs
		private void EventItemTemplate_BindingContextChanged(object sender, EventArgs e)
		{
			SetLabelProperties();
		}
		#endregion/EVENTs

		#region METHODs
		private void SetLabelProperties()
		{
			// UWP keeps the vertical text alignment set in XAML.
			if (Device.RuntimePlatform != Device.UWP) TitleLabel.VerticalTextAlignment = TextAlignment.Center;

			// Only X is rewritten here, so the Y, size and flags from the constructor are kept. On
			// iOS, PositionProportional makes the 0.05 a fraction of the cell width.
			Rectangle r = AbsoluteLayout.GetLayoutBounds(CategoryIcon);
			r.X = AdditionalLeftMargin ? 0.05 : 0;
			AbsoluteLayout.SetLayoutBounds(CategoryIcon, r);

			r = AbsoluteLayout.GetLayoutBounds(TitleLabel);
			// With the margin the title starts at 0.35 and spans 0.72. Without it, the title
			// starts at 0.22 and spans 0.77.
			r.X = AdditionalLeftMargin ? 0.35 : 0.22;
			r.Width = AdditionalLeftMargin ? 0.72 : 0.77;
			AbsoluteLayout.SetLayoutBounds(TitleLabel, r);
		}
		#endregion/METHODs

		#region STATIC METHODs
		private static void OnAdditionalLeftMarginChanged(BindableObject bindable, bool oldvalue, bool newvalue)
		{
			EventItemTemplate et = bindable as EventItemTemplate;

			// A bindable of any other type is ignored.
			if (et != null) et.SetLabelProperties();
		}

		private static void OnLabelStyleChanged(BindableObject bindable, Xamarin.Forms.Style oldvalue, Xamarin.Forms.Style newvalue)
		{
			// A null style is ignored, so TitleLabel keeps the last non-null style it was given.
			if (newvalue != null && bindable is EventItemTemplate et)
				et.TitleLabel.Style = newvalue;
		}

		private static void OnFontSizeChanged(BindableObject bindable, float oldvalue, float newvalue)
		{
			EventItemTemplate et = bindable as EventItemTemplate;

			// With LargeFonteventTitle set, a size of 2 becomes 2 ×
			// ProfileScreenEventTitleFontScaleFactor. Without it, the size is passed through
			// unchanged.
			if (et != null) 
				et.TitleLabel.FontNormalizedSize = et.LargeFonteventTitle ? FontParams.ProfileScreenEventTitleFontScaleFactor * newvalue : newvalue;
		}

		private static void OnDoneChanged(BindableObject bindable, EventDoneStatus oldvalue, EventDoneStatus newvalue)
		{
			EventItemTemplate et = bindable as EventItemTemplate;

			if (et == null) return;

			switch (newvalue)
			{
				case EventDoneStatus.Done:
					et.StatusImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.eventDone.png", typeof(EventItemTemplate).GetTypeInfo().Assembly);
					break;
				case EventDoneStatus.NotDone:
				// NotDoneWithConfirmation shares the not-done icon with NotDone.
				case EventDoneStatus.NotDoneWithConfirmation:
					et.StatusImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.eventNotDone.png", typeof(EventItemTemplate).GetTypeInfo().Assembly);
					break;
				case EventDoneStatus.Cancelled:
					et.StatusImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.eventCancelled.png", typeof(EventItemTemplate).GetTypeInfo().Assembly);
					break;
				// Any other value, including the default Future, clears the icon. The
				// property-changed callback does not run for the default value, so StatusImage has
				// no source until Done is set to a different value.
				default:
					et.StatusImage.Source = null;
					break;
			}
		}

		private static void OnCategoryNormalizedSizeChanged(BindableObject bindable, double oldvalue, double newvalue)
		{
			EventItemTemplate et = bindable as EventItemTemplate;

			if (et != null) et.CategoryIcon.NormalizedSize = newvalue;
		}

		private static void OnLargeFonteventTitleChanged(BindableObject bindable, bool oldValue, bool newValue)
		{
			EventItemTemplate et = bindable as EventItemTemplate;

			// This recomputes from the stored FontNormalizedSize rather than from the label's
			// current size, so toggling the flag on and off never scales the size twice.
			if (et != null)
				et.TitleLabel.FontNormalizedSize = newValue ? FontParams.ProfileScreenEventTitleFontScaleFactor * et.FontNormalizedSize : et.FontNormalizedSize;
		}
		#endregion/STATIC METHODs

		#region PUBLIC PROPPs
		public Style LabelStyle
		{
			get { return (Style)GetValue(LabelStyleProperty); }
			set { SetValue(LabelStyleProperty, value); }
		}

		public float FontNormalizedSize
		{
			get { return (float)GetValue(FontNormalizedSizeProperty); }
			set { SetValue(FontNormalizedSizeProperty, value); }
		}

		public double CategoryNormalizedSize
		{
			get { return (double)GetValue(CategoryNormalizedSizeProperty); }
			set { SetValue(CategoryNormalizedSizeProperty, value); }
		}

		public EventDoneStatus Done
		{
			get { return (EventDoneStatus)GetValue(DoneProperty); }
			set { SetValue(DoneProperty, value); }
		}

		public bool AdditionalLeftMargin
		{
			get { return (bool)GetValue(AdditionalLeftMarginProperty); }
			set { SetValue(AdditionalLeftMarginProperty, value); }
		}

		public bool LargeFonteventTitle
		{
			get { return (bool)GetValue(LargeFonteventTitleProperty); }
			set { SetValue(LargeFonteventTitleProperty, value); }
		}
		#endregion/PUBLIC PROPPs

		#region STATIC PROPPs
		/// <summary>
		/// With a null default, the callback first runs when a style is bound.
		/// </summary>
		public static BindableProperty LabelStyleProperty =
			BindableProperty.Create(nameof(LabelStyle), typeof(Xamarin.Forms.Style), typeof(EventItemTemplate), null,
				BindingMode.OneWay, null, (bindable, oldValue, newValue) => { OnLabelStyleChanged(bindable, (Xamarin.Forms.Style)oldValue, (Xamarin.Forms.Style)newValue); });

		/// <summary>
		/// With a default of 0, the callback does not run and TitleLabel's size stays as set in
		/// XAML until a value other than 0 is bound.
		/// </summary>
		public static readonly BindableProperty FontNormalizedSizeProperty =
			BindableProperty.Create(nameof(FontNormalizedSize), typeof(float), typeof(EventItemTemplate), default(float), BindingMode.OneWay, null,
				(bindable, oldValue, newValue) => { OnFontSizeChanged(bindable, (float)oldValue, (float)newValue); });

		public static readonly BindableProperty CategoryNormalizedSizeProperty =
			BindableProperty.Create(nameof(CategoryNormalizedSize), typeof(double), typeof(EventItemTemplate), default(double), BindingMode.OneWay, null,
				(bindable, oldValue, newValue) => { OnCategoryNormalizedSizeChanged(bindable, (double)oldValue, (double)newValue); });

		/// <summary>
		/// Because Future is the default, binding Future to a fresh cell triggers no callback.
		/// </summary>
		public static readonly BindableProperty DoneProperty =
			BindableProperty.Create(nameof(Done), typeof(EventDoneStatus), typeof(EventItemTemplate), EventDoneStatus.Future,
				BindingMode.OneWay, null, (bindable, oldValue, newValue) => { OnDoneChanged(bindable, (EventDoneStatus)oldValue, (EventDoneStatus)newValue); });

		public static readonly BindableProperty AdditionalLeftMarginProperty =
			BindableProperty.Create(nameof(AdditionalLeftMargin), typeof(bool), typeof(EventItemTemplate), false /* default */, BindingMode.OneWay, null,
				(bindable, oldValue, newValue) => { OnAdditionalLeftMarginChanged(bindable, (bool)oldValue, (bool)newValue); });

		/// <summary>
		/// Setting this flag rescales the current FontNormalizedSize straight away, so the size can
		/// be bound before or after the flag.
		/// </summary>
		public static readonly BindableProperty LargeFonteventTitleProperty =
			BindableProperty.Create(nameof(LargeFonteventTitle), typeof(bool), typeof(EventItemTemplate), false /* default */, BindingMode.OneWay, null,
				(bindable, oldValue, newValue) => { OnLargeFonteventTitleChanged(bindable, (bool)oldValue, (bool)newValue); });
		#endregion/STATIC PROPPs
	}
}
