/*
 * Adds one bindable separator color to the Xamarin.Forms TableView, kept in the bindable-property
 * store so styles and bindings can set it.
 */
namespace DorveRex.XForms
{
    using Xamarin.Forms;

    public class StyledTableView : TableView
    {
        public StyledTableView()
        {

        }

        #region SeparatorColor
        /// <summary>
        /// Starts as Color.Default until a style, binding or setter supplies a value.
        /// </summary>
        public static readonly BindableProperty SeparatorColorProperty =
            BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(StyledTableView), Color.Default);

        public Color SeparatorColor
        {
            get => (Color)GetValue(SeparatorColorProperty);
            set => SetValue(SeparatorColorProperty, value);
        }
        #endregion
    }
}
