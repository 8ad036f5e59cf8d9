/*
 * Stores an event sound as a table row and converts it to and from EventSoundContract.
 * FromContract and FillFromContract share one copy path through ModelHelper.CopySimpleProperties,
 * and ToContract runs the same helper the other way into a new contract.
 */
using System;
using JaltaLin.Contracts;
using SQLite;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class EventSoundModel : IDeletableSynchronizable
	{
		public EventSoundModel()
		{
			// A new sound gets a fresh Guid key at once; copying from a contract or loading a row
			// may replace it.
			Id = Guid.NewGuid();
		}

		[PrimaryKey]
		public Guid Id { get; set; }

		public Guid? ProfileId { get; set; }

		public string Name { get; set; }

		public bool Modified { get; set; }

		public bool Deleted { get; set; }

		public static EventSoundModel FromContract(EventSoundContract contract)
		{
			var model = new EventSoundModel();
			model.FillFromContract(contract);
			return model;
		}

		public void FillFromContract(EventSoundContract contract)
		{
			ModelHelper.CopySimpleProperties(contract, this);
		}

		public EventSoundContract ToContract()
		{
			var contract = new EventSoundContract();
			ModelHelper.CopySimpleProperties(this, contract);
			return contract;
		}
	}
}
