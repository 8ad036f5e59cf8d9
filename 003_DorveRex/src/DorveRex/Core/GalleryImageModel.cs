/*
 * Stores a profile's gallery image as a table row and converts it to and from
 * GalleryImageContract, with the image data supplied on demand through the GetData delegate
 * instead of being stored. Both directions go through ModelHelper.CopySimpleProperties, and
 * ProfileId is also set by hand because the contract carries it as nullable while the model does
 * not.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using JaltaLin.Contracts;
using SQLite;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
	public class GalleryImageModel : IDeletableSynchronizable
	{
		public GalleryImageModel()
		{
			Id = Guid.NewGuid();
		}

		[PrimaryKey]
		public Guid Id { get; set; }

		public bool Readonly { get; set; }

		public Guid ProfileId { get; set; }

		public string Title { get; set; }

		public long TimeStampUploaded { get; set; }

		public bool Modified { get; set; }

		public bool Deleted { get; set; }

		[Ignore]
		public Func<Task<Stream>> GetData { get; set; }

		public static GalleryImageModel FromContract(GalleryImageContract contract, Func<Task<Stream>> getData)
		{
			var model = new GalleryImageModel();
			model.FillFromContract(contract, getData);
			return model;
		}

		public void FillFromContract(GalleryImageContract contract, Func<Task<Stream>> getData)
		{
			ModelHelper.CopySimpleProperties(contract, this);
			// A contract without a ProfileId leaves the model's current ProfileId as it was, so a
			// refill never clears it.
			if (contract.ProfileId.HasValue)
			{
				ProfileId = contract.ProfileId.Value;
			}
			GetData = getData;
		}

		public GalleryImageContract ToContract()
		{
			var contract = new GalleryImageContract();
			ModelHelper.CopySimpleProperties(this, contract);
			contract.ProfileId = ProfileId;
			return contract;
		}
	}
}
