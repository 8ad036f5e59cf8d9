/*
 * Stores an audio or video stream source as a table row, converts it to and from
 * StreamSourceContract through ModelHelper.CopySimpleProperties, and builds what a player view
 * needs to show it. CreateYouTubeURL extracts the video ID from a YouTube address and points to
 * the web app's YouTubeTest page with that ID. CreateHtmlLink returns a self-contained HTML page
 * whose script plays the MP4 or MP3 address and reports playback events through
 * invokeCSharpAction. Addresses pass through EncodeJsString before they enter the script, and the
 * shared css field styles the player in both pages.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using JaltaLin.Contracts;
using SQLite;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class StreamSourceModel
    {
        public StreamSourceModel()
        {
            // A new source gets a fresh Guid; copying from a contract or loading a row may replace
            // it.
            Id = Guid.NewGuid();
        }

		[PrimaryKey]
		public Guid Id { get; set; }

		public string Name { get; set; }

		public bool HasImage { get; set; }

		public string WebM { get; set; }

		public string Ogg { get; set; }

		public string Mp4 { get; set; }

		public string Mp3 { get; set; }

		public bool Video { get; set; }

		public string YouTube { get; set; }

		public bool IsGlobal { get; set; }

		public static StreamSourceModel FromContract(StreamSourceContract contract)
		{
			var model = new StreamSourceModel();
			model.FillFromContract(contract);
			return model;
		}

		public void FillFromContract(StreamSourceContract contract)
		{
			ModelHelper.CopySimpleProperties(contract, this);
		}

		public StreamSourceContract ToContract()
		{
			var contract = new StreamSourceContract();
			ModelHelper.CopySimpleProperties(this, contract);
			return contract;
		}

        /// <summary>
        /// Returns the 11-character video ID found in a YouTube address, or null when nothing
        /// matches or matching throws, as it does for a null url.
        /// </summary>
        private static string GetYoutubeVideoId(string url)
        {
            string sourceUrl = null;
            const string pattern = @"(?:.+?)?(?:\/v\/|watch\/|\?v=|\&v=|youtu\.be\/|\/v=|^youtu\.be\/)([a-zA-Z0-9_-]{11})+";
            try
            {
                var regex = Regex.Match(url, pattern, RegexOptions.Compiled);
                if (regex.Success)
                {
                    sourceUrl = regex.Groups[1].Value;
                }
            }
            catch (Exception)
            {
                // Ignore
            }
            return sourceUrl;
        }

        /// <summary>
        /// Makes a string fit to sit inside a single-quoted JavaScript literal within an HTML
        /// script block by writing risky characters as escapes; null gives an empty string.
        /// </summary>
        private static string EncodeJsString(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            // Capacity starts at the input length; each escaped character adds five more
            // characters to the result.
            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                // Escapes control characters below 0x20, both quote marks, backslash, the
                // HTML-significant <, > and &, and the line and paragraph separators U+2028 and
                // U+2029; every other character passes through unchanged.
                if (c < 0x20 || c == '\'' || c == '"' || c == '\\' || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                {
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds the YouTubeTest page address with the extracted ID as the streamSrc query value;
        /// if no ID is found the value is empty, giving an address ending in
        /// YouTubeTest?streamSrc=.
        /// </summary>
        public static string CreateYouTubeURL(string youTube)
        {
            var streamSrc = GetYoutubeVideoId(youTube);
            string url = $"{Configuration.Current.WebAppPath}YouTubeTest?{"streamSrc"}={streamSrc}";
            return url;
        }

		/// <summary>
		/// Returns a whole HTML page that plays mp4 in a video element when isVideo is true, or mp3
		/// in an audio element otherwise, and ignores the other address. Both pages show a spinner
		/// until the media can play, replace it with an error message if loading fails, and send
		/// ended, loadedmetadata and loadeddata events as JSON, with the duration when it is known.
		/// </summary>
		public static string CreateHtmlLink(bool isVideo, string mp4, string mp3)
		{
			// Doubled braces are literal braces in this interpolated verbatim string; only {css}
			// and the EncodeJsString calls are substituted. The markup does not define
			// invokeCSharpAction, so the hosting view has to provide it, and a NaN or Infinity
			// duration is sent as null.
			return isVideo ? $@"<html> 
                    <style>{css}</style>
                    <meta name='viewport' content='width=device-width, initial-scale=1'>
                    <meta http-equiv='X-UA-Compatible' content='IE=edge'>
                    <body>
                        <div id ='placeholder' style='position: fixed; top: 0; right: 0; bottom: 0; left: 0; overflow: hidden; z-index: -100;'>
                        </div>
                        <div id ='loading' style='position:fixed;left:50%;top:50%;transform: translate(-50%, -50%);'>
                            <div class='lds-default'><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div></div>
                        </div>
                    </body>
                   <script type='text/javascript'>
                        var video = document.createElement('VIDEO');
                        video.src = '{EncodeJsString(mp4)}';
                        video.classList.add('playable');
                        video.autoplay = true;
                        video.controls = true;
                        var p = document.getElementById('placeholder');
                        video.oncanplay = function() {{
                            p.appendChild(video);
                            document.getElementsByClassName('lds-default')[0].remove();
                        }};
                        video.onerror = function(){{
                            document.getElementsByClassName('lds-default')[0].remove();
                            var loading = document.getElementById('loading');
                            var e = document.createElement('p');
                            var node = document.createTextNode('That stream is not supported');
                            e.style.textAlign = 'center';
                            e.appendChild(node);
                            video.remove();
                            loading.appendChild(e);
                        }};
                        var events = new Array('ended', 'loadedmetadata', 'loadeddata');
                        for (var i in events) {{
		                    video.addEventListener(events[i], onEvent, false);
	                    }}
                        function onEvent(e) {{
	                        var data = null;
	                        if (e.type == 'loadedmetadata' || e.type == 'loadeddata') {{
                                data = isFinite(video.duration) ? video.duration : null;
	                        }}
                            var params = {{eventName: e.type, data: data}};
                            invokeCSharpAction(JSON.stringify(params));
                        }}
                   </script>
                </html>"
				: $@"<html>
                <style>{css}</style>
                    <meta http-equiv='X-UA-Compatible' content='IE=edge'>
                    <body>
                        <div id = 'placeholder' style='position: fixed; top: 0; right: 0; bottom: 0; left: 0; overflow: hidden; z-index: -100;'></div>
                         <div id ='loading' style='position:fixed;left:50%;top:50%;transform: translate(-50%, -50%);'>
                          <div class='lds-default'><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div></div>
                        </div>
                        <script type='text/javascript'>
                        var audio = document.createElement('AUDIO');
                        audio.classList.add('playable');
                        audio.src = '{EncodeJsString(mp3)}';
                        audio.autoplay = true;
                        audio.controls = true;
                        var p = document.getElementById('placeholder');
                        audio.oncanplay = function() {{
                            p.appendChild(audio);
                            document.getElementsByClassName('lds-default')[0].remove();
                        }};
                        audio.onerror = function(){{
                            document.getElementsByClassName('lds-default')[0].remove();
                            var loading = document.getElementById('loading');
                            var e = document.createElement('p');
                            var node = document.createTextNode('That stream is not supported');
                            e.style.textAlign = 'center';
                            e.appendChild(node);
                            audio.remove();
                            loading.appendChild(e);
                        }};
                        var events = new Array('ended', 'loadedmetadata', 'loadeddata');
                        for (var i in events) {{
		                    audio.addEventListener(events[i], onEvent, false);
	                    }}
                        function onEvent(e) {{
	                        var data = null;
	                        if (e.type == 'loadedmetadata' || e.type == 'loadeddata') {{
                                data = isFinite(audio.duration) ? audio.duration : null;
	                        }}
                            var params = {{eventName: e.type, data: data}};
                            invokeCSharpAction(JSON.stringify(params));
                        }}
                     </script>
                    </body></html>";
		}

        /// <summary>
        /// Centres the player element and stretches it across the fixed placeholder; as a static
        /// readonly field it is initialized before CreateHtmlLink reads it.
        /// </summary>
        private static readonly string css = 
			@".playable {
          position: absolute; top: 50%; left: 50%; width: 100%; height: 100%; transform: translate(-50%, -50%);
                    -webkit-transform: translate(-50%, -50%); -moz-transform: translate(-50%, -50%); -ms-transform: translate(-50%, -50%);
        }";
    }
}
