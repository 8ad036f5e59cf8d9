/*
 * One product of a licence, with its product id, euro price, active flag and the gateway type it
 * belongs to.
 */
namespace JaltaLin.Contracts
{
    public class LicenceProductContract
    {
        public int Id { get; set; }
        public bool Active { get; set; }
        public double PriceInEuro { get; set; }
        public string ProductId { get; set; }
        public GatewayTypes GatewayType { get; set; }
    }
}
