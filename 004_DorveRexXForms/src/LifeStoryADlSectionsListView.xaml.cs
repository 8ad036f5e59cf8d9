/*
 * Hosts a list of sections in a Frame that shows a black border, rounded corners and a shadow only
 * while ShowFrame is true. The constructor sets ShowFrame to true only on Android with SDK version
 * 23 or lower. A tapped item is passed to a SectionSelectedCommand property found by reflection on
 * the binding context, and the selection is then cleared.
 */
using static DorveRex.Core.Dependentor;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class LifeStoryADlSectionsListView : Frame
    {
        /// <summary>
        /// Changes reach DrawFrame through OnShowFrameChanged, and setting the false default again
        /// raises no change, so DrawFrame isn't called then.
        /// </summary>
        public static BindableProperty ShowFrameProperty = BindableProperty.Create(nameof(ShowFrame), typeof(bool), typeof(LifeStoryADlSectionsListView), default(bool), BindingMode.OneWay, null, new BindableProperty.BindingPropertyChangedDelegate(OnShowFrameChanged), null, null, null);

        public bool ShowFrame
        {
            get => (bool)GetValue(ShowFrameProperty);
            set => SetValue(ShowFrameProperty, value);
        }

        public LifeStoryADlSectionsListView()
        {
            InitializeComponent();

            ListView.SeparatorVisibility = SeparatorVisibility.None;

            // Frame settings which work only on Android 6 and earlier
            ShowFrame = Device.RuntimePlatform == Device.Android && Core.Dependentor.Platform.GlobalInstance.GetPlatformSDKVersion() <= 23;
        }

        static void OnShowFrameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is LifeStoryADlSectionsListView listView)
                listView.DrawFrame((bool)newValue);
        }

        void DrawFrame(bool show)
        {
            BorderColor = show ? Color.Black : Color.Transparent;
            CornerRadius = show ? 16 : 0;
            HasShadow = show;
        }

        public void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var bindingContext = BindingContext;

            if (bindingContext != null)
            {
                // Found by name at runtime, so any binding context type works and one lacking the
                // property is skipped.
                var pInfo = bindingContext.GetType().GetRuntimeProperty("SectionSelectedCommand");
                if (pInfo != null)
                {
                    var command = (ICommand)pInfo.GetValue(bindingContext);
                    if (command.CanExecute(e.Item))
                        command.Execute(e.Item);
                }
            }

            // Clearing the selection leaves no row highlighted after a tap.
            ListView.SelectedItem = null;
        }
    }
}
