/*
 * Data contracts exchanged with the backend for video calls. They cover the credentials for
 * joining a conference (token, server, API key, settings for each provider), the start-call result
 * that adds the conference id, an error and per-side authentication levels, and provider-specific
 * tuning settings. The settings classes override ToString to print only the properties that are
 * set, reading each one by name through reflection. Json.NET writes Error as the enum's name
 * rather than its number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Linq;

namespace JaltaLin.Contracts
{

    public class VideoConferenceAuthConrtact
    {
        public string Token { get; set; }

        public string ServerAddress { get; set; }

        public string ApiKey { get; set; }

        public VidyoConnectionSettings VidyoConnectionSettings { get; set; }

        public OpenTokConnectionSettings OpenTokConnectionSettings { get; set; }
    }

    public class VidyoConnectionSettingsPair
    {
        public VidyoConnectionSettings DisplaySettings { get; set; }
        public VidyoConnectionSettings ConnectSettings { get; set; }
    }

    public class OpenTokConnectionSettingsPair
    {
        public OpenTokConnectionSettings DisplaySettings { get; set; }

        public OpenTokConnectionSettings ConnectSettings { get; set; }
    }

    /// <summary>
    /// Extends the join credentials, so a start-call response carries everything needed to connect
    /// as well as the call metadata.
    /// </summary>
    public class VideoConferenceStartCallContract: VideoConferenceAuthConrtact
    {
        public string ConferenceId { get; set; }

        [Obsolete("Replaced by more detailed VideoAuthenticationLevelCaller/Callee")]
        public bool UserAuthenticationRequired { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public VideoConferenceAuthContractError? Error { get; set; }
        /// <summary>
        /// A null value leaves the level unspecified; AuthLevelToString prints that case as the
        /// worksite default.
        /// </summary>
        public VideoAuthenticationLevels? VideoAuthenticationLevelCallee { get; set; }
        public VideoAuthenticationLevels? VideoAuthenticationLevelCaller { get; set; }

        public string VideoAuthExternalLoginCaller { get; set; }

    }


    public class VidyoConnectionSettings : IVideoConnectionSettings
    {
        public VidyoConnectionSettings()
        {
        }

        public TradeOffs? CpuTradeOff { get; set; }

        public TradeOffs? CameraFrameRateTradeOff { get; set; }

        public TradeOffs? CameraResolutionTradeOff { get; set; }

        /// <summary>
        /// Nullable, so an unset limit is left out of ToString; setting only MaxBitRate = 512
        /// prints {MaxBitRate: 512}.
        /// </summary>
        public uint? MaxBitRate { get; set; }

        public uint? MaxSendBitRate { get; set; }

        public uint? MaxReceiveBitRate { get; set; }
        public uint? CameraTargetBitRate { get; set; }

        public override string ToString()
        {
            // kv returns null for each unset property and the Where drops it, so a fully unset
            // object prints {}.
            var output =
                new[]
                    {
                        kv("CpuTradeOff"), kv("CameraFrameRateTradeOff"), kv("CameraResolutionTradeOff"), kv("MaxBitRate"), kv("MaxSendBitRate")
                        , kv("MaxReceiveBitRate"), kv("CameraTargetBitRate")
                    }.Where(f => f != null);
            // Fields keep the array order. For example, CpuTradeOff = High and MaxBitRate = 512
            // give {CpuTradeOff: High, MaxBitRate: 512}.
            return "{" + string.Join(", ", output) + "}";
        }

        private string kv(string fieldName)
        {
            // fieldName must match a public property exactly; if it does not, GetProperty returns
            // null and GetValue throws NullReferenceException.
            var value = GetType().GetProperty(fieldName).GetValue(this);
            return value == null ? null : $"{fieldName}: {value}";
        }
    }

    public class OpenTokConnectionSettings : IVideoConnectionSettings
    {
        public OpenTokConnectionSettings()
        {
        }

        public int? FrameRate { get; set; }
        /// <summary>
        /// Only null is skipped in ToString; an empty string still prints as "Resolution: ".
        /// </summary>
        public string Resolution { get; set; }

        public override string ToString()
        {
            // Follows the same pattern: FrameRate = 30 with Resolution null prints {FrameRate:
            // 30}.
            var output = new[]
                {
                    kz("FrameRate"),
                    kz("Resolution")
                }.Where(f => f != null);
            return "{" + string.Join(", ", output) + "}";
        }

        private string kz(string fieldName)
        {
            var value = GetType().GetProperty(fieldName).GetValue(this);
            return value == null ? null : $"{fieldName}: {value}";
        }
    }
}
