/*
 * Lets the user pick the alarm sound on the settings screen, from seven built-in sounds on fixed
 * radio buttons or from audio files they import, which appear as inflated rows below the built-in
 * ones. The choice is kept as one number under the "ringtone" preference key. The built-in buttons
 * carry tags 0 to 6, and an imported file is stored as its id plus
 * AlarmHelper.NumberOfDefaultAlarmSong. UpdateSelectedAlarm checks the button whose Tag equals
 * that number. A play button toggles a looping preview: it records the ringer mode and music
 * volume before raising them, and puts them back on stop, when the owner calls StopAlarmIfPlaying,
 * or after a failed start.
 */
using Android.Content;
using Android.Media;
using Android.Net;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using FirebrigadeSMS.Enums;
using FirebrigadeSMS.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Stream = Android.Media.Stream;
using Uri = Android.Net.Uri;
using Fragment = AndroidX.Fragment.App.Fragment;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.App.Android.Controllers
{
    /// <summary>
    /// Marks the class for API level 28 and above for the platform analyzer, so calls inside it are
    /// not flagged for older Android versions.
    /// </summary>
    [SupportedOSPlatform("android28.0")]
    public class SettingsSectionControllerAlarmSound : BaseSettingsSectionController
    {
        /// <summary>
        /// Holds the imported sound entries (name and copied file path). It is looked up once from
        /// the app container in the constructor.
        /// </summary>
        private readonly IAlarmFilesStore _alarmFilesStore;

        private readonly View _root;
        private readonly Fragment _fragment;
        private readonly Context _context;
        private readonly FragmentActivity _activity;

        /// <summary>
        /// Preview player, created anew on every start of PlayAlarm and released when the preview
        /// stops.
        /// </summary>
        private MediaPlayer? mPlayer;

        /// <summary>
        /// isAlarmPlaying decides which half of PlayAlarm runs. aRingMode and aStreamVolume hold
        /// the phone's state captured at the start of a preview, so that stopping can put it back.
        /// </summary>
        private bool isAlarmPlaying = false;
        private RingerMode aRingMode;
        private int aStreamVolume;

        /// <summary>
        /// Every radio button UpdateSelectedAlarm compares against: the seven static ones plus one
        /// per imported file. LoadAvailableAlarms rebuilds it on each call.
        /// </summary>
        private readonly List<RadioButton> alarmRadioButtons = [];

        // UI refs
        private RadioGroup rgAlarms = null!;
        private RadioButton rbRing1 = null!, rbRing2 = null!, rbRing3 = null!, rbRing4 = null!, rbRing5 = null!, rbRing6 = null!, rbRing7 = null!;
        private ImageButton ibPlayRing = null!;
        private Button bAddCustomSoundModal = null!;

        /// <summary>
        /// Public so the owner can assign it; it must be set before the add button is tapped. A
        /// failure when launching is caught in LaunchPickAudio.
        /// </summary>
        public AndroidX.Activity.Result.ActivityResultLauncher pickAudioLauncher = null!;

        public SettingsSectionControllerAlarmSound(View root, Fragment fragment)
        {
            _root = root ?? throw new ArgumentNullException(nameof(root));
            _fragment = fragment ?? throw new ArgumentNullException(nameof(fragment));

            // Context and activity are resolved once here, and every later call in the class uses
            // these fields.
            _context = _root.Context.GetRequiredValueOfType<Context>("_root.Context");
            _activity = _fragment.Activity.GetRequiredValueOfType<FragmentActivity>("_fragment.Activity");

            _alarmFilesStore = App.ContainerScope.ServiceProvider.GetRequiredService<IAlarmFilesStore>();

            Init();
        }

        public override void InitUIElements()
        {
            // The ??= assignments keep views already found, so a repeated call does not look them
            // up again.
            rgAlarms ??= _root.FindRequiredViewById<RadioGroup>(Resource.Id.rg_alarms);
            rbRing1 ??= _root.FindRequiredViewById<RadioButton>(Resource.Id.rb_ring_1);
            rbRing2 ??= _root.FindRequiredViewById<RadioButton>(Resource.Id.rb_ring_2);
            rbRing3 ??= _root.FindRequiredViewById<RadioButton>(Resource.Id.rb_ring_3);
            rbRing4 ??= _root.FindRequiredViewById<RadioButton>(Resource.Id.rb_ring_4);
            rbRing5 ??= _root.FindRequiredViewById<RadioButton>(Resource.Id.rb_ring_5);
            rbRing6 ??= _root.FindRequiredViewById<RadioButton>(Resource.Id.rb_ring_6);
            rbRing7 ??= _root.FindRequiredViewById<RadioButton>(Resource.Id.rb_ring_7);

            ibPlayRing ??= _root.FindRequiredViewById<ImageButton>(Resource.Id.ib_play_alarm);
            bAddCustomSoundModal ??= _root.FindRequiredViewById<Button>(Resource.Id.btn_add_custom_alarm);

            // These tags are the preference numbers of the built-in sounds. UpdateSelectedAlarm
            // matches the saved value against them.
            rbRing1.Tag = 0;
            rbRing2.Tag = 1;
            rbRing3.Tag = 2;
            rbRing4.Tag = 3;
            rbRing5.Tag = 4;
            rbRing6.Tag = 5;
            rbRing7.Tag = 6;
        }

        public override void LoadDataForSection()
        {
            LoadAvailableAlarms();
        }

        public override void RegisterListeners()
        {
            // Returns early when the base reports the handlers are already attached, so a click
            // never fires the same handler twice.
            if (ListenersRegistered)
                return;

            // Each built-in button saves its sound, checks it, and logs an analytics event that
            // names the button.
            rbRing1.Click += (a, b) => { SetRingAlarm(AppAlarmSound.GeneralRotatingSiren); _analytics.TrackEvent("EventChangeRingTone", "AppMetadata", "rbRing1"); };
            rbRing2.Click += (a, b) => { SetRingAlarm(AppAlarmSound.AudibleWarningDevice); _analytics.TrackEvent("EventChangeRingTone", "AppMetadata", "rbRing2"); };
            rbRing3.Click += (a, b) => { SetRingAlarm(AppAlarmSound.CombinedAlarm); _analytics.TrackEvent("EventChangeRingTone", "AppMetadata", "rbRing3"); };
            rbRing4.Click += (a, b) => { SetRingAlarm(AppAlarmSound.BellLowVolume); _analytics.TrackEvent("EventChangeRingTone", "AppMetadata", "rbRing4"); };
            rbRing5.Click += (a, b) => { SetRingAlarm(AppAlarmSound.FireRotatingSiren); _analytics.TrackEvent("EventChangeRingTone", "AppMetadata", "rbRing5"); };
            rbRing6.Click += (a, b) => { SetRingAlarm(AppAlarmSound.ElectronicSiren); _analytics.TrackEvent("EventChangeRingTone", "AppMetadata", "rbRing6"); };
            rbRing7.Click += (a, b) => { SetRingAlarm(AppAlarmSound.VerbalFireAlert); _analytics.TrackEvent("EventChangeRingTone", "AppMetadata", "rbRing7"); };

            ibPlayRing.Click += (a, b) => PlayAlarm();

            bAddCustomSoundModal.Click += (s, e) => LaunchPickAudio();
        }

        /// <summary>
        /// Copies a picked audio file into the app's private files directory under its display
        /// name. It registers the copy in the store and rebuilds the list. For example, a picked
        /// file shown as "ring.mp3" becomes FilesDir/ring.mp3, and a later pick with the same name
        /// overwrites that file, because File.Create truncates.
        /// </summary>
        public void HandlePickedAudio(Uri uri)
        {
            try
            {
                var resolver = _context.ContentResolver.GetRequiredValueOfType<ContentResolver>("_context.ContentResolver");
                // Path.GetFileName strips any directory part of the display name, and the check
                // below rejects ".", ".." and empty names. Together they keep the target inside
                // the files directory.
                var fileName = Path.GetFileName(GetFileNameFromUri(resolver, uri));

                if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                {
                    var m = _context.GetString(Resource.String.local_file_name_not_found);
                    _analytics.PublishWarning("File name is null or empty.");
                    DialogHelper.ShowToastMessage(_context, m);
                    return;
                }

                var filesDirPath = _activity.FilesDir?.AbsolutePath;

                if (string.IsNullOrEmpty(filesDirPath))
                {
                    var m = _context.GetString(Resource.String.local_dir_not_found);
                    _analytics.PublishWarning("FilesDir path is null or empty.");
                    DialogHelper.ShowToastMessage(_context, m);
                    return;
                }

                var outputFilePath = Path.Combine(filesDirPath, fileName);

                // OpenInputStream can return null, which is handled below after the output file is
                // opened.
                using var inputStream = resolver.OpenInputStream(uri);

                using var outputStream = File.Create(outputFilePath);
                
                if (inputStream == null)
                {
                    var m = _context.GetString(Resource.String.local_file_not_found_in_storage);
                    _analytics.PublishWarning("Failed to open input stream from URI.");
                    DialogHelper.ShowToastMessage(_context, m);
                    return;
                }
                else
                    inputStream.CopyTo(outputStream);

                var alarmFile = new AlarmFile { Name = fileName, FilePath = outputFilePath };

                // Reloading after saving adds the new file's row at once.
                _alarmFilesStore.Set(alarmFile);

                var fileUsedMessage = string.Format(_context.GetString(Resource.String.local_file_used), fileName);
                DialogHelper.ShowToastMessage(_context, fileUsedMessage);
                LoadAvailableAlarms();
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex);
                var m = _context.GetString(Resource.String.local_error_during_file_process);
                _analytics.PublishWarning("Unhandled exception in HandlePickedAudio", ex);
                DialogHelper.ShowToastMessage(_context, m);
            }
        }

        private void LaunchPickAudio()
        {
            try
            {
                // The MIME filter limits the picker to audio files.
                pickAudioLauncher.Launch("audio/*");
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex);
                DialogHelper.ShowToastMessage(_context, "Chyba při otevreni dialogu.");
            }
        }

        /// <summary>
        /// Rebuilds the imported-sound rows under the static buttons and checks the saved
        /// selection. The static buttons are added first so their tags are always compared.
        /// </summary>
        private void LoadAvailableAlarms()
        {
            alarmRadioButtons.Clear();
            alarmRadioButtons.AddRange([rbRing1, rbRing2, rbRing3, rbRing4, rbRing5, rbRing6, rbRing7]);

            var customAlarms = _alarmFilesStore.Get()?.ToList() ?? [];

            // Clear previously added dynamic alarms
            var lastStaticViewIndex = GetLastStaticViewIndex();

            // Removes every child from the cut-off index onward, one at a time at the same index,
            // until only the static children are left. The rows from an earlier call are not
            // duplicated.
            while (rgAlarms.ChildCount > lastStaticViewIndex)
            {
                rgAlarms.RemoveViewAt(lastStaticViewIndex);
            }

            if (customAlarms.Any())
            {
                var inflater = LayoutInflater.FromContext(_activity).GetRequiredValueOfType<LayoutInflater>("LayoutInflater.FromContext(_activity)");

                foreach (var alarmItem in customAlarms)
                {
                    // Inflating with attachToRoot false takes the RadioGroup's layout parameters
                    // without adding the view. AddView below appends the row once its fields are
                    // set.
                    var alarmView = inflater.Inflate(Resource.Layout.alarm_item, rgAlarms, false);

                    // A row whose layout or inner views are missing is skipped, and the other
                    // files still load.
                    if (alarmView is null)
                        continue;

                    var rbAlarm = alarmView.FindViewById<RadioButton>(Resource.Id.rb_alarm_item);
                    var ibDelete = alarmView.FindViewById<ImageButton>(Resource.Id.ib_files_delete);
                    
                    if (rbAlarm is null || ibDelete is null)
                        continue;

                    rbAlarm.Text = alarmItem.Name;
                    // Offsetting by NumberOfDefaultAlarmSong keeps imported tags clear of the
                    // built-in ones. For example, id 3 gets tag 3 + NumberOfDefaultAlarmSong.
                    rbAlarm.Tag = alarmItem.Id + AlarmHelper.NumberOfDefaultAlarmSong; // Offset for static alarms

                    // Each foreach iteration has its own alarmItem, so each row's handlers act on
                    // their own file.
                    rbAlarm.Click += (s, e) => SetRingAlarm(alarmItem.Id + AlarmHelper.NumberOfDefaultAlarmSong);
                    // Deletion uses the store id, not the offset tag.
                    ibDelete.Click += (s, e) => DeleteAlarmFile(alarmItem.Id);
                    
                    alarmRadioButtons.Add(rbAlarm);
                    rgAlarms.AddView(alarmView);
                }
            }

            // If the saved number points past the built-in range to a file no longer in the store,
            // the preference and the UI fall back to 0.
            var selectedRingtone = _preferences.GetSavedAlarm();

            if (selectedRingtone > AlarmHelper.NumberOfDefaultAlarmSong)
            {
                var selectedAlarm = _alarmFilesStore.Get(selectedRingtone - AlarmHelper.NumberOfDefaultAlarmSong);
                
                if (selectedAlarm is null)
                {
                    _preferences.SetValue("ringtone", 0L);
                    selectedRingtone = 0;
                }
            }

            UpdateSelectedAlarm(selectedRingtone);
        }

        /// <summary>
        /// Returns the index where dynamic rows begin: two past rb_ring_7, so the one static child
        /// after it is kept. For example, with rb_ring_7 at child 6 the result is 8. If rb_ring_7
        /// is not a direct child, the fixed value 14 is used.
        /// </summary>
        private int GetLastStaticViewIndex()
        {
            for (int i = 0; i < rgAlarms.ChildCount; i++)
            {
                if (rgAlarms.GetChildAt(i)?.Id == Resource.Id.rb_ring_7)
                    return i + 2;
            }
            return 14;
        }

        /// <summary>
        /// Overload for the built-in buttons. The enum value is used as the stored number.
        /// </summary>
        private void SetRingAlarm(AppAlarmSound r)
        {
            var position = (long)r;
            UpdateSelectedAlarm(position);
            _preferences.SetValue("ringtone", position);
        }

        /// <summary>
        /// Overload for imported rows, which pass the already offset tag.
        /// </summary>
        private void SetRingAlarm(long r)
        {
            UpdateSelectedAlarm(r);
            _preferences.SetValue("ringtone", r);
        }

        /// <summary>
        /// Runs on the UI thread so it can be called from any thread. Every button is unchecked
        /// except one whose tag equals alarmId, and if no tag matches, none stays checked.
        /// </summary>
        private void UpdateSelectedAlarm(long alarmId)
        {
            _activity.RunOnUiThread(() =>
            {
                foreach (var rb in alarmRadioButtons)
                {
                    // Tags were set from ints, and Convert.ToInt64 brings each one to the long
                    // type of the saved value.
                    long tagValue = Convert.ToInt64(rb.Tag);
                    rb.Checked = tagValue == alarmId;
                }
            });
        }

        /// <summary>
        /// Toggles the preview. A second tap stops it and restores the audio state captured by the
        /// first tap.
        /// </summary>
        private void PlayAlarm()
        {
            AudioManager? audioManager = null;
            var audioChanged = false;
            try
            {
                audioManager = _activity.GetSystemService(Context.AudioService).GetRequiredValueOfType<AudioManager>("_activity.GetSystemService(Context.AudioService)");

                if (isAlarmPlaying)
                {
                    if (mPlayer != null)
                    {
                        mPlayer.Stop();
                        mPlayer.Release();
                    }

                    ibPlayRing.SetImageResource(Resource.Mipmap.ic_play_button);
                    isAlarmPlaying = false;

                    // Changing the ringer mode needs Do Not Disturb access. Without it, a toast is
                    // shown instead, but the music volume is still restored.
                    if (PermissionHelper.HasDoNotDisturbPermission(_context))
                        audioManager.RingerMode = aRingMode;
                    else
                        DialogHelper.ShowToastMessage(_activity, _activity.GetString(Resource.String.setup_alarm_mode_silent_error), ToastLength.Long);

                    audioManager.SetStreamVolume(Stream.Music, aStreamVolume, 0);
                }
                else
                {
                    // The current ringer mode and music volume are captured before anything is
                    // changed. audioChanged tells the catch block that they must be restored if a
                    // later step throws.
                    int alarmVolumeValue = AlarmModeHelper.GetVolumeValue(_context, _preferences);

                    aRingMode = audioManager.RingerMode;
                    aStreamVolume = audioManager.GetStreamVolume(Stream.Music);
                    audioChanged = true;

                    if (PermissionHelper.HasDoNotDisturbPermission(_context))
                        audioManager.RingerMode = RingerMode.Normal;
                    else
                        DialogHelper.ShowToastMessage(_activity, _activity.GetString(Resource.String.setup_alarm_mode_silent_error), ToastLength.Long);

                    audioManager.SetStreamVolume(Stream.Music, alarmVolumeValue, 0);

                    long selectedRingtone = _preferences.GetSavedAlarm();

                    // Numbers below NumberOfDefaultAlarmSong map to bundled raw resources. A
                    // number with no matching enum case plays basic_rotation.
                    if (selectedRingtone < AlarmHelper.NumberOfDefaultAlarmSong)
                    {
                        int alarmResId = (AppAlarmSound)selectedRingtone switch
                        {
                            AppAlarmSound.GeneralRotatingSiren => Resource.Raw.basic_rotation,
                            AppAlarmSound.AudibleWarningDevice => Resource.Raw.acoustic_warning_device,
                            AppAlarmSound.CombinedAlarm => Resource.Raw.combined,
                            AppAlarmSound.BellLowVolume => Resource.Raw.bell,
                            AppAlarmSound.FireRotatingSiren => Resource.Raw.rotating_fire_light,
                            AppAlarmSound.ElectronicSiren => Resource.Raw.electronic_siren,
                            AppAlarmSound.VerbalFireAlert => Resource.Raw.verbal_fire_alert,
                            _ => Resource.Raw.basic_rotation
                        };

                        mPlayer = MediaPlayer.Create(_activity, alarmResId).GetRequiredValueOfType<MediaPlayer>("MediaPlayer.Create(_activity, alarmResId)");
                    }
                    else
                    {
                        // An imported entry is played from its copied file path. If the entry is
                        // gone, the bundled basic_rotation sound is played through an
                        // android.resource URI instead.
                        var customAlarm = _alarmFilesStore.Get(selectedRingtone - AlarmHelper.NumberOfDefaultAlarmSong);

                        var uri = customAlarm != null
                            ? Uri.Parse(customAlarm.FilePath)
                            : Uri.Parse($"android.resource://{_activity.PackageName}/{Resource.Raw.basic_rotation}");

                        mPlayer = MediaPlayer.Create(_activity, uri).GetRequiredValueOfType<MediaPlayer>("MediaPlayer.Create(_activity, uri)");
                    }

                    var audioAttributesBuilder = new AudioAttributes.Builder();

                    if (audioAttributesBuilder is null)
                        return;

                    var audioAttributes = audioAttributesBuilder?
                        .SetContentType(AudioContentType.Music)?
                        .SetUsage(AudioUsageKind.Media)?
                        .Build();

                    mPlayer.SetAudioAttributes(audioAttributes);
                    // Looping makes the preview repeat until it is stopped.
                    mPlayer.Looping = true;
                    mPlayer.Start();

                    ibPlayRing.SetImageResource(Resource.Mipmap.ic_pause_button);
                    isAlarmPlaying = true;
                }
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex);
                // Every failure shows the same silent-mode error string.
                DialogHelper.ShowToastMessage(_activity, _activity.GetString(Resource.String.setup_alarm_mode_silent_error), ToastLength.Long);

                // A start that failed after the ringer mode and volume were changed gives them back and frees its player.
                if (audioChanged && !isAlarmPlaying)
                {
                    mPlayer?.Release();
                    mPlayer = null;
                    RestoreRingerModeAndVolume(audioManager!);
                }
            }
        }

        /// <summary>
        /// Asks for confirmation before deleting an imported sound. An unknown id does nothing.
        /// </summary>
        private void DeleteAlarmFile(long fileId)
        {
            var file = _alarmFilesStore.Get(fileId);

            if (file is null)
                return;

            using (var builder = new AlertDialog.Builder(_activity))
            {
                builder.SetMessage(string.Format(_activity.GetString(Resource.String.local_sound_file_delete_message), file.Name));
                // Yes deletes the entry and rebuilds the list. The check in LoadAvailableAlarms
                // then resets a saved selection that pointed to this file.
                builder.SetPositiveButton(Resource.String.local_yes, (d, _) =>
                {
                    _alarmFilesStore.Delete(fileId);
                    d.GetRequiredValueOfType<AlertDialog>(nameof(d)).Dismiss();
                    LoadAvailableAlarms();
                });
                builder.SetNegativeButton(Resource.String.local_no, (d, _) =>
                {
                    d.GetRequiredValueOfType<AlertDialog>(nameof(d)).Dismiss();
                });
                var dialog = builder.Create().GetRequiredValueOfType<AlertDialog>("builder.Create()");

                // The title feature is removed before Show, which it has to precede.
                dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
                dialog.Show();
            }
        }

        /// <summary>
        /// Reads the provider's _display_name column for the URI. If there is no row or the value
        /// is null, it falls back to the last segment of the URI path, and to an empty string if
        /// that is also null. The caller rejects an empty result.
        /// </summary>
        private string GetFileNameFromUri(ContentResolver resolver, Uri uri)
        {
            var projection = new[] { "_display_name" };

            using var cursor = resolver.Query(uri, projection, null, null, null);

            if (cursor != null && cursor.MoveToFirst())
            {
                int index = cursor.GetColumnIndex("_display_name");
                
                if (index >= 0 && !cursor.IsNull(index))
                    return cursor.GetString(index)!;
            }

            // Fallback
            return Path.GetFileName(uri?.Path) ?? string.Empty;
        }

        /// <summary>
        /// Public so the owner can stop the preview when the screen is left. The player is nulled
        /// so the next start begins clean.
        /// </summary>
        public void StopAlarmIfPlaying()
        {
            if (isAlarmPlaying && mPlayer != null)
            {
                mPlayer.Stop();
                mPlayer.Release();
                mPlayer = null;
                isAlarmPlaying = false;
                ibPlayRing?.SetImageResource(Resource.Mipmap.ic_play_button);

                // Leaving the settings gives back the ringer mode and volume the preview changed, as its stop button does.
                RestoreRingerModeAndVolume(_activity.GetSystemService(Context.AudioService).GetRequiredValueOfType<AudioManager>("_activity.GetSystemService(Context.AudioService)"));
            }
        }

        // The ringer mode (where Do Not Disturb access allows) and music volume the phone had before the preview.
        private void RestoreRingerModeAndVolume(AudioManager audioManager)
        {
            if (PermissionHelper.HasDoNotDisturbPermission(_context))
                audioManager.RingerMode = aRingMode;
            // The volume is restored whether or not Do Not Disturb access exists. Flag 0 sets it
            // with no system volume UI.
            audioManager.SetStreamVolume(Stream.Music, aStreamVolume, 0);
        }
    }
}
