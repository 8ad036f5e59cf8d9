/*
 * Builds the row template for the view's events: a two-column grid with the item's Title on the
 * left and a translated status word on the right. Triggers on the item's Done and Checked values
 * choose that word. It also declares the bindable EventDone property, whose changes are forwarded
 * to OnEventDoneChanged.
 */
using UsingResxLocalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	public partial class EventSummaryView : StackLayout
	{
        /// <summary>
        /// Bindable status of the event; TwoWay by default, so a binding source receives changes
        /// made here. Starts as NotDone.
        /// </summary>
        public static BindableProperty EventDoneProperty =
           BindableProperty.Create("EventDone", typeof(DorveRex.Core.EventDoneStatus), typeof(EventSummaryView), DorveRex.Core.EventDoneStatus.NotDone, defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => {
               // Old and new values arrive as object and are cast back to EventDoneStatus before
               // forwarding.
               OnEventDoneChanged(bindable, (DorveRex.Core.EventDoneStatus)oldValue, (DorveRex.Core.EventDoneStatus)newValue);
            });

        private static DataTemplate CreateEventItemTemplate()
        {
            // The factory runs once per displayed item, so each row gets its own grid and labels.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                // Star widths split the space by ratio: 72 and 18 give the title 72/90 = 80% and
                // the status 20%.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(72, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(18, GridUnitType.Star) });

                var titleLabel = new StyledLabel
                {
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                titleLabel.SetBinding(Label.TextProperty, "Title");
                grid.Children.Add(titleLabel);

                var statusLabel = new StyledLabel
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                // The title label keeps the default column 0, so only the status label needs
                // placing.
                Grid.SetColumn(statusLabel, 1);

                var notDoneTrigger = new MultiTrigger(typeof(StyledLabel));
                // The NotDone text applies only while both Done and Checked match "False".
                notDoneTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("Done"), Value = "False" });
                notDoneTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("Checked"), Value = "False" });
                notDoneTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = Translate("NotDone") });
                statusLabel.Triggers.Add(notDoneTrigger);

                // The Done and Checked triggers are independent, each setting its own translated
                // text.
                var doneTrigger = new DataTrigger(typeof(StyledLabel)) { Binding = new Binding("Done"), Value = "True" };
                doneTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = Translate("Done") });
                statusLabel.Triggers.Add(doneTrigger);

                var checkedTrigger = new DataTrigger(typeof(StyledLabel)) { Binding = new Binding("Checked"), Value = "True" };
                checkedTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = Translate("Checked") });
                statusLabel.Triggers.Add(checkedTrigger);

                grid.Children.Add(statusLabel);
                return grid;
            });
        }

        private static object Translate(string key)
        {
            // The translation extension is called directly with no service provider.
            return ((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
	}
}
