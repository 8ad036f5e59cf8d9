/*
 * Extends the video service contract by exposing its mobile video engine.
 */
namespace DorveRex.Core
{
    public interface IMobileVideoService : IVideoService
    {
        IMobileVideoEngine VideoEngine { get; }
    }
}
