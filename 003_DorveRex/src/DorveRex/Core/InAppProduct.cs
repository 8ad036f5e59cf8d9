/*
 * Plain data holder for an in-app purchase product's localized title, description, price, price
 * locale and identifier.
 */
namespace DorveRex.Core
{
    public class InAppProduct
    {
        #region Computed Properties
        public string LocalizedDescription { get; set; }

        public string LocalizedTitle { get; set; }

        public string Price { get; set; }

        public string PriceLocale { get; set; }

        public string ProductIdentifier { get; set; }
        #endregion
    }
}
