/*
 * Shows and hides a quick-add overlay on this page through the bindable QuickAddActionViewVisible
 * property. Setting it to true builds a full-size backdrop holding a QuickAddActionView and adds
 * it to PageLayout. Setting it to false removes that backdrop again. The backdrop shares the
 * page's BindingContext, so its tap command and the option bindings resolve against the page's
 * view model. The Android back button first closes the overlay, then tries the context's
 * CancelCommand, and only then falls back to default navigation.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using DorveRex.Core;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModulesPageCompact : NotifyContentPage
    {
        public ModulesPageCompact()
        {
            InitializeComponent();
        }

        #region Android Specific
        protected override void OnAppearing()
        {
            // Runs each time the page appears, so no toolbar button stays selected after returning
            // to this page.
            RootLayout.ClearButtonSelection();
        }

        protected override bool OnBackButtonPressed()
        {
            // While the overlay is open, back only closes it; returning true stops the platform
            // from also navigating back.
            if (QuickAddActionViewVisible)
            {
                QuickAddActionViewVisible = false;
                return true;
            }
            else if (BindingContext is ToolbarCommands toolbarCommands)
            {
                var cancelCommand = toolbarCommands.CancelCommand;

                // Checking CanExecute first means a disabled cancel command falls through to the
                // default back behaviour.
                if (cancelCommand != null && cancelCommand.CanExecute(null))
                {
                    cancelCommand.Execute(null);
                    return true;
                }
            }

            return base.OnBackButtonPressed();
        }
        #endregion

        #region QuickAddActionViewVisibleProperty

        /// <summary>
        /// Defaults to TwoWay, so clearing the flag from the page (as the back button does) is
        /// pushed to the bound source property.
        /// </summary>
        public static readonly BindableProperty QuickAddActionViewVisibleProperty =
            BindableProperty.Create(propertyName: "QuickAddActionViewVisible",
                                    returnType: typeof(bool),
                                    declaringType: typeof(ModulesPageCompact),
                                    defaultValue: false,
                                    defaultBindingMode: BindingMode.TwoWay,
                                    propertyChanged: (e, oldValue, newValue) => OnQuickAddActionViewVisiblePropertyChanged(e, (bool)oldValue, (bool)newValue));

        public bool QuickAddActionViewVisible
        {
            get { return (bool)GetValue(QuickAddActionViewVisibleProperty); }
            set { SetValue(QuickAddActionViewVisibleProperty, value); }
        }

        /// <summary>
        /// Id of the backdrop currently added to PageLayout, or null when none is shown.
        /// </summary>
        private Guid? quickAddViewId;

        private static void OnQuickAddActionViewVisiblePropertyChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            if (bindable is ModulesPageCompact page)
            {
                #region QuickAddView

                if (newValue)
                {
                    var quickAddView = new AbsoluteLayout
                    {
                        BackgroundColor = Color.FromHex("#E0B5B5B5")
                    };

                    // Proportional bounds of 0,0,1,1 with the All flag make the backdrop fill the
                    // whole layout.
                    AbsoluteLayout.SetLayoutBounds(quickAddView, new Rectangle(0, 0, 1, 1));
                    AbsoluteLayout.SetLayoutFlags(quickAddView, AbsoluteLayoutFlags.All);

                    var quickAddActionView = new QuickAddActionView();

                    // With PositionProportional, x 0.95 and y 0.3 put the auto-sized panel near
                    // the right edge, 30% of the way down.
                    AbsoluteLayout.SetLayoutBounds(quickAddActionView, new Rectangle(0.95, 0.3, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    AbsoluteLayout.SetLayoutFlags(quickAddActionView, AbsoluteLayoutFlags.PositionProportional);

                    quickAddView.BindingContext = page.BindingContext;

                    // Found by name via reflection, so any context type can supply it; if the
                    // property is absent, tapping the backdrop does nothing.
                    var closeQuickAddViewCommandProperty = quickAddView.BindingContext.GetType().GetRuntimeProperty("CloseQuickAddViewCommand");

                    if (closeQuickAddViewCommandProperty != null)
                    {
                        quickAddView.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = (ICommand)(closeQuickAddViewCommandProperty.GetValue(quickAddView.BindingContext))
                        });
                    }

                    // Each option binds to a permission flag on the inherited context, so an add
                    // action shows only when its permission property is true.
                    quickAddActionView.SetBinding(QuickAddActionView.AddEventVisibleProperty, "HasModifyCalendarPermission");
                    quickAddActionView.SetBinding(QuickAddActionView.AddNoteVisibleProperty, "HasModifyNotesPermission");
                    quickAddActionView.SetBinding(QuickAddActionView.AddPhotoVisibleProperty, "HasModifyGalleryPermission");
                    quickAddActionView.SetBinding(QuickAddActionView.AddCarerVisibleProperty, "HasModifyCarersPermission");
                    quickAddActionView.SetBinding(QuickAddActionView.AddCommLogVisibleProperty, "HasModifyCommLogPermission");

                    quickAddView.Children.Add(quickAddActionView);
                    // Added as the last child so it draws above the page's existing content.
                    page.PageLayout.Children.Add(quickAddView);
                    page.quickAddViewId = quickAddView.Id;
                }
                else
                {
                    if (page.quickAddViewId.HasValue)
                    {
                        // Located by the stored Id rather than a held reference, so a backdrop
                        // already gone from PageLayout is simply skipped.
                        var view = page.PageLayout.Children.FirstOrDefault(c => c.Id == page.quickAddViewId.Value);

                        if (view != null)
                        {
                            page.PageLayout.Children.Remove(view);
                            // The Id is cleared only when a removal actually happened.
                            page.quickAddViewId = null;
                        }
                    }
                }

                #endregion
            }
        }
        #endregion

    }
}
