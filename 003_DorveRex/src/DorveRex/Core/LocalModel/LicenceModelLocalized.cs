/*
 * Adds display fields to a licence model. The copy constructor takes over its simple properties
 * and fixes the currency to EUR.
 */
namespace DorveRex.Core.LocalModel
{
	public class LicenceModelLocalized : LicenceModel
	{
		#region CTOR

		public LicenceModelLocalized()
		{
		}

		public LicenceModelLocalized(LicenceModel licence)
		{
			licence.CopySimpleProperties(this);
			CurrencyName = "EUR";
		}

		#endregion

		#region Fields

		private string _LocalizedPrice;


		#endregion

		#region Properties

		public string CurrencyName { get; set; }

		public string LocalizedPrice
		{
			// Only null counts as unset and shows the loading text; an empty string is shown as it
			// is.
			get { return _LocalizedPrice != null ? _LocalizedPrice : AppResourcesDisplay.Loading; }
			set { _LocalizedPrice = value; }
		}

		public string ProductId { get; set; }

		#endregion
	}

}
