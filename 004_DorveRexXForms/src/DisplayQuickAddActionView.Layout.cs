/*
 * Builds a quick-add popup in code: a bordered frame holding a header, a Close button, a row of
 * five command tiles, and four option panels. Each button's Command is bound by path name, so the
 * BindingContext must expose those commands. Every child is placed with proportional
 * AbsoluteLayout bounds. The two carer options and the two photo options sit at the same two
 * vertical slots, so each pair occupies the same rectangles as the other.
 */
using UsingResxLocalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    public partial class DisplayQuickAddActionView : ContentView
    {
        private Image QuickAddImg;
        private StyledLabel TitleLabel;
        private ProfileScreenButton CloseBtn;
        private AbsoluteLayout AddEventLayout;
        private ProfileScreenButton AddEventBtn;
        private Image AddEventImg;
        private AbsoluteLayout AddNoteLayout;
        private ProfileScreenButton AddMessageBtn;
        private Image AddNoteImg;
        private AbsoluteLayout AddPhotoLayout;
        private ProfileScreenButton AddPhotoBtn;
        private Image AddPhotoImg;
        private AbsoluteLayout AddCarerLayout;
        private ProfileScreenButton AddCarerBtn;
        private Image AddCarerImg;
        private AbsoluteLayout AddCommLogLayout;
        private ProfileScreenButton AddCommLogBtn;
        private Image AddCommLogImg;
        private AbsoluteLayout AddFullAccessCarerLayout;
        private ProfileScreenButton AddFullAccessCarerBtn;
        private Image AddCarerFullAccessImg;
        private AbsoluteLayout AddViewOnlyAccessCarerLayout;
        private ProfileScreenButton AddViewOnlyAccessCarerBtn;
        private Image AddCarerViewOnlyAccessImg;
        private AbsoluteLayout AddFromCameraLayout;
        private ProfileScreenButton AddFromCameraBtn;
        private Image AddFromCameraImg;
        private AbsoluteLayout AddFromGalleryLayout;
        private ProfileScreenButton AddFromGalleryBtn;
        private Image AddFromGalleryImg;

        /// <summary>
        /// Resources must be assigned before CreateTile runs, because CreateTile looks its styles
        /// up there. Proportional x places a child at (parentWidth − childWidth) × x, so TitleLabel
        /// (x 0.26, width 0.6) starts at 0.26 × 0.4 = 0.104 of the width.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                {
                    "ButtonLabel", new Style(typeof(StyledLabel))
                    {
                        Setters = {
                            new Setter{ Property = StyledLabel.FontNormalizedSizeProperty, Value = 25.0f },
                            new Setter{Property = InputTransparentProperty, Value = true},

                            new Setter{ Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                            new Setter{ Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                            new Setter{ Property = Label.LineBreakModeProperty, Value = LineBreakMode.WordWrap},
                            new Setter{ Property = Label.TextColorProperty, Value = FormsParams.ProfileScreenPrimaryTextColor },
                            new Setter {Property = AbsoluteLayout.LayoutBoundsProperty, Value = new Rectangle(0.5, 1, 0.9, 0.5)},
                            new Setter {Property = AbsoluteLayout.LayoutFlagsProperty, Value = AbsoluteLayoutFlags.All},
                        }
                    }
                },
                {
                    "AddButton", new Style(typeof(ProfileScreenButton))
                    {
                        Setters = {
                            new Setter { Property = Button.BorderWidthProperty, Value = 2.0 },
                            new Setter {Property = AbsoluteLayout.LayoutBoundsProperty, Value = new Rectangle(0, 0, 1, 1)},
                            new Setter {Property = AbsoluteLayout.LayoutFlagsProperty, Value = AbsoluteLayoutFlags.All},
                        }
                    }
                },
                {
                    "ButtonImage", new Style(typeof(Image))
                    {
                        Setters = {
                            new Setter {Property = InputTransparentProperty, Value = true},
                            new Setter {Property = AbsoluteLayout.LayoutBoundsProperty, Value = new Rectangle(0.5, 0.1, 0.8, 0.48)},
                            new Setter {Property = AbsoluteLayout.LayoutFlagsProperty, Value = AbsoluteLayoutFlags.All},
                        }
                    }
                },
            };

            var frame = new AbsoluteLayout
            {
                Style = (Style)Application.Current.Resources["DefaultBackgroundColor"],
                Padding = new Thickness(6),
            };
            SetBounds(frame, new Rectangle(0, 0, 1, 1));

            //Header
            QuickAddImg = new Image();
            SetBounds(QuickAddImg, new Rectangle(0, 0.05, 0.13, 0.13));

            TitleLabel = new StyledLabel
            {
                Text = Translate("WhatWouldYouLike"),
                FontAttributes = FontAttributes.Bold,
                FontNormalizedSize = 32,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = FormsParams.ProfileScreenPrimaryTextColor,
            };
            SetBounds(TitleLabel, new Rectangle(0.26, 0.06, 0.6, 0.1));

            //Close
            CloseBtn = new ProfileScreenButton
            {
                Style = (Style)Application.Current.Resources["ProfileScreen_Button"],
                FontNormalizedSize = 30.0f,
                Text = Translate("Close"),
            };
            CloseBtn.SetBinding(Button.CommandProperty, "CloseQuicAddPopupCommand");
            SetBounds(CloseBtn, new Rectangle(1, 0, 0.2, 0.16));

            //Content
            var content = new FlexLayout
            {
                Direction = FlexDirection.Row,
                JustifyContent = FlexJustify.SpaceEvenly,
            };
            SetBounds(content, new Rectangle(0.5, 0.85, 0.99, 0.37));

            //Add Event
            AddEventLayout = CreateTile("AddEventCmd", "AddEvent", out AddEventBtn, out AddEventImg);
            //AddNote
            AddNoteLayout = CreateTile("AddMessageCmnd", "AddMessage", out AddMessageBtn, out AddNoteImg);
            //Add Photo
            AddPhotoLayout = CreateTile("AddPhotoCommand", "AddPhoto", out AddPhotoBtn, out AddPhotoImg);
            //AddCarer
            AddCarerLayout = CreateTile("AddCarerCommand", "AddUser", out AddCarerBtn, out AddCarerImg);
            //Comm Log
            AddCommLogLayout = CreateTile("AddCommLogCommand", "AddEntry", out AddCommLogBtn, out AddCommLogImg);

            content.Children.Add(AddEventLayout);
            content.Children.Add(AddNoteLayout);
            content.Children.Add(AddPhotoLayout);
            content.Children.Add(AddCarerLayout);
            content.Children.Add(AddCommLogLayout);

            //Full Access Carer Add
            AddFullAccessCarerLayout = CreateOption(new Rectangle(0.5, 0.33, 0.85, 0.28), "AddCarerWithAccessCommand", true,
                "UserWithFullAccess", out AddFullAccessCarerBtn, out AddCarerFullAccessImg);
            //Carer with ViewOnly Access Add
            AddViewOnlyAccessCarerLayout = CreateOption(new Rectangle(0.5, 0.86, 0.85, 0.28), "AddCarerWithAccessCommand", false,
                "CarerViewOnlyAccess", out AddViewOnlyAccessCarerBtn, out AddCarerViewOnlyAccessImg);
            //Add from Camera
            AddFromCameraLayout = CreateOption(new Rectangle(0.5, 0.33, 0.85, 0.28), "AddPhotoFromSourceCommand", true,
                "AddFromCamera", out AddFromCameraBtn, out AddFromCameraImg);
            //Add from Gallery
            AddFromGalleryLayout = CreateOption(new Rectangle(0.5, 0.86, 0.85, 0.28), "AddPhotoFromSourceCommand", false,
                "AddFromGallery", out AddFromGalleryBtn, out AddFromGalleryImg);

            frame.Children.Add(QuickAddImg);
            frame.Children.Add(TitleLabel);
            frame.Children.Add(CloseBtn);
            frame.Children.Add(content);
            frame.Children.Add(AddFullAccessCarerLayout);
            frame.Children.Add(AddViewOnlyAccessCarerLayout);
            frame.Children.Add(AddFromCameraLayout);
            frame.Children.Add(AddFromGalleryLayout);

            Content = new AbsoluteLayout
            {
                Padding = new Thickness(2),
                BackgroundColor = FormsParams.ProfileScreenPrimaryTextColor,
                Children =
                {
                    frame
                }
            };
        }

        private AbsoluteLayout CreateTile(string commandPath, string textKey, out ProfileScreenButton button, out Image image)
        {
            // The button fills the tile and is added first, so the image and label draw over it.
            // Their styles set InputTransparent, so taps pass through them to the button.
            button = new ProfileScreenButton
            {
                Style = (Style)Resources["AddButton"],
            };
            button.SetBinding(Button.CommandProperty, commandPath);

            image = new Image
            {
                Style = (Style)Resources["ButtonImage"],
            };

            var title = new StyledLabel
            {
                Text = Translate(textKey),
                Style = (Style)Resources["ButtonLabel"],
            };

            return new AbsoluteLayout
            {
                Margin = new Thickness(2),
                Children =
                {
                    button,
                    image,
                    title
                }
            };
        }

        /// <summary>
        /// Builds a panel whose two paired options share one command path and differ only by the
        /// true or false CommandParameter. The panel's own bounds come from the caller.
        /// </summary>
        private AbsoluteLayout CreateOption(Rectangle bounds, string commandPath, bool parameter, string textKey,
            out ProfileScreenButton button, out Image image)
        {
            button = new ProfileScreenButton
            {
                BorderWidth = 2,
                CommandParameter = parameter,
            };
            button.SetBinding(Button.CommandProperty, commandPath);
            SetBounds(button, new Rectangle(0, 0, 1, 1));

            image = new Image
            {
                InputTransparent = true,
            };
            // The image takes the left quarter, vertically centred. The title (width 0.75 at x 1)
            // is aligned to the right edge, filling the rest.
            SetBounds(image, new Rectangle(0.01, 0.5, 0.25, 0.6));

            var title = new StyledLabel
            {
                Text = Translate(textKey),
                FontNormalizedSize = 34,
                InputTransparent = true,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = FormsParams.ProfileScreenPrimaryTextColor,
            };
            SetBounds(title, new Rectangle(1, 0.5, 0.75, 0.9));

            var layout = new AbsoluteLayout
            {
                Children =
                {
                    button,
                    image,
                    title
                }
            };
            SetBounds(layout, bounds);
            return layout;
        }

        /// <summary>
        /// Flags All make every value a fraction of the parent, so (0, 0, 1, 1) fills it.
        /// </summary>
        private static void SetBounds(View view, Rectangle bounds)
        {
            AbsoluteLayout.SetLayoutBounds(view, bounds);
            AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.All);
        }

        private static string Translate(string key)
        {
            // The localization markup extension is run directly with a null service provider, and
            // its result is cast to string.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
