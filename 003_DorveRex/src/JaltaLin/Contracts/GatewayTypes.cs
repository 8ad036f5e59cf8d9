/*
 * Payment gateways. None is zero, so an unset gateway reads as None.
 */
namespace JaltaLin.Contracts
{
    public enum GatewayTypes
    {
        None,
        Zoho,
        Apple,
        GooglePlay,
        Paypal
    }
}
