using DorveRex.Core;
using DorveRex.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileScreenAdHocLoginView : AbsoluteLayout
    {
        public ProfileScreenAdHocLoginView()
        {
            InitializeComponent();

            // Each user row is built in code rather than XAML; every row binds its label text to
            // the item itself, so the list's items are shown through their string form.
            UsersList.ItemTemplate = new DataTemplate(LoadDataTemplate);

            object LoadDataTemplate() {

                StyledLabel label = new StyledLabel();
                label.TextColor = FormsParams.ProfileScreenPrimaryTextColor;
                // The "." path binds to the whole item, not to one of its properties.
                label.SetBinding(Label.TextProperty, new Binding("."));
                label.FontNormalizedSize = 22;
                label.Margin = new Thickness(4, 0, 4, 0);

                ViewCell cell = new ViewCell();
                NameScope.SetNameScope(cell, new NameScope()); // If not set, the binding doesn't work - reason unknown https://forums.xamarin.com/discussion/50080/bindingcontext-is-null-sometimes-when-it-should-be-set
                cell.View = label;
                return cell;
            }
        }

        /// <summary>
        /// All four properties default to false or null and bind two-way, so changes made inside
        /// the view flow back to the bound source; each change is handed to its static handler with
        /// typed old and new values.
        /// </summary>
        public static BindableProperty QRCodeEnabledProperty = BindableProperty.Create(nameof(QRCodeEnabled), typeof(bool), typeof(ProfileScreenAdHocLoginView), false, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnQRCodeEnabledChanged(bindable, (bool)oldValue, (bool)newValue));        
        public static BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ProfileScreenAdHocLoginView), false, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnIsScanningChanged(bindable, (bool)oldValue, (bool)newValue));        
        public static BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ProfileScreenAdHocLoginView), null, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnTitleChanged(bindable, (string)oldValue, (string)newValue));        

        /// <summary>
        /// Defaults to hidden until a binding sets it true.
        /// </summary>
        public static BindableProperty LoginWithCyvimexButtonVisibleProperty = BindableProperty.Create(nameof(LoginWithCyvimexButtonVisible), typeof(bool), typeof(ProfileScreenAdHocLoginView), false, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnLoginWithCyvimexButtonVisibleChanged(bindable, (bool)oldValue, (bool)newValue));        
    }
}
