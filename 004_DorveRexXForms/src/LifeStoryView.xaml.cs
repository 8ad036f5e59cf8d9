/*
 * Renders a list of field values as typed child views inside the FieldsLayout container of this
 * scroll view, and scrolls to a chosen section. Setting Fields clears the container.
 * GenerateFields then adds one view for each recognized InfoFieldValue, in the order the list
 * gives them, and binds each view to its value. Setting SelectedSection looks up the child whose
 * binding context is that value and animates a scroll to it. A selection can therefore only match
 * after Fields has been built.
 */
using DorveRex.Core;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ScrollView = Xamarin.Forms.ScrollView;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LifeStoryView : ScrollView
	{
		/// <summary>
		/// Bound one-way by default. Every change runs OnFieldsChanged, which rebuilds all child
		/// views rather than comparing the old list with the new one.
		/// </summary>
		public static BindableProperty FieldsProperty = BindableProperty.Create(
			"Fields",
			typeof(IEnumerable<object>),
			typeof(LifeStoryView),
			null,
			BindingMode.OneWay,
			propertyChanged: (bindable, oldValue, newValue) => OnFieldsChanged(bindable, (IEnumerable<object>)oldValue, (IEnumerable<object>)newValue));

        public IEnumerable<object> Fields
        {
            get => (IEnumerable<object>)GetValue(FieldsProperty);
            set => SetValue(FieldsProperty, value);
        }

        /// <summary>
        /// A change triggers a scroll to the matching child. Values that are not InfoFieldValue are
        /// ignored by the handler.
        /// </summary>
        public static BindableProperty SelectedSectionProperty = BindableProperty.Create(
           "SelectedSection",
           typeof(object),
           typeof(LifeStoryView),
           null,
           BindingMode.OneWay,
           propertyChanged: (bindable, oldValue, newValue) => OnSelectedSectionChanged(bindable, oldValue, newValue));

        public object SelectedSection
        {
            get
            {
                return GetValue(SelectedSectionProperty);
            }

            set
            {
                SetValue(SelectedSectionProperty, value);
            }
        }

        public LifeStoryView ()
		{
			InitializeComponent ();
		}

        private static void OnFieldsChanged(BindableObject bindable, IEnumerable<object> oldValue, IEnumerable<object> newValue)
        {
            if (bindable is LifeStoryView view)
            {
                // The layout is cleared first, so a null or empty list leaves the view blank
                // instead of keeping stale fields.
                view.FieldsLayout.Children.Clear();

                if (newValue != null && newValue.Any())
                {
                    view.GenerateFields(newValue);
                }
            }
        }

        private void GenerateFields(IEnumerable<object> fields)
        {
            foreach (var field in fields)
            {
                View view = null;

                // Items of any other type are skipped and get no placeholder.
                if (field is InfoFieldValue value)
                {
                    switch (value.FieldType)
                    {
                        case JaltaLin.Contracts.FieldTypes.Section:
                            view = new ProfileInfoSectionFieldView();
                            // A default section still gets a view and is still added, but hidden.
                            // Its header does not show, yet it keeps its place in the layout and
                            // can still be matched by a selection.
                            if (value.DefaultSection)
                            {
                                view.IsVisible = false;
                            }
                            break;
                        case JaltaLin.Contracts.FieldTypes.Separator:
                            view = new ProfileInfoSeparatorFieldView();
                            break;
                        // Multi-line and plain text share the multi-line view.
                        case JaltaLin.Contracts.FieldTypes.MultilineText:
                            view = new ProfileInfoMultiLineTextFieldView();
                            break;
                        case JaltaLin.Contracts.FieldTypes.Text:
                            view = new ProfileInfoMultiLineTextFieldView();
                            break;
                        case JaltaLin.Contracts.FieldTypes.Date:
                            view = new ProfileInfoDateFieldView();
                            break;
                        case JaltaLin.Contracts.FieldTypes.Flag:
                            view = new ProfileInfoFlagView();
                            break;
                        case JaltaLin.Contracts.FieldTypes.Choice:
                            view = new ProfileInfoChoiceFieldView();
                            break;
                        case JaltaLin.Contracts.FieldTypes.Multichoice:
                            view = new ProfileInfoMultiChoiceFieldView();
                            break;
                        case JaltaLin.Contracts.FieldTypes.Phone:
                            view = new ProfileInfoPhoneView();
                            break;
                        // NewLine produces a plain BoxView 12 units tall as vertical spacing. It
                        // is bound to its value like the other views.
                        case JaltaLin.Contracts.FieldTypes.NewLine:
                            var spacer = new BoxView();
                            spacer.HeightRequest = 12;
                            view = spacer;
                            break;
                        case JaltaLin.Contracts.FieldTypes.Address:
                            view = new ProfileInfoAddressFieldView();
                            break;
                        case JaltaLin.Contracts.FieldTypes.LinearScale:
                            view = new ProfileInfoLinearScaleView();
                            break;
                        // Field types without a case leave view null, so nothing is added for
                        // them.
                        default:
                            break;
                    }

                    if (view != null)
                    {
                        // Binding the view to its value is what lets OnSelectedSectionChanged find
                        // this child later through its BindingContext.
                        view.BindingContext = value;
                        FieldsLayout.Children.Add(view);
                    }
                }
            }
        }

        private static void OnSelectedSectionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is LifeStoryView view && newValue is InfoFieldValue section)
            {
                // Returns the first child in layout order whose BindingContext is the selected
                // value, compared with ==. Children bound to anything else are passed over. If
                // nothing matches, no scroll happens.
                var visualElement = view.FieldsLayout.Children.FirstOrDefault(child =>
                {
                    var fieldValue = child.BindingContext as InfoFieldValue;

                    return fieldValue != null && fieldValue == section;
                });

                if (visualElement != null)
                {
                    // The scroll is animated and places the child's top at the start of the
                    // viewport. The task is not awaited, so the handler returns before the scroll
                    // finishes.
                    view.ScrollToAsync(visualElement, ScrollToPosition.Start, true).ContinueWith(t =>
                    {
                    });
                }
            }
        }
    }
}
