namespace DorveRex.XForms {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class InOutPresencesPage : global::Xamarin.Forms.ContentPage {
        
        public InOutPresencesPage() {
            this.InitializeComponent();
        }
    }
}
