/*
 * Shows event details with a toolbar whose delete item is added or removed through the bindable
 * DeleteButtonVisible property. Each new binding context first strips the delete item, so it
 * reappears only when the property later changes to true. When the page appears it asks the bound
 * model to refresh, and the back button runs the model's CancelCommand if it has one.
 */
using Xamarin.Forms;

using System.Windows.Input;
using System.Reflection;
using UsingResxLocalization;
using Xamarin.Forms.Xaml;
using DorveRex.Core;

namespace DorveRex.XForms
{
    public partial class EventDetailsPageCompact : ContentPage
    {
        public bool DeleteButtonVisible
        {
            get
            {
                return (bool)GetValue(DeleteButtonVisibleProperty);
            }
            set
            {
                SetValue(DeleteButtonVisibleProperty, value);
            }
        }

        /// <summary>
        /// Two-way with default false; the change callback runs only when the value actually
        /// changes.
        /// </summary>
        public static BindableProperty DeleteButtonVisibleProperty = BindableProperty.Create(nameof(DeleteButtonVisible), typeof(bool), typeof(EventDetailsPageCompact), false, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnDeleteButtonVisibleChanged(bindable, (bool)oldValue, (bool)newValue));

        public EventDetailsPageCompact()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == "iOS")
            {
                // On iOS the page uses the application-wide resource dictionary in place of its
                // own.
                Resources = Application.Current.Resources;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            ToolbarItems.Remove(DeleteBtn);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var model = BindingContext as IModelRefresher;
            if (model != null)
                model.RefreshModel();
        }

        static void OnDeleteButtonVisibleChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            var content = bindable as EventDetailsPageCompact;
            if (content != null)
            {
                if (newvalue)
                {
                    // Index 1 puts delete after the first item, e.g. [Save, Cancel] becomes [Save,
                    // Delete, Cancel]; with zero or one item it is not added.
                    if (content.ToolbarItems.Count > 1)
                        content.ToolbarItems.Insert(1, content.DeleteBtn);
                }
                else
                    content.ToolbarItems.Remove(content.DeleteBtn);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // CancelCommand is found by reflection, so any binding context type with that property
            // qualifies.
            if (BindingContext != null && BindingContext.GetType().GetRuntimeProperty("CancelCommand") != null)
            {
                var property = BindingContext.GetType().GetRuntimeProperty("CancelCommand");
                var command = (ICommand)property.GetValue(BindingContext);

                if (command.CanExecute(null))
                    command.Execute(null);

                // Returning true consumes the back press even when CanExecute is false, so the
                // page is not popped by default handling.
                return true;
            }

            return base.OnBackButtonPressed();
        }
    }
}
