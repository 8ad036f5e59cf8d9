using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveRex.Core;

[assembly:XamlCompilation(XamlCompilationOptions.Compile)]
namespace DorveRex.XForms
{	
	public partial class GuestbookEntryItem: ViewCell
	{
		#region BindingObjects

		/// <summary>
		/// Bindable so a list template can bind each row's status; the default Future equals the
		/// initial value, so the callback only fires once a different status is set.
		/// </summary>
		public static readonly BindableProperty SignedProperty =
			BindableProperty.Create(nameof(Signed), typeof(EventDoneStatus), typeof(GuestbookEntryItem), EventDoneStatus.Future, 
				propertyChanged: (bindable, oldValue, newValue) => OnSignedChanged(bindable, (EventDoneStatus)oldValue, (EventDoneStatus)newValue),
				defaultBindingMode: BindingMode.OneWay);
		public EventDoneStatus Signed
		{
			get => (EventDoneStatus)GetValue(SignedProperty);
			set => SetValue(SignedProperty, value);
		}

		#endregion
		
		public GuestbookEntryItem()
		{
			InitializeComponent ();
			// Start with no icon, since a row left at Future never runs OnSignedChanged.
			StatusIcon.Source = null;
		}

		private static void OnSignedChanged(BindableObject bindable, EventDoneStatus oldvalue, EventDoneStatus newvalue) 
		{
			//  Get the correct object and update its fields
			if (!(bindable is GuestbookEntryItem guestbookEntryItem))
				return;
			
			// Only three statuses map to an icon; the resource names must match embedded images in
			// this assembly.
			switch (newvalue)
			{
				case EventDoneStatus.NotDone:
					guestbookEntryItem.StatusIcon.Source = ImageSource.FromResource("DorveRex.XForms.Images.eventNotDone.png"); // postponed icon
					break;
				case EventDoneStatus.Done:
					guestbookEntryItem.StatusIcon.Source = ImageSource.FromResource("DorveRex.XForms.Images.eventDone.png"); // done icon
					break;
				case EventDoneStatus.Cancelled:
					guestbookEntryItem.StatusIcon.Source = ImageSource.FromResource("DorveRex.XForms.Images.eventCancelled.png"); // cancelled icon
					break;
				default:
					// Any other status clears the image so a reused cell shows no stale icon.
					guestbookEntryItem.StatusIcon.Source = null;
					break; 
			}
		}	
	}
}
