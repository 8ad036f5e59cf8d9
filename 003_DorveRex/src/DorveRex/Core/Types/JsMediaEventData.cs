namespace DorveRex.Core.Types
{
    /// <summary>
    /// A media event reported by the page's script (JSON), such as "ended" for a finished stream.
    /// </summary>
    public class JsMediaEventData
    {
        public string EventName { get; set; }
    }
}
