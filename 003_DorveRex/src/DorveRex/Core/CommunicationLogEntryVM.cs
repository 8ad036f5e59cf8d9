/*
 * Adds display values for one communication log entry to the log model: author, dates,
 * confirmation state, colours and font size. The copy constructor fills the inherited fields from
 * an existing log, and two computed properties derive a tag colour and an importance flag.
 */
using System;
using DorveRex.Core.LocalModel;
using JaltaLin;
using static DorveRex.Core.Dependentor;
using Newtonsoft.Json;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
	public class CommunicationLogEntryVM : CommunicationLogModel
	{
		public string Author
		{
			get; set;
		}

		public string DateCreated
		{
			get; set;
		}

		public CommunicationLogEntryStatus Confirmed
		{
			get; set;
		}

		public object BackgroundColor
		{
			get; set;
		}

		public string ConfirmedByAt //it's a date confirmed by someone
		{
			get;
			set;
		}

		public CommunicationLogEntryVM()
		{
		}

		public CommunicationLogEntryVM(CommunicationLogModel log)
		{
			log.CopySimpleProperties(this);
		}

		public string ProfileName
		{
			get;
			set;
		}

		public bool HasProfileName => !string.IsNullOrEmpty(ProfileName);

		public bool HasPersonalNote { get; set; }


		public float FontSize
		{
			get; set;
		}

		public object TagColorFromHex
		{
			get
			{
				// Adding 0xFF000000 sets a fully opaque alpha byte over the stored RGB value, so
				// 0x00FF00 becomes 0xFF00FF00; a null TagColor falls back to a fixed hex colour.
				return TagColor != null ? Drawing.GlobalInstance.ColorFromUint((uint)(0xFF000000 + (long)TagColor)) : Drawing.GlobalInstance.ColorFromHex("#C0C0C0");
			}
		}

		/// <summary>
		/// True only while ImportantUntil is set and later than the current local time.
		/// </summary>
		public bool IsImportant => ImportantUntil.HasValue && ImportantUntil.Value > DateTime.Now;
	}

}
