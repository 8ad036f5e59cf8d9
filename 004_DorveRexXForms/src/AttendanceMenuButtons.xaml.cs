/*
 * A Xamarin.Forms Grid that shows five attendance choices, each built from one frame, one label
 * and two elements whose visibility is toggled, all named in the XAML. Setting one of the five
 * command properties attaches a tap recognizer to its frame, and the tap runs that command.
 * Setting one of the five boolean selected properties swaps which of its two elements is visible
 * and switches the frame and label between accent and default colors. The five count properties
 * are only stored here for bindings. The constructor must run first so the named elements exist
 * before any property callback touches them.
 */
using System.Windows.Input;
using DorveRex.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttendanceMenuButtons : Grid
    {
        /// <summary>
        /// The callback runs only when the bound command changes, and it wires the tap on the frame
        /// to the command value at that moment. Each change adds one more recognizer to the frame's
        /// gesture list.
        /// </summary>
        public static readonly BindableProperty ArrivingButtonSelectedCommandProperty =
            BindableProperty.Create("ArrivingButtonSelectedCommand", typeof(ICommand), typeof(AttendanceMenuButtons), defaultValue: null, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                // The pattern match both checks the sender's type and gives a typed reference for
                // reaching the named elements.
                if (!(bindable is AttendanceMenuButtons view)) return;
                view.InitTapRecognizer(view.f1, view.ArrivingButtonSelectedCommand);
            });

        public static readonly BindableProperty ArrivedButtonSelectedCommandProperty =
            BindableProperty.Create("ArrivedButtonSelectedCommand", typeof(ICommand), typeof(AttendanceMenuButtons), defaultValue: null, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (!(bindable is AttendanceMenuButtons view)) return;
                view.InitTapRecognizer(view.f2, view.ArrivedButtonSelectedCommand);
            });

        public static readonly BindableProperty LeavingButtonSelectedCommandProperty =
            BindableProperty.Create("LeavingButtonSelectedCommand", typeof(ICommand), typeof(AttendanceMenuButtons), defaultValue: null, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (!(bindable is AttendanceMenuButtons view)) return;
                // Frame numbering follows the layout, not the declaration order: Leaving uses f4,
                // while NotComing uses f3.
                view.InitTapRecognizer(view.f4, view.LeavingButtonSelectedCommand);
            });

        public static readonly BindableProperty LeftButtonSelectedCommandProperty =
            BindableProperty.Create("LeftButtonSelectedCommand", typeof(ICommand), typeof(AttendanceMenuButtons), defaultValue: null, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (!(bindable is AttendanceMenuButtons view)) return;
                // Left pairs with f5, the last of the five frames.
                view.InitTapRecognizer(view.f5, view.LeftButtonSelectedCommand);
            });

        public static readonly BindableProperty NotComingButtonSelectedCommandProperty =
            BindableProperty.Create("NotComingButtonSelectedCommand", typeof(ICommand), typeof(AttendanceMenuButtons), defaultValue: null, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (!(bindable is AttendanceMenuButtons view)) return;
                // NotComing is the third frame, f3, even though its command property is declared
                // last.
                view.InitTapRecognizer(view.f3, view.NotComingButtonSelectedCommand);
            });

        public ICommand ArrivingButtonSelectedCommand
        {
            get => (ICommand)GetValue(ArrivingButtonSelectedCommandProperty);
            set => SetValue(ArrivingButtonSelectedCommandProperty, value);
        }

        public ICommand ArrivedButtonSelectedCommand
        {
            get => (ICommand)GetValue(ArrivedButtonSelectedCommandProperty);
            set => SetValue(ArrivedButtonSelectedCommandProperty, value);
        }

        public ICommand LeavingButtonSelectedCommand
        {
            get => (ICommand)GetValue(LeavingButtonSelectedCommandProperty);
            set => SetValue(LeavingButtonSelectedCommandProperty, value);
        }

        public ICommand LeftButtonSelectedCommand
        {
            get => (ICommand)GetValue(LeftButtonSelectedCommandProperty);
            set => SetValue(LeftButtonSelectedCommandProperty, value);
        }
        public ICommand NotComingButtonSelectedCommand
        {
            get => (ICommand)GetValue(NotComingButtonSelectedCommandProperty);
            set => SetValue(NotComingButtonSelectedCommandProperty, value);
        }

        /// <summary>
        /// TwoWay lets a view model both read and drive the selected state. The callback refreshes
        /// the pair i11/i12 on every call. Example: going from false to true hides i11, shows i12,
        /// and highlights l1 on f1 with white text on the accent color.
        /// </summary>
        public static BindableProperty ArrivingButtonSelectedProperty = BindableProperty.Create("ArrivingButtonSelected", typeof(bool), typeof(AttendanceMenuButtons), defaultValue: false, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (!(bindable is AttendanceMenuButtons view)) return;
                var prev = (bool)oldValue;
                var _new = (bool)newValue;
                view.i11.IsVisible = !_new;
                view.i12.IsVisible = _new;

                // Colors are repainted only when the value actually flips, so a repeated value
                // does not call UpdateButton again.
                if (prev != _new)
                    view.UpdateButton(view.l1, view.f1, _new);
            });

        public static BindableProperty ArrivedButtonSelectedProperty = BindableProperty.Create("ArrivedButtonSelected", typeof(bool), typeof(AttendanceMenuButtons), defaultValue: false, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (!(bindable is AttendanceMenuButtons view)) return;
                var prev = (bool)oldValue;
                var _new = (bool)newValue;
                view.i21.IsVisible = !_new;
                view.i22.IsVisible = _new;

                if (prev != _new)
                    view.UpdateButton(view.l2, view.f2, _new);
            });

        /// <summary>
        /// Same pattern as above for NotComing, using the third set: i31/i32, l3 and f3.
        /// </summary>
        public static BindableProperty NotComingButtonSelectedProperty = BindableProperty.Create("NotComingButtonSelected", typeof(bool), typeof(AttendanceMenuButtons), defaultValue: false, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (!(bindable is AttendanceMenuButtons view)) return;
                var prev = (bool)oldValue;
                var _new = (bool)newValue;
                view.i31.IsVisible = !_new;
                view.i32.IsVisible = _new;

                if (prev != _new)
                    view.UpdateButton(view.l3, view.f3, _new);
            });

        /// <summary>
        /// Leaving uses the fourth set: i41/i42, l4 and f4.
        /// </summary>
        public static BindableProperty LeavingButtonSelectedProperty = BindableProperty.Create("LeavingButtonSelected", typeof(bool), typeof(AttendanceMenuButtons), defaultValue: false, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (!(bindable is AttendanceMenuButtons view)) return;
                var prev = (bool)oldValue;
                var _new = (bool)newValue;
                view.i41.IsVisible = !_new;
                view.i42.IsVisible = _new;

                if (prev != _new)
                    view.UpdateButton(view.l4, view.f4, _new);
            });

        /// <summary>
        /// Left uses the fifth set: i51/i52, l5 and f5.
        /// </summary>
        public static BindableProperty LeftButtonSelectedProperty = BindableProperty.Create("LeftButtonSelected", typeof(bool), typeof(AttendanceMenuButtons), defaultValue: false, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (!(bindable is AttendanceMenuButtons view)) return;
                var prev = (bool)oldValue;
                var _new = (bool)newValue;
                view.i51.IsVisible = !_new;
                view.i52.IsVisible = _new;

                if (prev != _new)
                    view.UpdateButton(view.l5, view.f5, _new);
            });

        /// <summary>
        /// The count properties have no change callback and nothing in this class reads them, so
        /// any display of them has to come from bindings outside this code-behind. Each defaults to
        /// 0.
        /// </summary>
        public static BindableProperty ArrivingCountProperty = BindableProperty.Create("ArrivingCount", typeof(int), typeof(AttendanceMenuButtons), defaultValue: 0, BindingMode.OneWay);

        public static BindableProperty ArrivedCountProperty = BindableProperty.Create("ArrivedCount", typeof(int), typeof(AttendanceMenuButtons), defaultValue: 0, BindingMode.OneWay);

        public static BindableProperty NotComingCountProperty = BindableProperty.Create("NotComingCount", typeof(int), typeof(AttendanceMenuButtons), defaultValue: 0, BindingMode.OneWay);

        public static BindableProperty LeavingCountProperty = BindableProperty.Create("LeavingCount", typeof(int), typeof(AttendanceMenuButtons), defaultValue: 0, BindingMode.OneWay);

        public static BindableProperty LeftCountProperty = BindableProperty.Create("LeftCount", typeof(int), typeof(AttendanceMenuButtons), defaultValue: 0, BindingMode.OneWay);


        public int ArrivingCount
        {
            get => (int)GetValue(ArrivingCountProperty);
            set => SetValue(ArrivingCountProperty, value);
        }

        public int ArrivedCount
        {
            get => (int)GetValue(ArrivedCountProperty);
            set => SetValue(ArrivedCountProperty, value);
        }

        public int NotComingCount
        {
            get => (int)GetValue(NotComingCountProperty);
            set => SetValue(NotComingCountProperty, value);
        }

        public int LeavingCount
        {
            get => (int)GetValue(LeavingCountProperty);
            set => SetValue(LeavingCountProperty, value);
        }

        public int LeftCount
        {
            get => (int)GetValue(LeftCountProperty);
            set => SetValue(LeftCountProperty, value);
        }


        /// <summary>
        /// Setting this from code goes through SetValue, so the same callback runs as when the
        /// value comes through a binding.
        /// </summary>
        public bool ArrivingButtonSelected
        {
            get => (bool)GetValue(ArrivingButtonSelectedProperty);
            set => SetValue(ArrivingButtonSelectedProperty, value);
        }

        public bool ArrivedButtonSelected
        {
            get => (bool)GetValue(ArrivedButtonSelectedProperty);
            set => SetValue(ArrivedButtonSelectedProperty, value);
        }

        public bool LeavingButtonSelected
        {
            get => (bool)GetValue(LeavingButtonSelectedProperty);
            set => SetValue(LeavingButtonSelectedProperty, value);
        }

        public bool LeftButtonSelected
        {
            get => (bool)GetValue(LeftButtonSelectedProperty);
            set => SetValue(LeftButtonSelectedProperty, value);
        }


        public bool NotComingButtonSelected
        {
            get => (bool)GetValue(NotComingButtonSelectedProperty);
            set => SetValue(NotComingButtonSelectedProperty, value);
        }



        /// <summary>
        /// The selected properties default to false, and the callback does not run for a default
        /// value that was never set. So the constructor applies the unselected look by hand.
        /// </summary>
        public AttendanceMenuButtons()
        {
            // Must come before everything else, because the Reset calls and visibility changes
            // below use the elements that InitializeComponent creates.
            InitializeComponent();
            Reset(l1, f1);
            Reset(l2, f2);
            Reset(l3, f3);
            Reset(l4, f4);
            Reset(l5, f5);

            // Hiding the second element of each pair matches the selected = false state. It
            // mirrors what the callbacks do when a value turns false.
            i12.IsVisible = false;
            i22.IsVisible = false;
            i32.IsVisible = false;
            i42.IsVisible = false;
            i52.IsVisible = false;
        }

        /// <summary>
        /// The lambda captures the command passed in, not the property, so a later change to the
        /// property only takes effect through the new recognizer that the property callback adds.
        /// </summary>
        public void InitTapRecognizer(Frame frame, ICommand command)
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) => Execute(command);
            frame.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// A null command is ignored. CanExecute is asked with false as its parameter, while
        /// Execute is called with null, so a command whose behavior depends on the parameter sees
        /// two different values.
        /// </summary>
        public static void Execute(ICommand command)
        {
            if (command == null) return;
            if (command.CanExecute(false))
            {
                command.Execute(null);
            }
        }

        /// <summary>
        /// Selected leads to the accent highlight; unselected restores the same default colors the
        /// constructor applies.
        /// </summary>
        public void UpdateButton(Label label, Frame frame, bool selected)
        {
            if (selected)
            {
                Highliht(label, frame);
            }
            else
            {
                Reset(label, frame);
            }
        }

        /// <summary>
        /// Selected look: white label text on the app accent background, both read from FormsParams
        /// on every call.
        /// </summary>
        void Highliht(Label label, Frame frame)
        {
            label.TextColor = Color.White;
            frame.BackgroundColor = FormsParams.AppAccentColor;
        }

        /// <summary>
        /// Unselected look: the default background and primary input text color from FormsParams.
        /// The constructor also uses this, so both start-up and deselection end in the same state.
        /// </summary>
        void Reset(Label label, Frame frame)
        {
            frame.BackgroundColor = FormsParams.AppDefaultBackgroundColor;
            label.TextColor = FormsParams.AppPrimaryInputTextColor;
        }

    }
}
