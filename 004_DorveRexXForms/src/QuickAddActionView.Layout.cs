/*
 * Builds the quick-add panel in code rather than XAML. It registers named styles in a resource
 * dictionary, then stacks six action rows, each pairing a translated label with an image, and each
 * row's taps invoke a command looked up by path on the binding context. Three rows bind their
 * visibility to context properties. Resources must be assigned before any row is created, because
 * rows fetch their styles by key.
 */
using UsingResxLocalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    public partial class QuickAddActionView : ContentView
    {
        private Image EventImage;
        private Grid AddEventView;
        private Image CallEventImage;
        private Grid AddCallEventView;
        private Image NoteImage;
        private Grid AddNoteView;
        private Image PhotoImage;
        private Grid AddPhotoView;
        private Image UserImage;
        private Grid AddCarerView;
        private Image CommLogImage;
        private Grid AddCommLogView;

        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();

            var actionLabel = new Style(typeof(StyledLabel));
            actionLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            actionLabel.Setters.Add(new Setter { Property = VisualElement.InputTransparentProperty, Value = true });
            resources.Add("ActionLabel", actionLabel);

            var actionImage = new Style(typeof(Image));
            actionImage.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 60d });
            actionImage.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 60d });
            actionImage.Setters.Add(new Setter { Property = VisualElement.InputTransparentProperty, Value = true });
            resources.Add("ActionImage", actionImage);

            var actionFrame = new Style(typeof(MR.Gestures.Frame));
            actionFrame.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(2d) });
            actionFrame.Setters.Add(new Setter { Property = Frame.HasShadowProperty, Value = true });
            actionFrame.Setters.Add(new Setter { Property = Frame.OutlineColorProperty, Value = Color.Transparent });
            actionFrame.Setters.Add(new Setter { Property = Frame.CornerRadiusProperty, Value = 6f });
            actionFrame.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FormsParams.AppDefaultBackgroundColor });
            actionFrame.Setters.Add(new Setter { Property = Grid.ColumnProperty, Value = 3 });
            actionFrame.Setters.Add(new Setter { Property = Grid.RowSpanProperty, Value = 3 });
            resources.Add("ActionFrame", actionFrame);

            var actionFrameLabel = new Style(typeof(MR.Gestures.Frame)) { BasedOn = actionFrame };
            actionFrameLabel.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            actionFrameLabel.Setters.Add(new Setter { Property = Grid.ColumnProperty, Value = 1 });
            actionFrameLabel.Setters.Add(new Setter { Property = Grid.RowProperty, Value = 1 });
            actionFrameLabel.Setters.Add(new Setter { Property = Grid.RowSpanProperty, Value = 1 });
            actionFrameLabel.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(8d) });
            resources.Add("ActionFrameLabel", actionFrameLabel);

            var gridStyle = new Style(typeof(Grid));
            gridStyle.Setters.Add(new Setter { Property = Grid.RowSpacingProperty, Value = 2d });
            resources.Add(gridStyle);

            Margin = new Thickness(4d, 4d, 6d, 4d);
            Resources = resources;

            var stack = new StackLayout { Spacing = 6d };

            EventImage = new Image();
            AddEventView = CreateActionRow("AddEvent", "AddEventCommand", EventImage, 2d);
            stack.Children.Add(AddEventView);

            CallEventImage = new Image();
            AddCallEventView = CreateActionRow("AddCallEvent", "AddCallEventCommand", CallEventImage, 2d);
            AddCallEventView.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsDisplayUser", converter: (IValueConverter)Application.Current.Resources["Invert"]));
            stack.Children.Add(AddCallEventView);

            NoteImage = new Image();
            AddNoteView = CreateActionRow("AddMessage", "AddMsgCommand", NoteImage, 4d);
            stack.Children.Add(AddNoteView);

            PhotoImage = new Image();
            AddPhotoView = CreateActionRow("AddPhoto", "AddPhotoCommand", PhotoImage, 4d);
            stack.Children.Add(AddPhotoView);

            UserImage = new Image();
            AddCarerView = CreateActionRow("AddUser", "AddCarerCommand", UserImage, 4d);
            AddCarerView.SetBinding(VisualElement.IsVisibleProperty, new Binding("QuickAddCarerVisible"));
            stack.Children.Add(AddCarerView);

            CommLogImage = new Image();
            AddCommLogView = CreateActionRow("AddEntry", "AddCommLogCommand", CommLogImage, 4d);
            AddCommLogView.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasModifyCommLogPermission"));
            stack.Children.Add(AddCommLogView);

            Content = stack;
        }

        /// <summary>
        /// Columns are star, auto, a fixed gap of gapWidth, then auto. The label frame's style puts
        /// it centred in column 1, row 1, and the image frame spans all three rows in column 3.
        /// </summary>
        private Grid CreateActionRow(string textKey, string commandPath, Image image, double gapWidth)
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(gapWidth) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var label = new StyledLabel
            {
                Style = (Style)Resources["ActionLabel"],
                Text = (string)((IMarkupExtension)new TranslateExtension { Text = textKey }).ProvideValue(null)
            };
            var labelFrame = CreateActionFrame("ActionFrameLabel", commandPath);
            labelFrame.Content = label;
            grid.Children.Add(labelFrame);

            image.Style = (Style)Resources["ActionImage"];
            var imageFrame = CreateActionFrame("ActionFrame", commandPath);
            imageFrame.Content = image;
            grid.Children.Add(imageFrame);

            return grid;
        }

        private MR.Gestures.Frame CreateActionFrame(string styleKey, string commandPath)
        {
            // Both frames in a row get the same command, so tapping either the label or the image
            // runs it. The label and image are input-transparent, so touches reach the frame.
            var frame = new MR.Gestures.Frame { Style = (Style)Resources[styleKey] };
            frame.Down += TouchDown;
            frame.Up += TouchUp;
            frame.SetBinding(MR.Gestures.Frame.TappedCommandProperty, new Binding(commandPath));
            return frame;
        }
    }
}
