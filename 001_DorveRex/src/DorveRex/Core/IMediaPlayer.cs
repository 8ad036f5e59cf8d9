/*
 * Controls one media source: load it asynchronously, then play, pause, stop, loop the ringback,
 * and release it.
 */
using System.Threading.Tasks;

namespace DorveRex.Core
{
    public interface IMediaPlayer
    {
        Task<bool> SetSourceAsync(string sourcePath);
        bool IsPlaying();
        bool Play();
        void Release();
        void Pause();
        void Stop();
        void PlayRingbackLoop();
    }
}
