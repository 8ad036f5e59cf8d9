/*
 * Displays a tappable message row: a top label, a hidden zero-height bottom label and an optional
 * left-hand image, all placed with proportional AbsoluteLayout bounds. Setting TopMessage or
 * BottomMessage stores the object, shows its ToString text and passes it to that label's tap
 * recognizer as the command parameter. Setting SelectedMessageCmd rebuilds those recognizers
 * around the new command. When the top message has a RecurenceImage string property, that embedded
 * resource is shown and the labels narrow to leave room for it. On Android and UWP the top label's
 * font size then shrinks with text length.
 */
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageBox : AbsoluteLayout
    {
        public static readonly BindableProperty TopMessageProperty = BindableProperty.Create(
             propertyName: "TopMessage",
             returnType: typeof(object),
             declaringType: typeof(MessageBox),
             defaultValue: default(object), defaultBindingMode: BindingMode.OneWay,
             propertyChanged: (bindable, oldValue, newValue) =>
             {
                 OnTopMessageChangedChanged(bindable, oldValue, newValue);
             });
        public static readonly BindableProperty BottomMessageProperty = BindableProperty.Create(
           propertyName: "BottomMessage",
           returnType: typeof(object),
           declaringType: typeof(MessageBox),
           defaultValue: default(object), defaultBindingMode: BindingMode.OneWay,
           propertyChanged: (bindable, oldValue, newValue) =>
           {
               OnBottomMessageChangedChanged(bindable, oldValue, newValue);
           });

        public static readonly BindableProperty SelectedMessageCmdProperty = BindableProperty.Create(
            propertyName: "SelectedMessageCmd",
            returnType: typeof(ICommand),
            declaringType: typeof(MessageBox),
            defaultValue: default(ICommand), defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                OnSelectedMessageCmdChanged(bindable,(ICommand)oldValue,(ICommand)newValue);
            });


        public static readonly BindableProperty LabelStyleProperty = BindableProperty.Create(
              propertyName: "LabelStyle",
              returnType: typeof(Style),
              declaringType: typeof(MessageBox),
              defaultValue: null, defaultBindingMode: BindingMode.OneWay,
              propertyChanged: (bindable, oldValue, newValue) =>
              {
                  OnLabelStyleChanged(bindable, (Style)oldValue, (Style)newValue);
              });


      


        object selMessageModel;
        /// <summary>
        /// Latest TopMessage and BottomMessage values, kept so that whichever handler runs second,
        /// message or command, can still give the tap recognizers the right object.
        /// </summary>
        object topMessageModel;
        object bottomMessageModel;
        public MessageBox()
        {
            InitializeComponent();
            // InitializeComponent creates the named labels and image, so InitViews can only
            // position them after it.
            InitViews();
        }

        public object TopMessage
        {
            get { return GetValue(TopMessageProperty); }
            set { SetValue(TopMessageProperty, value); }
        }
        public object BottomMessage
        {
            get { return GetValue(BottomMessageProperty); }
            set { SetValue(BottomMessageProperty, value); }
        }

        public ICommand SelectedMessageCmd
        {
            get { return (ICommand)GetValue(SelectedMessageCmdProperty); }
            set { SetValue(SelectedMessageCmdProperty, value); }
        }

        public Style LabelStyle
        {
            get { return (Style)GetValue(LabelStyleProperty); }
            set { SetValue(LabelStyleProperty, value); }
        }

        /// <summary>
        /// Children use proportional units (flags All), so offset is the fraction of the control's
        /// width kept free on the left for the image. With 0.1, both labels are 0.9 wide and
        /// anchored right by x = 1, next to the image's 0.1 width at x = 0. Each call also resets
        /// the top label's font size, so any length-based size must be set after it.
        /// </summary>
        private void InitViews(float offset = 0)
        {
            AbsoluteLayout.SetLayoutFlags(TopMsgLabel, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(TopMsgLabel, new Rectangle(1f, 0.5, (1 - offset), 1));
            TopMsgLabel.VerticalTextAlignment = TextAlignment.Center;


            AbsoluteLayout.SetLayoutFlags(BottomMsgLabel, AbsoluteLayoutFlags.All);
            // Height 0 at y = 1 collapses the bottom label onto the bottom edge. With IsVisible
            // false it takes no space, and no code here makes it visible again.
            AbsoluteLayout.SetLayoutBounds(BottomMsgLabel, new Rectangle(1, 1, (1 - offset), 0));
            BottomMsgLabel.IsVisible = false;

            AbsoluteLayout.SetLayoutFlags(NoteImage, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(NoteImage, new Rectangle(0, 0.5, 0.1, 0.95));

            // Base font size for each platform. On Android and UWP it is later replaced by the
            // length-based size when a top message arrives.
            if ("Android" == Device.RuntimePlatform || "UWP" == Device.RuntimePlatform)
            {
                TopMsgLabel.FontNormalizedSize = 110;
            }
            else
            {
                TopMsgLabel.FontNormalizedSize = 130;
            }
        }

        static void OnTopMessageChangedChanged(BindableObject bindable, object oldvalue, object newvalue)
        {

            MessageBox ctrl = bindable as MessageBox;
            var hasImage = false;
            if (newvalue != null)
            {
                // Reflection lets any model type carry an image. A model without this property
                // leaves the current image and layout as they were. The value is cast to string
                // and used as an embedded resource name.
                var info = newvalue.GetType().GetRuntimeProperty("RecurenceImage");
                if (info != null)
                {
                    var sourceString = info.GetValue(newvalue);
                    hasImage = !string.IsNullOrWhiteSpace(((string)sourceString));
                    ctrl.NoteImage.Source = hasImage ? ImageSource.FromResource((string)sourceString) : null;
                    // Reserves 0.1 of the width only when an image is actually shown; a blank name
                    // clears the image and restores full-width labels.
                    ctrl.InitViews(hasImage?0.1f:0);
                }
            }
            else
            {
                // A null message removes the image and gives the labels the full width again.
                ctrl.InitViews(0);
                ctrl.NoteImage.Source = null;
            }

            ctrl.topMessageModel = newvalue;
            ctrl.TopMsgLabel.Text = newvalue == null ? "" : ctrl.topMessageModel.ToString();
            // Only the first tap recognizer on each label is updated; OnSelectedMessageCmdChanged
            // leaves exactly one there.
            foreach (var reg in ctrl.TopMsgLabel.GestureRecognizers)
            {
                if (reg is TapGestureRecognizer)
                {
                    ((TapGestureRecognizer)reg).CommandParameter = ctrl.topMessageModel;
                    break;
                }
            }

            // The bottom recognizer is refreshed with the stored bottom model, which this call
            // does not change.
            foreach (var reg in ctrl.BottomMsgLabel.GestureRecognizers)
            {
                if (reg is TapGestureRecognizer)
                {
                    ((TapGestureRecognizer)reg).CommandParameter = ctrl.bottomMessageModel;
                    break;
                }
            }
            // This runs last because InitViews above may have reset the size to 110.
            if ("Android" == Device.RuntimePlatform || "UWP" == Device.RuntimePlatform)
            {
                ctrl.SetFontForTextLength(ctrl.TopMsgLabel, hasImage);
            }
        }
        static void OnBottomMessageChangedChanged(BindableObject bindable, object oldvalue, object newvalue)
        {

            MessageBox ctrl = bindable as MessageBox;

            // Visibility is not touched here, so the text stays in the hidden, zero-height label
            // set up by InitViews.
            ctrl.bottomMessageModel = newvalue;
            ctrl.BottomMsgLabel.Text = newvalue == null ? "" : ctrl.bottomMessageModel.ToString();
            foreach (var reg in ctrl.BottomMsgLabel.GestureRecognizers)
            {
                if (reg is TapGestureRecognizer)
                {
                    ((TapGestureRecognizer)reg).CommandParameter = ctrl.bottomMessageModel;
                    break;
                }
            }
        }

        static void OnSelectedMessageChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            MessageBox ctrl = bindable as MessageBox;

            ctrl.selMessageModel = newvalue;

        }

        static void OnSelectedMessageCmdChanged(BindableObject bindable, ICommand oldvalue, ICommand newvalue)
        {
            MessageBox ctrl = bindable as MessageBox;
            // Clearing first keeps a single recognizer on each label, which the message handlers
            // look for. Each new recognizer takes the stored model as its parameter, so setting
            // the command before or after the messages gives the same result.
            ctrl.TopMsgLabel.GestureRecognizers.Clear();
            ctrl.TopMsgLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = newvalue,
                CommandParameter = ctrl.topMessageModel
            });

            ctrl.BottomMsgLabel.GestureRecognizers.Clear();
            ctrl.BottomMsgLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = newvalue,
                CommandParameter = ctrl.bottomMessageModel
            });
        }


        static void OnLabelStyleChanged(BindableObject bindable, Style oldvalue, Style newvalue)
        {
            MessageBox ctrl = bindable as MessageBox;
            // A null style is ignored, so both labels keep whatever style they last had.
            if (newvalue != null && ctrl != null)
            {
                ctrl.TopMsgLabel.Style = newvalue;
                ctrl.BottomMsgLabel.Style = newvalue;

            }
        }


        /// <summary>
        /// Picks a size from the text length, one step smaller when the image takes width. For
        /// example, a 25-character text falls in the 23–30 band and gets 82 with an image or 86
        /// without. Text of 57 or more characters gets 38 or 48. Empty or whitespace text leaves
        /// the size InitViews set.
        /// </summary>
        private void SetFontForTextLength(StyledLabel label, bool imageVisible)
        {
            if (label != null && !string.IsNullOrWhiteSpace(label.Text))
            {
                if (label.Text.Length <= 15)
                {
                    label.FontNormalizedSize = 112;
                }
                else if (label.Text.Length > 15 && label.Text.Length <= 22)
                {
                    label.FontNormalizedSize = 106;
                }
                else if (label.Text.Length > 22 && label.Text.Length <= 30)
                {
                    label.FontNormalizedSize = imageVisible ? 82 : 86;
                }
                else if (label.Text.Length > 30 && label.Text.Length <= 36)
                {
                    label.FontNormalizedSize = imageVisible ? 66 : 70;
                }
                else if (label.Text.Length > 36 && label.Text.Length <= 56)
                {
                    label.FontNormalizedSize = imageVisible ? 48 : 50;
                }
                else
                {
                    label.FontNormalizedSize = imageVisible ? 38 : 48;
                }
            }
        }
    }
}
