/*
 * Plays the selected alarm sound in a loop. Unless the user chose to keep the phone's own volume,
 * it also switches the ringer to normal and sets the music stream to a configured level.
 * StartRinging records the original ringer mode and music volume, changes them, calls
 * PlayAlarmSound and sets the shared is-ringing flag. StopRinging stops and releases the player
 * and restores the saved settings. Both methods are guarded by that flag in the preference store,
 * so repeated calls do nothing.
 */
using Android.Content;
using Android.Media;
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using FirebrigadeSMS.Enums;
using FirebrigadeSMS.Helpers;
using FirebrigadeSMS.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Android.App;
using Android.Widget;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.Helpers;

[SupportedOSPlatform("android28.0")]
[AutoInjectable<IRingManager>(Lifetime = ServiceLifetime.Singleton)]
public class RingManager : IRingManager
{
    private readonly Context _context;
    private readonly IPreferenceStore _preferenceStore;
    private readonly IAnalytics _analytics;
    private readonly IAlarmFilesStore _alarmFilesStore;

    private MediaPlayer? _mediaPlayer;
    private AudioManager? _audioManager;
    /// <summary>
    /// Saved on each StartRinging before any change, and written back by StopRinging.
    /// </summary>
    private Android.Media.RingerMode _originalRingerMode;
    private int _originalStreamVolume;

    public RingManager(Context context, IPreferenceStore preferenceStore, IAnalytics analytics, IAlarmFilesStore alarmFilesStore)
    {
        _context = context.GuardAgainstNull();
        _preferenceStore = preferenceStore ?? throw new ArgumentNullException(nameof(preferenceStore));
        _analytics = analytics ?? throw new ArgumentNullException(nameof(analytics));
        _alarmFilesStore = alarmFilesStore;
    }

    public void StartRinging()
    {
        if (AlarmHelper.GetIsRinging(_preferenceStore))
            return;

        // True means the alarm plays at the current volume, and only while the ringer is in normal
        // mode.
        bool userPhoneVolume = _preferenceStore.GetValue("use_phone_volume", false);

        var audioService = _context.GetSystemService(Context.AudioService);
        _audioManager = Guard.GetRequiredValueOfType<AudioManager>(audioService, nameof(audioService));
        _originalRingerMode = _audioManager.RingerMode;
        _originalStreamVolume = _audioManager.GetStreamVolume(Android.Media.Stream.Music);

        if (!userPhoneVolume)
        {
            // Custom mode: change ringer mode and volume
            try
            {
                int targetVolume = AlarmModeHelper.GetVolumeValue(_context, _preferenceStore);

                // Changing the ringer mode needs Do Not Disturb access; without it the user sees a
                // toast and only the stream volume is changed.
                if (PermissionHelper.HasDoNotDisturbPermission(_context))
                {
                    _audioManager.RingerMode = Android.Media.RingerMode.Normal;
                }
                else
                {
                    DialogHelper.ShowToastMessage(_context, _context.GetString(Resource.String.dnd_permission_not_granted), ToastLength.Long);
                }

                _audioManager.SetStreamVolume(Android.Media.Stream.Music, targetVolume, VolumeNotificationFlags.ShowUi);
            }
            catch (Exception ex)
            {
                // Any failure while changing audio settings is logged, and the sound still plays.
                _analytics.TrackException(ex);
            }
        }
        else
        {
            if (_audioManager.RingerMode != Android.Media.RingerMode.Normal)
            {
                // In silent or vibrate mode nothing plays and the flag stays false, so a later
                // StopRinging does nothing.
                return;
            }
        }

        PlayAlarmSound();
        AlarmHelper.SetIsRinging(_preferenceStore, true);
    }

    private void PlayAlarmSound()
    {
        long alarmId = _preferenceStore.GetSavedAlarm();
        // Ids below NumberOfDefaultAlarmSong select a built-in sound; higher ids index the user's
        // alarm files after subtracting that count, so id NumberOfDefaultAlarmSong + 2 reads entry
        // 2.
        if (alarmId < AlarmHelper.NumberOfDefaultAlarmSong)
        {
            int alarmResId;
            switch ((AppAlarmSound)alarmId)
            {
                case AppAlarmSound.GeneralRotatingSiren:
                    alarmResId = Resource.Raw.general_rotating_siren;
                    break;
                case AppAlarmSound.AudibleWarningDevice:
                    alarmResId = Resource.Raw.audible_warning_device;
                    break;
                case AppAlarmSound.CombinedAlarm:
                    alarmResId = Resource.Raw.combined_alarm;
                    break;
                case AppAlarmSound.BellLowVolume:
                    alarmResId = Resource.Raw.bell_low_volume;
                    break;
                case AppAlarmSound.FireRotatingSiren:
                    alarmResId = Resource.Raw.fire_rotating_siren;
                    break;
                case AppAlarmSound.ElectronicSiren:
                    alarmResId = Resource.Raw.electronic_siren;
                    break;
                case AppAlarmSound.VerbalFireAlert:
                    alarmResId = Resource.Raw.verbal_fire_alert;
                    break;
                // Ids below the count that match no enum case fall back to the general rotating
                // siren.
                default:
                    alarmResId = Resource.Raw.general_rotating_siren;
                    break;
            }
            _mediaPlayer = MediaPlayer.Create(_context, alarmResId).GuardAgainstNull();
        }
        else
        {
            var alarmEntry = _alarmFilesStore.Get(alarmId - AlarmHelper.NumberOfDefaultAlarmSong);
            // A missing file entry also falls back to the general rotating siren, addressed by its
            // resource URI.
            Android.Net.Uri? uri = alarmEntry != null
                ? Android.Net.Uri.Parse(alarmEntry.FilePath)
                : Android.Net.Uri.Parse($"android.resource://{_context.PackageName}/{Resource.Raw.general_rotating_siren}");

            _mediaPlayer = MediaPlayer.Create(_context, uri).GuardAgainstNull();
        }

        if (_mediaPlayer != null)
        {
            // Looping keeps the sound playing until StopRinging stops it.
            _mediaPlayer.Looping = true;
            _mediaPlayer.Start();
        }
    }

    public void StopRinging()
    {
        if (!AlarmHelper.GetIsRinging(_preferenceStore))
            return;

        if (_mediaPlayer != null)
        {
            _mediaPlayer.Stop();
            _mediaPlayer.Release();
            _mediaPlayer = null;
        }

        if (_audioManager != null)
        {
            try
            {
                // The ringer mode is restored only with Do Not Disturb access, as at the start;
                // the volume is restored either way.
                if (PermissionHelper.HasDoNotDisturbPermission(_context))
                {
                    _audioManager.RingerMode = _originalRingerMode;
                }
                _audioManager.SetStreamVolume(Android.Media.Stream.Music, _originalStreamVolume, VolumeNotificationFlags.ShowUi);
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex);
            }
        }

        AlarmHelper.SetIsRinging(_preferenceStore, false);
    }
}
