/*
 * Displays a communication log entry bound to a view model. A bindable DeleteButtonVisible
 * property adds DeleteBtn to the toolbar or removes it. Each time the page appears, the model is
 * refreshed if the binding context supports it. The hardware back button is routed to the
 * context's CancelCommand, which is found by reflection.
 */
using System.Windows.Input;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;
using System.Collections.Generic;

using System.Reflection;
using DorveRex.Core;

namespace DorveRex.XForms {
    public partial class CommLogEntryPage : ContentPage {
        /// <summary>
        /// Defaults to false and binds two-way; every change runs OnDeleteButtonVisibleChanged to
        /// update the toolbar.
        /// </summary>
        public static BindableProperty DeleteButtonVisibleProperty = BindableProperty.Create("DeleteButtonVisible", typeof(bool), typeof(CommLogEntryPage), false, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => { OnDeleteButtonVisibleChanged(bindable, (bool)oldValue, (bool)newValue); });
        public bool DeleteButtonVisible {
            set { SetValue(DeleteButtonVisibleProperty, value); }
            get { return (bool)GetValue(DeleteButtonVisibleProperty); }
        }
        public CommLogEntryPage() {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS) { //iOS doesn't show ToolbarItems on child page if ToolbarItems are defined in a Style Resource. Time consuming fix so will leave as is.
                Resources = Application.Current.Resources;
            }
        }


        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();
            // DeleteBtn is taken off the toolbar for each new binding context, so it shows only
            // after DeleteButtonVisible changes to true.
            ToolbarItems.Remove(DeleteBtn);
        }


        protected override void OnAppearing() {
            base.OnAppearing();
            // The refresh runs on every appearance, including a return from a child page, when the
            // context implements IModelRefresher.
            var r = (BindingContext as IModelRefresher);
            if (r != null) { r.RefreshModel(); }
        }


        private static void OnDeleteButtonVisibleChanged(BindableObject bindable , bool oldvalue , bool newvalue) {
            var page = bindable as CommLogEntryPage;
            if (page != null) {
                if (newvalue) {
                    // The button is inserted at index 1, and only if the toolbar already has two
                    // or more items; otherwise it is not shown.
                    if (page.ToolbarItems.Count > 1) { page.ToolbarItems.Insert(1, page.DeleteBtn); }
                } else {
                    page.ToolbarItems.Remove(page.DeleteBtn);
                }
            }
        }

        protected override bool OnBackButtonPressed() {
            if (BindingContext != null && BindingContext.GetType().GetRuntimeProperty("CancelCommand") != null) {
                var cmdProp = BindingContext.GetType().GetRuntimeProperty("CancelCommand");
                var cmd = (ICommand)cmdProp.GetValue(BindingContext);
                // Returning true consumes the back press even when the command cannot execute, so
                // the page stays open in that case.
                if (cmd.CanExecute(null)) { cmd.Execute(null); }
                return true;
            } else {
                return base.OnBackButtonPressed();
            }
        }

    }
}
