/*
 * Keeps a key and its items, both passed unchanged to the Grouping base, and adds per-group load
 * and enable flags plus a start and end time, so a grouped list can hold timing and state for each
 * group.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DorveRex.Core;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.Utility;
using DorveRex.Core.ViewModels;
using DorveRex.XForms;
using JaltaLin.Contracts;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;

namespace Cyvimex.Core
{
	public class UpcomingEventGrouping<T, K> : Grouping<T, K>, INotifyPropertyChanged
	{
		public bool Loaded { get; set; }
		public bool Enabled;
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }

		/// <summary>
		/// No work of its own: the key and the item sequence go straight to the base constructor.
		/// </summary>
		public UpcomingEventGrouping(T key, IEnumerable<K> events)
			: base(key, events)
		{
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
