using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// The questionnaire's fields (Fields of the binding context), one below the other, each shown
    /// with the profile info template for its field type.
    /// </summary>
    public class ProfileProgressQuestionnaireView : ContentView
    {
        public ProfileProgressQuestionnaireView()
        {
            var fields = new StackLayout { Spacing = 0 };
            BindableLayout.SetItemTemplateSelector(fields, new ProfileInfoFieldDataTemplateSelector
            {
                DateFieldTemplate = new ProfileInfoDateTemplate(),
                SingleLineTextFieldTemplate = new ProfileInfoSingleLineTextTemplate(),
                MultiLineTextFieldTemplate = new ProfileInfoMultiLineTextTemplate(),
                ChoiceFieldTemplate = new ProfileInfoChoiceTemplate(),
                MultiChoiceFieldTemplate = new ProfileInfoMultiChoiceTemplate(),
                FlagFieldTemplate = new ProfileInfoFlagTemplate(),
                LinearScaleFieldTemplate = new ProfileInfoLinearScaleTemplate()
            });
            fields.SetBinding(BindableLayout.ItemsSourceProperty, "Fields");
            Content = new ScrollView { Content = fields };
        }
    }
}
