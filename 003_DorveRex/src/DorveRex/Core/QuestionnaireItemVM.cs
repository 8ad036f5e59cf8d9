/*
 * Questionnaire subclass for binding, filled from a model by ModelHelper.CopySimpleProperties,
 * that adds display text for its timestamp.
 */
using System.ComponentModel;
using DorveRex.Core.HelperModels;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class QuestionnaireItemVM : Questionnaire, INotifyPropertyChanged
    {
        public QuestionnaireItemVM()
        {
        }

        public QuestionnaireItemVM(Questionnaire model)
        {
            ModelHelper.CopySimpleProperties(model, this);
        }

        /// <summary>
        /// A null timestamp gives an empty string; otherwise the value is converted to local time
        /// and formatted with the current culture's "G" pattern.
        /// </summary>
        public string TimeStampText => (TimeStamp == null) ? string.Empty : TimeStamp.Value.ToLocalTime().ToString("G");


        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
