/*
 * A Xamarin.Forms view that offers a bindable list of toolbar items and handles taps on profile
 * rows and on done or cancelled status labels. A status tap finds the row's view model in the
 * binding context's EventStatuses property, looked up by reflection, and changes one of its two
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DorveRex.Core;
using JaltaLin.Contracts;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EventStatusView : ContentView
	{
		public static BindableProperty ToolbarItemsProperty = BindableProperty.Create(nameof(ToolbarItems),  typeof(IList<ToolbarItem>),typeof(EventStatusView));


		public EventStatusView()
		{
			// Each instance gets its own list, because the bindable property is created with no
			// default value.
			ToolbarItems = new List<ToolbarItem>();

			InitializeComponent();
		}

        
        public IList<ToolbarItem> ToolbarItems
		{
			get { return (IList<ToolbarItem>) GetValue(ToolbarItemsProperty); }
			set { SetValue(ToolbarItemsProperty, value); }
		}


		public void OnProfileTapped(object sender, ItemTappedEventArgs e)
		{
			if (sender is Xamarin.Forms.ListView order)
			{
				// Clearing the selection lets the same row be tapped again.
				order.SelectedItem = null;
			}
		}

		void DoneCheckbox_Tapped(object sender, System.EventArgs e)
		{
			StatusCheckbox_Tapped(sender, e, EventStatuses.Done);
		}

		void CancelledCheckbox_Tapped(object sender, System.EventArgs e)
		{
			StatusCheckbox_Tapped(sender, e, EventStatuses.Cancelled);
		}

		void StatusCheckbox_Tapped(object sender, System.EventArgs e, EventStatuses status)
		{
			if (BindingContext != null)
			{
				IEnumerable<ProfileEventStatusVM> eventStatuses = new List<ProfileEventStatusVM>();

				PropertyInfo eventStatusesProp = BindingContext.GetType().GetRuntimeProperty("EventStatuses");

				// If the binding context has no EventStatuses property, the empty list is kept and
				// the tap changes nothing.
				if (eventStatusesProp != null)
				{
					eventStatuses = (IEnumerable<ProfileEventStatusVM>)eventStatusesProp.GetValue(BindingContext);
				}

				foreach (var eventStatus in eventStatuses)
				{
					if (eventStatus.Equals((sender as Label).BindingContext))
					{
						if (status == EventStatuses.Cancelled)
						{
							// A flag becomes true only when neither flag is set, and false
							// otherwise, so the two never both hold: with Done true, tapping
							// Cancelled leaves it false.
							eventStatus.UserModifiedProfileCancelledStatus = (!eventStatus.UserModifiedProfileDoneStatus && !eventStatus.UserModifiedProfileCancelledStatus) ? true : false;
						}
						else
						{
							eventStatus.UserModifiedProfileDoneStatus = (!eventStatus.UserModifiedProfileDoneStatus && !eventStatus.UserModifiedProfileCancelledStatus) ? true : false;
						}
					}
				}
			}
		}
	}
}
