/*
 * Shows a profile field whose allowed values arrive as one comma-separated string and whose chosen
 * values live in a shared list. When Choices changes, the view reads an IsReadOnly flag from its
 * BindingContext through reflection. If editing is allowed, it builds one CheckBoxView per choice;
 * if not, it shows the selected values as text. Each check box change edits SelectedValues in
 * place and sets Modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileInfoMultiChoiceFieldView :
            Grid
    {
        /// <summary>
        /// Setting this rebuilds the view through OnChoicesChanged.
        /// </summary>
        public static BindableProperty ChoicesProperty = BindableProperty.Create(
                "Choices",
                typeof(string),
                typeof(ProfileInfoMultiChoiceFieldView),
                null,
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) => { OnChoicesChanged(bindable, (string)oldValue, (string)newValue); });


        /// <summary>
        /// This list is changed in place by CheckedChanged, not replaced, so it must be set before
        /// Choices and must allow Add and Remove.
        /// </summary>
        public static BindableProperty SelectedValuesProperty = BindableProperty.Create(
            "SelectedValues",
            typeof(IList<string>),
            typeof(ProfileInfoMultiChoiceFieldView),
            null,
            BindingMode.OneWay);


        /// <summary>
        /// Two-way, so the true value set after a user edit reaches the bound source.
        /// </summary>
        public static BindableProperty ModifiedProperty = BindableProperty.Create(
            "Modified",
            typeof(bool),
            typeof(ProfileInfoMultiChoiceFieldView),
            false,
            BindingMode.TwoWay);

        public bool Modified
        {
            get { return (bool)GetValue(ModifiedProperty); }
            set { SetValue(ModifiedProperty, value); }
        }



        public string Choices
        {
            get => (string)GetValue(ChoicesProperty);
            set => SetValue(ChoicesProperty, value);
        }

        public IList<string> SelectedValues
        {
            get => (IList<string>)GetValue(SelectedValuesProperty);
            set => SetValue(SelectedValuesProperty, value);
        }

        public ProfileInfoMultiChoiceFieldView()
        {
            InitializeComponent();
        }

        private static void OnChoicesChanged(BindableObject bindable, string oldValue, string newValue)
        {
            var view = bindable as ProfileInfoMultiChoiceFieldView;
            // Nothing is built or cleared if Choices is blank or SelectedValues is still null, so
            // Choices must change again after SelectedValues is set.
            if (view != null && !string.IsNullOrWhiteSpace(newValue) && view.SelectedValues != null)
            {
                view.flexLayout.Children.Clear();
                var isReadOnlyProperty = view.BindingContext?.GetType()?.GetRuntimeProperty("IsReadOnly");
                // A null BindingContext, or one with no IsReadOnly property, counts as read-only.
                var isReadOnly = isReadOnlyProperty == null || (bool)isReadOnlyProperty.GetValue(view.BindingContext);
                if (!isReadOnly)
                {

                    view.flexLayout.VerticalOptions = isReadOnly ? LayoutOptions.Start : LayoutOptions.StartAndExpand;
                    view.flexLayout.Direction = isReadOnly ? FlexDirection.Column : FlexDirection.Row;
                    view.flexLayout.JustifyContent = FlexJustify.End;
                    view.flexLayout.Wrap = isReadOnly ? FlexWrap.Wrap : FlexWrap.NoWrap;

                    // The split does not trim, so "A, B" gives "A" and " B", and " B" matches a
                    // selected value only if that value also starts with a space.
                    var choices = isReadOnly
                        ? newValue.Split(',').Where(c => view.SelectedValues.Contains(c)).ToList()
                        : newValue.Split(',').ToList();
                    foreach (var choice in choices)
                    {
                        var checkBox = new CheckBoxView
                        {
                            Checked = isReadOnly || view.SelectedValues.Contains(choice),
                            DefaultText = choice,
                            IsEnabled = !isReadOnly
                        };
                        if (DeviceInfo.Platform == DevicePlatform.iOS)
                        {
                            checkBox.Margin = new Thickness(0, 6, 6, 6);
                        }
                        // With no source given, this binding reads FontSize from the check box's
                        // own BindingContext.
                        checkBox.SetBinding(CheckBoxView.FontNormalizedSizeProperty, new Binding("FontSize"));
                        if (!isReadOnly)
                        {
                            checkBox.OnCheckChanged += view.CheckedChanged;
                        }
                        view.flexLayout.Children.Add(checkBox);
                    }
                }
                else
                {
                    // The selected values are joined with ", ", so ["A","B"] shows "A, B", and an
                    // empty list clears the label.
                    view.valueLabel.Text = view.SelectedValues != null && view.SelectedValues.Any()
                            ? view.SelectedValues.Aggregate((v, nv) => v + ", " + nv)
                            : null;
                }
            }
        }

        void CheckedChanged(object sender, bool value)
        {
            var c = sender as CheckBoxView;
            if (c != null)
            {
                if (value)
                {
                    // The label text is the choice itself, so the list stores exactly the split
                    // string.
                    SelectedValues.Add(c.DefaultText);
                }
                else
                {
                    // Remove drops only the first matching entry.
                    SelectedValues.Remove(c.DefaultText);
                }
                Modified = true;
            }
        }
    }
}
