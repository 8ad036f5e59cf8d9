using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Media;
using DorveRex.Core;

namespace DorveRex.Droid
{
	/// <summary>
	/// Plays a sound file through Android's media player; the ringback tone is the system's own
	/// tone, repeated until Stop.
	/// </summary>
	public class MediaPlayerService : IMediaPlayer
	{
		MediaPlayer player;
		ToneGenerator ringback;

		/// <summary>
		/// The context is not needed: sources are file paths or urls.
		/// </summary>
		public MediaPlayerService(Context context)
		{
		}

		public Task<bool> SetSourceAsync(string sourcePath)
		{
			return Task.Run(() =>
			{
				try
				{
					Release();
					player = new MediaPlayer();
					player.SetDataSource(sourcePath);
					player.Prepare();
					return true;
				}
				catch (Exception e)
				{
					System.Diagnostics.Trace.WriteLine("MediaPlayerService: " + e.Message);
					Release();
					return false;
				}
			});
		}

		public bool IsPlaying()
		{
			return (player?.IsPlaying ?? false) || ringback != null;
		}

		public bool Play()
		{
			if (player == null)
			{
				return false;
			}
			try
			{
				player.Start();
				return true;
			}
			catch (Java.Lang.RuntimeException)
			{
				// Stopped: the source has to be set again.
				return false;
			}
		}

		public void Release()
		{
			Stop();
			player?.Release();
			player = null;
		}

		public void Pause()
		{
			player?.Pause();
		}

		public void Stop()
		{
			player?.Stop();
			ringback?.Release();
			ringback = null;
		}

		public void PlayRingbackLoop()
		{
			Stop();
			ringback = new ToneGenerator(Android.Media.Stream.VoiceCall, 80);
			ringback.StartTone(Tone.SupRingtone);
		}
	}
}
