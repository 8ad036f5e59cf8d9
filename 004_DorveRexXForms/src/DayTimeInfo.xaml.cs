/*
 * A composite Xamarin.Forms control that lays out a day label, a date label and a day-part label
 * inside an AbsoluteLayout, with all three defined in the XAML partial. Each bindable property's
 * changed callback casts the bindable to DayTimeInfo and pushes the new value onto the three
 * labels. The visibility flag also reassigns layout bounds, so the day and date labels take over
 * the space the day-part label frees.
 */
using Xamarin.Forms;
#nullable disable
namespace DorveRex.XForms
{
	public partial class DayTimeInfo : AbsoluteLayout
	{
		public Style LabelStyle
		{
			get
			{
				return (Style)GetValue(LabelStyleProperty);
			}
			set
			{
				SetValue(LabelStyleProperty, value);
			}
		}

		public bool DayPartLabelVisible
		{
			get
			{
				return (bool)GetValue(DayPartLabelVisibleProperty);
			}
			set
			{
				SetValue(DayPartLabelVisibleProperty, value);
			}
		}

		public float FontNormalizedSize
		{
			get
			{
				return (float)GetValue(FontNormalizedSizeProperty);
			}
			set
			{
				SetValue(FontNormalizedSizeProperty, value);
			}
		}

		/// <summary>
		/// Bindings default to TwoWay. A null default means no style is pushed until one is
		/// assigned.
		/// </summary>
		public static BindableProperty LabelStyleProperty = BindableProperty.Create("LabelStyle", typeof(Style), typeof(DayTimeInfo), null, BindingMode.TwoWay, null, (BindableObject bindable, object oldValue, object newValue) => {
			OnLabelStyleChanged(bindable, (Style)oldValue, (Style)newValue);
		});

		/// <summary>
		/// Defaults to true, so the day-part label starts visible.
		/// </summary>
		public static BindableProperty DayPartLabelVisibleProperty = BindableProperty.Create("DayPartLabelVisible", typeof(bool), typeof(DayTimeInfo), true, BindingMode.TwoWay, null, (BindableObject bindable, object oldValue, object newValue) => {
			OnDayPartLabelVisibleChanged(bindable, (bool)oldValue, (bool)newValue);
		});

		public static readonly BindableProperty FontNormalizedSizeProperty = BindableProperty.Create("FontNormalizedSize", typeof(float), typeof(DayTimeInfo), 0f, BindingMode.TwoWay, null, (BindableObject bindable, object oldValue, object newValue) => {
			onFontNormalizedSizeChanged(bindable, (float)oldValue, (float)newValue);
		});

		public DayTimeInfo()
		{
			InitializeComponent();
		}

		private static void OnLabelStyleChanged(BindableObject bindable, Style oldvalue, Style newvalue)
		{
			DayTimeInfo dayTimeInfo = bindable as DayTimeInfo;
			// A null style is ignored, so the labels keep whatever style they last had instead of
			// being cleared.
			if (newvalue != null && dayTimeInfo != null)
			{
				dayTimeInfo.DayLabel.Style = newvalue;
				dayTimeInfo.DateLabel.Style = newvalue;
				dayTimeInfo.DayPartLabel.Style = newvalue;
			}
		}

		private static void onFontNormalizedSizeChanged(BindableObject bindable, float oldvalue, float newvalue)
		{
			DayTimeInfo dayTimeInfo = bindable as DayTimeInfo;
			// A float cannot be null, so every change, including back to 0, is copied to all three
			// labels.
			if (dayTimeInfo != null)
			{
				dayTimeInfo.DayLabel.FontNormalizedSize = newvalue;
				dayTimeInfo.DateLabel.FontNormalizedSize = newvalue;
				dayTimeInfo.DayPartLabel.FontNormalizedSize = newvalue;
			}
		}

		private static void OnDayPartLabelVisibleChanged(BindableObject bindable, bool oldvalue, bool newvalue)
		{
			DayTimeInfo dayTimeInfo = bindable as DayTimeInfo;
			if (dayTimeInfo != null)
			{
				dayTimeInfo.DayPartLabel.IsVisible = newvalue;
				// When shown, the day label is 0.33 tall at y 0 and the date label is 0.33 tall at
				// y 0.99, with centred text. When hidden, the day label is 0.49 tall and the date
				// label is 0.495 tall at y 0.85, aligned to the top.
				AbsoluteLayout.SetLayoutBounds(dayTimeInfo.DayLabel, new Rectangle(0.5, 0.0, 1.0, newvalue ? 0.33 : 0.49));
				AbsoluteLayout.SetLayoutBounds(dayTimeInfo.DateLabel, new Rectangle(0.5, newvalue ? 0.99 : 0.85, 1.0, newvalue ? 0.33 : 0.495));
				dayTimeInfo.DateLabel.VerticalTextAlignment = (newvalue ? TextAlignment.Center : TextAlignment.Start);
			}
		}
	}
}
