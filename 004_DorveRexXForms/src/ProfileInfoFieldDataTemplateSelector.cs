/*
 * Returns one of seven settable templates for each item, chosen by FieldType. It is meant for item
 * lists such as the questionnaire's bindable layout.
 */
using DorveRex.Core;
using JaltaLin.Contracts;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Picks the profile info template for a field by its FieldType; other field types, and items
    /// that are not fields, get the single-line text template.
    /// </summary>
    public class ProfileInfoFieldDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DateFieldTemplate { get; set; }
        public DataTemplate SingleLineTextFieldTemplate { get; set; }
        public DataTemplate MultiLineTextFieldTemplate { get; set; }
        public DataTemplate ChoiceFieldTemplate { get; set; }
        public DataTemplate MultiChoiceFieldTemplate { get; set; }
        public DataTemplate FlagFieldTemplate { get; set; }
        public DataTemplate LinearScaleFieldTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The as-cast with the null-conditional turns an item that is not a field into a null
            // FieldType, which matches no case. A template that was never set is returned as null.
            switch ((item as ProfileInfoFieldValue)?.FieldType)
            {
                case FieldTypes.Date:
                    return DateFieldTemplate;
                case FieldTypes.MultilineText:
                    return MultiLineTextFieldTemplate;
                case FieldTypes.Choice:
                    return ChoiceFieldTemplate;
                case FieldTypes.Multichoice:
                    return MultiChoiceFieldTemplate;
                case FieldTypes.Flag:
                    return FlagFieldTemplate;
                case FieldTypes.LinearScale:
                    return LinearScaleFieldTemplate;
                // Default covers the single-line text type and any FieldTypes value that has no
                // case above.
                default:
                    return SingleLineTextFieldTemplate;
            }
        }
    }
}
