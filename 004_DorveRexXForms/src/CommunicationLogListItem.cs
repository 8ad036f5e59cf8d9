/*
 * Defines a list cell for communication log entries whose layout is built by InitializeComponent,
 * with two one-way bindable properties. A font size bound to the cell is passed to five of its
 * labels by a static change callback, so those labels follow the bound size. The confirmation
 * status property starts as NotConfimred.
 */
using Xamarin.Forms;
using DorveRex.Core;

namespace DorveRex.XForms
{
    public partial class CommunicationLogListItem : ViewCell
    {
        public static readonly BindableProperty ConfirmedProperty = BindableProperty.Create(propertyName: "Confirmed", returnType: typeof(CommunicationLogEntryStatus), declaringType: typeof(CommunicationLogListItem), defaultValue: CommunicationLogEntryStatus.NotConfimred, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => OnConfirmedChanged(bindable, (CommunicationLogEntryStatus)oldValue, (CommunicationLogEntryStatus)newValue));

        /// <summary>
        /// The default of 0.0f does not pass the callback's positive-value check, so the labels
        /// keep their own sizes until a positive size is bound.
        /// </summary>
        public static readonly BindableProperty FontNormalizedSizeProperty = BindableProperty.Create(propertyName: "FontNormalizedSize", returnType: typeof(float), declaringType: typeof(CommunicationLogListItem), defaultValue: 0.0f, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => OnFontNormalizedSizeChanged(bindable, (float)oldValue, (float)newValue));

        public float FontNormalizedSize
        {
            get
            {
                return (float)GetValue(FontNormalizedSizeProperty);
            }
            set
            {
                SetValue(FontNormalizedSizeProperty, value);
            }
        }

        public CommunicationLogEntryStatus Confirmed
        {
            get
            {
                return (CommunicationLogEntryStatus)GetValue(ConfirmedProperty);
            }
            set
            {
                SetValue(ConfirmedProperty, value);
            }
        }

        /// <summary>
        /// InitializeComponent creates the named labels that OnFontNormalizedSizeChanged writes to,
        /// so a size can only reach them once construction has finished.
        /// </summary>
        public CommunicationLogListItem()
        {
            InitializeComponent();
        }

        private static void OnConfirmedChanged(BindableObject bindable, CommunicationLogEntryStatus oldvalue, CommunicationLogEntryStatus newvalue)
        {
            if(bindable is CommunicationLogListItem control)
            {
                switch(newvalue)
                {
                    case CommunicationLogEntryStatus.Confimred:
                        {
                            break; 
                        }
                    case CommunicationLogEntryStatus.NotConfimred:
                        { 
                            break; 
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Only values above zero are copied. For example, binding 1.2 sets all five labels to 1.2,
        /// while 0 or -1 leaves them unchanged. The type check skips any bindable that is not this
        /// cell.
        /// </summary>
        private static void OnFontNormalizedSizeChanged(BindableObject bindable, float oldValue, float newValue)
        {
            if(bindable is CommunicationLogListItem cmp && newValue > 0.0f)
            {
                cmp.ProfileLabel.FontNormalizedSize = newValue;
                cmp.AuthorLabel.FontNormalizedSize = newValue;
                cmp.DateLabel.FontNormalizedSize = newValue;
                cmp.EntryLabel.FontNormalizedSize = newValue;
                cmp.PersonalNoteLabel.FontNormalizedSize = newValue;
            }
        }
    }
}
