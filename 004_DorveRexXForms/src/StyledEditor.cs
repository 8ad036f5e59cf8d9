/*
 * Extends the Forms editor with a minimum height applied while measuring and a text colour swap
 * while disabled. It also adds bindable font size, capitalisation and return key values that this
 * class only stores. The colour swap keeps the enabled colour in a private field between disabling
 * and re-enabling.
 */
using Xamarin.Forms;

namespace DorveRex.XForms {
	public class StyledEditor : Editor {
		public static readonly BindableProperty IsInBackgroundColorProperty = BindableProperty.Create(nameof(IsInBackgroundColor), typeof(bool), typeof(StyledEditor), false);

		public bool IsInBackgroundColor {
			get { return (bool)GetValue(IsInBackgroundColorProperty); }
			set { SetValue(IsInBackgroundColorProperty, value); }
		}

		public static readonly BindableProperty FontNormalizedSizeProperty =
            BindableProperty.Create(nameof(FontNormalizedSize), typeof(float), typeof(StyledEditor), 0.0f);

        public float FontNormalizedSize {
            get { return (float)GetValue(FontNormalizedSizeProperty); }
            set { SetValue(FontNormalizedSizeProperty, value); }
        }

		private Color enabledTextColor;

		/// <summary>
		/// 编辑器最低初始高度
		/// </summary>
		public double? MinInitialHeight { get; set; }

		/// <summary>
		/// Raises only the height. With MinInitialHeight 80, a base height of 30 becomes 80, while
		/// 120 stays 120. A null, zero or negative value, or a disabled editor, keeps the base
		/// height. The one-argument SizeRequest uses the requested size as its minimum too.
		/// </summary>
		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint) {
			var result = base.OnMeasure(widthConstraint, heightConstraint);

			double height = result.Request.Height;
			if (MinInitialHeight != null && MinInitialHeight > 0 && IsEnabled) {
				if (height < MinInitialHeight) {
					height = (double)MinInitialHeight;
				}
			}

			return new SizeRequest(new Size(result.Request.Width, height));

		}

		public static readonly BindableProperty CapitalizedFirstLetterProperty = BindableProperty.Create(nameof(CapitalizedFirstLetter), typeof(bool), typeof(StyledEditor), true);

		public bool CapitalizedFirstLetter {
			get { return (bool)GetValue(CapitalizedFirstLetterProperty); }
			set { SetValue(CapitalizedFirstLetterProperty, value); }
		}

		public static readonly BindableProperty ReturnKeyProperty = BindableProperty.Create(nameof(ReturnKey), typeof(ReturnKeyType), typeof(StyledEditor), ReturnKeyType.Default);

		public ReturnKeyType ReturnKey {
			get { return (ReturnKeyType)GetValue(ReturnKeyProperty); }
			set { SetValue(ReturnKeyProperty, value); }
		}

		protected override void OnPropertyChanged(string propertyName) {
			base.OnPropertyChanged(propertyName);

			if (propertyName == IsEnabledProperty.PropertyName)
			{
				if (!IsEnabled)
				{
					// The current colour is saved before the swap, so re-enabling restores the
					// colour that was in effect when the editor was disabled.
					enabledTextColor = TextColor;
					TextColor = FormsParams.AppPrimaryTextColor;
				}
				else
				{
					TextColor = enabledTextColor;
				}
			}
		}

        public enum ReturnKeyType {
            Default,
            Go,
            Next,
            Done,
            Send,
			Search
        }
	}
}
