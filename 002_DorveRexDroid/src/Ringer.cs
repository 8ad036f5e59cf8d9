/*
 * Rings the default ringtone and vibrates for 800 ms at start and on each three-second timer tick
 * while the started flag is set. Each tick also restarts the ringtone if it has stopped playing.
 * StopRinger clears the flag, which makes later ticks do nothing, and it stops and drops the
 * ringtone.
 */
using Android.Content;
using Android.Media;
using Android.Net;
using Android.OS;
using DorveRex.Core;
using System;

namespace DorveRex.Droid
{
	public class Ringer : IRinger
	{
		readonly Context context;

		Ringtone ringtone;
		Timer timer;
		bool started;

		public Ringer(Context context)
		{
			this.context = context;
		}

		private bool Vibrate()
		{
			if (started)
			{
				// API 31 and up get the default vibrator through VibratorManager, and older levels
				// use the vibrator service directly. A missing vibrator skips the tick.
				var vibrator = (int)Build.VERSION.SdkInt >= 31 ? (context.GetSystemService("vibrator_manager") as VibratorManager)?.DefaultVibrator : (Vibrator)context.GetSystemService(Context.VibratorService);
				if (vibrator == null)
					return false;

				if ((int)Build.VERSION.SdkInt >= 26)
				{
					// An amplitude of -1 is VibrationEffect's default amplitude.
					vibrator.Vibrate(VibrationEffect.CreateOneShot(800, -1));
				}
				else
				{
					vibrator.Vibrate(800);
				}

				if (ringtone != null && !ringtone.IsPlaying)
					ringtone.Play();
			}
			return started;
		}

		public void StartRinger(bool? inDesktopView = null)
		{
			started = true;
			Vibrate();

			timer = new Timer();
			timer.StartTimer(TimeSpan.FromSeconds(3), () => Vibrate());

			Android.Net.Uri notification = RingtoneManager.GetDefaultUri(RingtoneType.Ringtone);
			ringtone = RingtoneManager.GetRingtone(context, notification);
			ringtone.Play();
		}

		public void StopRinger()
		{
			started = false;

			if (ringtone != null)
			{
				ringtone.Stop();
				ringtone = null;
			}
		}
	}
}
