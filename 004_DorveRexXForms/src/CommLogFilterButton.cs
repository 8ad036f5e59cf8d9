/*
 * Button whose background colour follows IsSelected, using either SelectedColor or
 * UnSelectedColor. Each of the three properties calls UpdateColor when it changes, so the colour
 * comes out right whatever order XAML or bindings set them in.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Filter button of the communication log, drawn in SelectedColor while IsSelected and in
    /// UnSelectedColor otherwise.
    /// </summary>
    public class CommLogFilterButton : Button
    {
        public static readonly BindableProperty SelectedColorProperty =
            BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(CommLogFilterButton), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((CommLogFilterButton)bindable).UpdateColor());

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public static readonly BindableProperty UnSelectedColorProperty =
            BindableProperty.Create(nameof(UnSelectedColor), typeof(Color), typeof(CommLogFilterButton), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((CommLogFilterButton)bindable).UpdateColor());

        public Color UnSelectedColor
        {
            get => (Color)GetValue(UnSelectedColorProperty);
            set => SetValue(UnSelectedColorProperty, value);
        }

        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(CommLogFilterButton), false,
                propertyChanged: (bindable, oldValue, newValue) => ((CommLogFilterButton)bindable).UpdateColor());

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        private void UpdateColor()
        {
            // This runs only from the change callbacks. Until one of the three properties leaves
            // its default, BackgroundColor keeps any value set directly. For example, IsSelected
            // true with SelectedColor red gives a red background.
            BackgroundColor = IsSelected ? SelectedColor : UnSelectedColor;
        }
    }
}
