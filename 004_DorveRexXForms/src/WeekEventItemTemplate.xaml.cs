/*
 * Displays one week event as a list cell whose bindable properties are pushed onto its child
 * controls: TitleLabel gets the style and font size, CategoryIcon gets its size and horizontal
 * offset, and StatusImage gets an icon chosen from the done status. Each property-changed callback
 * fires only when a value actually changes, so default values are never forwarded to the children.
 * The constructor sets per-platform layout bounds for CategoryIcon. SetLabelProperties later
 * overwrites only the X (and the title's width) of those bounds, both when the binding context
 * changes and when AdditionalLeftMargin changes.
 */
using System;
using DorveRex.Core;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace DorveRex.XForms
{
    public partial class WeekEventItemTemplate : ViewCell
    {
        public Style LabelStyle
        {
            get => (Style)GetValue(LabelStyleProperty);
            set => SetValue(LabelStyleProperty, value);
        }

        public float FontNormalizedSize
        {
            get => (float)GetValue(FontNormalizedSizeProperty);
            set => SetValue(FontNormalizedSizeProperty, value);
        }

        public double CategoryNormalizedSize
        {
            get => (double)GetValue(CategoryNormalizedSizeProperty);
            set => SetValue(CategoryNormalizedSizeProperty, value);
        }

        public EventDoneStatus Done
        {
            get => (EventDoneStatus)GetValue(DoneProperty);
            set => SetValue(DoneProperty, value);
        }

        public bool AdditionalLeftMargin
        {
            get => (bool)GetValue(AdditionalLeftMarginProperty);
            set => SetValue(AdditionalLeftMarginProperty, value);
        }

        /// <summary>
        /// When the new value is null, the callback does nothing, so clearing LabelStyle leaves the
        /// last applied style on TitleLabel.
        /// </summary>
        public static BindableProperty LabelStyleProperty = BindableProperty.Create(nameof(LabelStyle), typeof(Style), typeof(WeekEventItemTemplate), null, BindingMode.TwoWay,
                       propertyChanged: (bindable, oldValue, newValue) => OnLabelStyleChanged(bindable, (Style)oldValue, (Style)newValue));


        /// <summary>
        /// The default is 0, and the callback runs only on change, so TitleLabel keeps its own font
        /// size until a different value is bound.
        /// </summary>
        public static readonly BindableProperty FontNormalizedSizeProperty = BindableProperty.Create(propertyName: nameof(FontNormalizedSize),
            returnType: typeof(float),
            declaringType: typeof(WeekEventItemTemplate),
            defaultValue: default(float),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => OnFontSizeChanged(bindable, (float)oldValue, (float)newValue)
        );

        /// <summary>
        /// Forwarded to CategoryIcon.NormalizedSize; as with the font size, the default of 0 is
        /// never pushed to the icon.
        /// </summary>
        public static readonly BindableProperty CategoryNormalizedSizeProperty = BindableProperty.Create(propertyName: nameof(CategoryNormalizedSize),
            returnType: typeof(double),
            declaringType: typeof(WeekEventItemTemplate),
            defaultValue: default(double),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => OnCategoryNormalizedSizeChanged(bindable, (double)oldValue, (double)newValue)
        );

        /// <summary>
        /// Default is Future, so a cell whose Done is never set shows no status icon, because
        /// OnDoneChanged maps Future to a null source. The callback runs only when the value
        /// changes, so setting Future again never triggers it.
        /// </summary>
        public static readonly BindableProperty DoneProperty = BindableProperty.Create(propertyName: nameof(Done),
            returnType: typeof(EventDoneStatus),
            declaringType: typeof(WeekEventItemTemplate),
            defaultValue: EventDoneStatus.Future,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => OnDoneChanged(bindable, (EventDoneStatus)oldValue, (EventDoneStatus)newValue)
        );

        /// <summary>
        /// Changing this value re-runs SetLabelProperties, so the offsets update without waiting
        /// for a new binding context.
        /// </summary>
        public static readonly BindableProperty AdditionalLeftMarginProperty = BindableProperty.Create(propertyName: nameof(AdditionalLeftMargin),
            returnType: typeof(bool),
            declaringType: typeof(WeekEventItemTemplate),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => OnAdditionalLeftMarginChanged(bindable, (bool)oldValue, (bool)newValue)
        );

        public WeekEventItemTemplate()
        {
            InitializeComponent();

            // On iOS only the position is proportional and the size is AutoSize, so Y 0.5 centers
            // the icon vertically at its natural size. Elsewhere the whole rectangle is
            // proportional: 5% of the width and half the height, at Y 0 on UWP and 0.7 on other
            // platforms.
            if (Device.RuntimePlatform == Device.iOS)
            {
                AbsoluteLayout.SetLayoutFlags(CategoryIcon, AbsoluteLayoutFlags.PositionProportional);
                AbsoluteLayout.SetLayoutBounds(CategoryIcon, new Rectangle(0, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            }
            else
            {
                AbsoluteLayout.SetLayoutFlags(CategoryIcon, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(CategoryIcon, new Rectangle(0, Device.RuntimePlatform == Device.UWP ? 0 : 0.7, 0.05, 0.5));
            }

            // The layout is recomputed each time the cell gets a new binding context, so the
            // bounds follow the cell's current AdditionalLeftMargin.
            BindingContextChanged += EventItemTemplate_BindingContextChanged;

            GroupClosedImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.DownTriangle.png");
            GroupOpenedImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.UpTriangle.png");
        }

        private void EventItemTemplate_BindingContextChanged(object sender, EventArgs e)
        {
            SetLabelProperties();
        }

        /// <summary>
        /// The existing bounds are read first and only X (plus the title's width) is replaced, so
        /// the Y and height values set in the constructor survive. For example, with
        /// AdditionalLeftMargin true the icon moves to X 0.04 and the title to X 0.26 with width
        /// 0.63. With it false, the values are 0, 0.21 and 0.69. The method depends only on
        /// AdditionalLeftMargin, so running it from both triggers gives the same result.
        /// </summary>
        private void SetLabelProperties()
        {
            // UWP keeps the label's own vertical alignment; every other platform centers the title
            // text.
            if (Device.RuntimePlatform != Device.UWP)
            {
                TitleLabel.VerticalTextAlignment = TextAlignment.Center;
            }

            var rect = AbsoluteLayout.GetLayoutBounds(CategoryIcon);
            rect.X = AdditionalLeftMargin ? 0.04 : 0;
            AbsoluteLayout.SetLayoutBounds(CategoryIcon, rect);

            rect = AbsoluteLayout.GetLayoutBounds(TitleLabel);
            rect.X = AdditionalLeftMargin ? 0.26 : 0.21;
            rect.Width = AdditionalLeftMargin ? 0.63 : 0.69;
            AbsoluteLayout.SetLayoutBounds(TitleLabel, rect);            
        }

        /// <summary>
        /// Both values are ignored; the layout is rebuilt from the property's current value.
        /// </summary>
        private static void OnAdditionalLeftMarginChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            if (bindable is WeekEventItemTemplate view)     
                view.SetLabelProperties();            
        }

        private static void OnLabelStyleChanged(BindableObject bindable, Style oldvalue, Style newvalue)
        {
            if (newvalue != null && bindable is WeekEventItemTemplate view)
            {
                view.TitleLabel.Style = newvalue;
            }
        }

        private static void OnFontSizeChanged(BindableObject bindable, float oldvalue, float newvalue)
        {
            if (bindable is WeekEventItemTemplate view)
            {
                view.TitleLabel.FontNormalizedSize = newvalue;
            }
        }

        private static void OnDoneChanged(BindableObject bindable, EventDoneStatus oldvalue, EventDoneStatus newvalue)
        {
            if (bindable is WeekEventItemTemplate view)
            {
                // NotDone and NotDoneWithConfirmation share one icon, so the confirmation
                // distinction does not show in this cell.
                switch (newvalue)
                {
                    case EventDoneStatus.Done:
                        view.StatusImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.eventDone.png");
                        break;

                    case EventDoneStatus.NotDone:
                    case EventDoneStatus.NotDoneWithConfirmation:
                        view.StatusImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.eventNotDone.png");
                        break;

                    case EventDoneStatus.Cancelled: 
                        view.StatusImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.eventCancelled.png");
                        break;

                    // Future and any other unlisted status clear the icon. The image stays
                    // visible only through DoneMarkerVisible.
                    default:
                        view.StatusImage.Source = null;
                        break;
                }
            }
        }

        /// <summary>
        /// The icon's size comes only from this bound value; its position comes from the
        /// constructor and SetLabelProperties.
        /// </summary>
        private static void OnCategoryNormalizedSizeChanged(BindableObject bindable, double oldvalue, double newvalue)
        {
            if (bindable is WeekEventItemTemplate view)
            {
                view.CategoryIcon.NormalizedSize = newvalue;
            }
        }
    }
}
