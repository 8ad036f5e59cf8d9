/*
 * Handles taps on the done and cancelled checkbox labels of an event series status page. Each tap
 * handler passes a status to OnTapped, which reads the series list and a command from the binding
 * context by reflection, runs the command on the tapped item, then tries to clear list selection.
 */
using JaltaLin.Contracts;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventSeriesStatusPage : ContentPage
    {
        public EventSeriesStatusPage()
        {
            InitializeComponent();
        }



        public void OnTapped(object sender, EventArgs e, EventStatuses status)
        {
            if (this.BindingContext != null)
            {
                // Properties are looked up by name at runtime, so the binding context needs no
                // fixed type; without SeriesStatus the list is empty and nothing executes.
                var seriesList = BindingContext.GetType().GetRuntimeProperty("SeriesStatus") != null ? (IList<DorveRex.Core.ViewModels.HelperModels.EventInfoVM>)BindingContext.GetType().GetRuntimeProperty("SeriesStatus").GetValue(this.BindingContext) : new List<DorveRex.Core.ViewModels.HelperModels.EventInfoVM>();

                // New selects the done command; any other status, including Cancelled, selects the
                // cancelled command.
                var command = this.BindingContext.GetType().GetRuntimeProperty(status == EventStatuses.New ? "EventSeriesDoneStatusClickedCommand" : "EventSeriesCancelledStatusClickedCommand");
                if (command != null)
                {
                    var cmdAction = (ICommand)command.GetValue(this.BindingContext);

                    foreach (var evInfoVM in seriesList)
                    {
                        // The tapped Label's binding context names the item; the command runs for
                        // each list entry equal to it, if CanExecute allows.
                        var seriesSourceEvInfoVM = (sender as Label).BindingContext as DorveRex.Core.ViewModels.HelperModels.EventInfoVM;
                        if (evInfoVM.Equals(seriesSourceEvInfoVM))
                        {
                            if (cmdAction.CanExecute(evInfoVM))
                            {
                                cmdAction.Execute(evInfoVM);
                            }
                        }
                    }
                }
            }
            //clear selection in listview
            this.ClearSelection(sender);
        }

        public void ClearSelection(object sender, ItemTappedEventArgs e)
        {
            ClearSelection(sender);
        }
        /// <summary>
        /// Only a ListView sender has its selection cleared; other senders are ignored.
        /// </summary>
        public void ClearSelection(object sender)
        {
            var list = sender as ListView;
            if (list != null)
                list.SelectedItem = null;
        }

        /// <summary>
        /// The done checkbox passes New, so OnTapped picks the done command.
        /// </summary>
        void DoneCheckbox_Tapped(object sender, EventArgs e)
        {
            this.OnTapped(sender, e, EventStatuses.New);
        }

        void CancelledCheckbox_Tapped(object sender, EventArgs e)
        {
            this.OnTapped(sender, e, EventStatuses.Cancelled);
        }
    }
}
