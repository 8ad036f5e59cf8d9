using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Details of an attendee: the profile's info fields (InfoFields of the binding context).
    /// </summary>
    public class InOutDetailsPage : ContentPage
    {
        public InOutDetailsPage()
        {
            SetDynamicResource(StyleProperty, "DefaultBackgroundColor");
            var fields = new LifeStoryView();
            fields.SetBinding(LifeStoryView.FieldsProperty, "InfoFields");
            Content = fields;
        }
    }
}
