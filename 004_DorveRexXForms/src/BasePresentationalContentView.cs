/*
 * Generic base for content views that show a value of type T beside a label. It declares bindable
 * Checked, text, colour and font properties and relays changes of Checked. Checked binds two-way
 * by default, so a value set inside a subclass flows back to the bound source. On a change, the
 * property callback calls OnCheckedChanged, which raises OnCheckChanged. A subclass that overrides
 * OnCheckedChanged keeps the handler firing only by calling the base.
 */
using System;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Base of views that present a value of T (Checked) with a text beside it. Every change of
    /// Checked is passed to OnCheckChanged.
    /// </summary>
    public class BasePresentationalContentView<T> : ContentView
    {
        /// <summary>
        /// This is a settable delegate rather than an event, so assigning it replaces the handler
        /// set before and only one listener is kept.
        /// </summary>
        public EventHandler<T> OnCheckChanged { get; set; }

        /// <summary>
        /// The callback runs only when the value really changes, so setting Checked to its current
        /// value raises nothing. The default is default(T), which is false for bool.
        /// </summary>
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create(nameof(Checked), typeof(T), typeof(BasePresentationalContentView<T>), default(T), BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((BasePresentationalContentView<T>)bindable).OnCheckedChanged((T)newValue));

        public T Checked
        {
            get => (T)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }

        public static readonly BindableProperty DefaultTextProperty =
            BindableProperty.Create(nameof(DefaultText), typeof(string), typeof(BasePresentationalContentView<T>), null);

        public string DefaultText
        {
            get => (string)GetValue(DefaultTextProperty);
            set => SetValue(DefaultTextProperty, value);
        }

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(BasePresentationalContentView<T>), Color.Default);

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(BasePresentationalContentView<T>), -1.0);

        /// <summary>
        /// FontSizeConverter lets XAML give named sizes such as Large as well as plain numbers.
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public static readonly BindableProperty FontNormalizedSizeProperty =
            BindableProperty.Create(nameof(FontNormalizedSize), typeof(float), typeof(BasePresentationalContentView<T>), 0f);

        public float FontNormalizedSize
        {
            get => (float)GetValue(FontNormalizedSizeProperty);
            set => SetValue(FontNormalizedSizeProperty, value);
        }

        public static readonly BindableProperty IsBoldProperty =
            BindableProperty.Create(nameof(IsBold), typeof(bool), typeof(BasePresentationalContentView<T>), false);

        public bool IsBold
        {
            get => (bool)GetValue(IsBoldProperty);
            set => SetValue(IsBoldProperty, value);
        }

        protected virtual void OnCheckedChanged(T value)
        {
            OnCheckChanged?.Invoke(this, value);
        }
    }
}
