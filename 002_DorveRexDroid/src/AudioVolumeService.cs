/*
 * Exposes the ring and voice-call stream volumes as percentages from 0 to 100, converting to and
 * from the device's discrete volume levels. After every set, and on VolumeChanged, it pushes both
 * current percentages to the selected profile's device settings, if the database service supports
 * profiles.
 */
using System;
using Android.Media;
using DorveRex.Core;
using JaltaLin.Contracts;
using System.Threading.Tasks;
using static DorveRex.Core.ApplicationController;

namespace DorveRex.Droid
{
    public class AudioVolumeService : IAudioVolume
    {        
        Android.Content.Context context;

        public AudioVolumeService(Android.Content.Context context)
        {
            this.context = context;
        }
        AudioManager GetManager()
        {
            var audioManager = (AudioManager)context.GetSystemService(Android.Content.Context.AudioService);
            return audioManager;
        }

        /// <summary>
        /// A stream minimum volume can only be queried from API 28, so earlier versions use 0.
        /// </summary>
        int GetStreamMinVolume(Stream streamType)
        {
            if ((int)Android.OS.Build.VERSION.SdkInt < 28)
            {
                return 0;
            }
            else
            {
                return GetManager().GetStreamMinVolume(streamType);
            }
        }

        int GetVolume(Stream streamType)
        {
            var audioManager = GetManager();
            var maxVol = audioManager.GetStreamMaxVolume(streamType);
            var minVol = GetStreamMinVolume(streamType);    
            var currVol = audioManager.GetStreamVolume(streamType);
            // Percentage of the usable range, using integer division. For example, max 15, min 0
            // and current 6 give 6*100/15 = 40.
            return (currVol - minVol) * 100 / (maxVol - minVol);
        }

        void SetVolume(int value, Stream streamType)
        {
            var audioManager = GetManager();
            var maxVol = audioManager.GetStreamMaxVolume(streamType);                       
            // Determine how many 'changeable' levels there are =>
            // number of levels between (minVol + 1) and maxVol, inclusive
            var minVol = GetStreamMinVolume(streamType);
            var changeableLevels = maxVol - minVol;
            // Determine what volume level we need
            var newVol = minVol + (value * changeableLevels / 100);
            // The old value 0 translates into minVol + 0 = minVol, which =>
            // the silent level. We need to avoid this if we are setting STREAM_RING.
            if (streamType == Stream.Ring && newVol <= minVol)
            {
                // With this bump, a ring volume of 0% lands one step above the minimum instead of
                // muting the ringer.
                newVol = minVol + 1;
            }
            try
            {
                // A SecurityException is swallowed, and the update below is still sent with
                // whatever volume the device now reports.
                audioManager.SetStreamVolume(streamType, newVol, VolumeNotificationFlags.ShowUi | VolumeNotificationFlags.PlaySound);
            }
            catch (Java.Lang.SecurityException)
            {
                //do nothing
            }
            SendAudioUpdate();           
        }

        public int GetRingVolume()
        {
            return GetVolume(Stream.Ring);
        }

        public int GetVoiceVolume()
        {
            return GetVolume(Stream.VoiceCall);
        }

        public void SetRingVolume(int volume)
        {
            SetVolume(volume, Stream.Ring);
        }

        public void SetVoiceVolume(int volume)
        {
            SetVolume(volume, Stream.VoiceCall);
        }

        public void VolumeChanged(IDBUserService dbService = null)
        {
            SendAudioUpdate(dbService);
        }

        private void SendAudioUpdate(IDBUserService dbService = null)
        {
            if (dbService == null)
            {
                // Without an explicit service, the application-wide DBService is used.
                dbService = ApplicationController.Instance.DBService;
            }
            // Only a multi-profile service with a ProfileID set gets updates; any other service
            // makes this a no-op.
            if(dbService is IDBMultiProfileService dbMultiService && dbMultiService.ProfileID != null)
            {
                var selectedProfile = dbMultiService.SelectDefaultSingleProfile();
                if(selectedProfile != null)
                {
                    var task = selectedProfile.UpdateDeviceSettings(new DeviceCurrentSettingsContract {
                        DeviceVoiceVolume = GetVoiceVolume(),
                        DeviceRingVolume = GetRingVolume()
                    });
                    // The continuation reads Exception so that a failed update is observed and
                    // discarded rather than left unobserved.
                    task.ContinueWith(t =>
                    {
                        //do nothing
                        var ex = t.Exception;
                    }).ConfigureAwait(false);
                }
            }           
        }
    }
}
