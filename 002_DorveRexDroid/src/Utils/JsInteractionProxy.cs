using System;
using Android.Webkit;
using Java.Interop;
using DorveRex.Core.Types;
using Newtonsoft.Json;


namespace DorveRex.Droid.Utils
{
    /// <summary>
    /// Bridge object exposed to page script; its methods are called from the WebView's script
    /// thread, so the callbacks run there and not on the UI thread.
    /// </summary>
    public class JsInteractionProxy : Java.Lang.Object
    {
        // This action contains the Callback to be run when the JS values are returned.
        public Action<string> valueReturnedAction;

        // This action contains the Callback to be run when the JS Media events are raised
        public Action<JsMediaEventData> OnMediaEvent;
        
        

        [Export, JavascriptInterface]
        public void result(Java.Lang.String data)
        {
            // A null data value is treated as an empty result.
            var str = data?.ToString();

            // Empty results and the literal string "undefined" are dropped, so the callback only
            // sees real values.
            if (!String.IsNullOrEmpty(str) && str != "undefined")
            {
                valueReturnedAction?.Invoke(str);
            }
        }

        /// <summary>
        /// This method allows the Javascript to call back to C# when Media events occur
        /// </summary>
        [Export("MediaEventOccurred"), JavascriptInterface]
        public void MediaEventOccurred(Java.Lang.String eventData)
        {
            // JSON that fails to parse, or that parses to null, is dropped without raising
            // OnMediaEvent.
            if (eventData != null)
            {
                JsMediaEventData parsedSuccessfully = null;
                try
                {
                    parsedSuccessfully = JsonConvert.DeserializeObject<JsMediaEventData>(eventData.ToString());
                }
                catch(Exception)
                {
                    //DOn't do anything
                }
                
                if(parsedSuccessfully != null)
                {
                    OnMediaEvent?.Invoke(parsedSuccessfully);
                }
            }
        }
    }
}
