/*
 * Two outcomes. Success is zero, so an unset value reads as Success.
 */
namespace JaltaLin.API.Results
{
    public enum ExternalAuthResult
    {
        Success,
        Failed
    }
}
