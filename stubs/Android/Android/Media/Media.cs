// Stands in for Android.Media: the audio manager's ringer mode and stream volumes, and the media player that plays the alarm sounds.
namespace Android.Media
{
    public enum RingerMode { Silent = 0, Vibrate = 1, Normal = 2 }
    public enum Stream { VoiceCall = 0, System = 1, Ring = 2, Music = 3, Alarm = 4, Notification = 5 }
    [System.Flags] public enum VolumeNotificationFlags { ShowUi = 1, PlaySound = 4 }
    public enum AudioContentType { Unknown = 0, Speech = 1, Music = 2, Movie = 3, Sonification = 4 }
    public enum AudioUsageKind { Unknown = 0, Media = 1, Alarm = 4, Notification = 5 }

    public partial class AudioManager : Java.Lang.Object
    {
        readonly Dictionary<Stream, int> _volumes = new();
        RingerMode _ringerMode = RingerMode.Normal;

        public RingerMode RingerMode
        {
            get => _ringerMode;
            // Any change is applied here, while the real manager throws a SecurityException on a
            // change into or out of silent mode if the app lacks Do Not Disturb access.
            set { if (_ringerMode != value) AndroidStandIn.Phone.Print("device", $"ringer {(_ringerMode = value).ToString().ToLowerInvariant()}"); }
        }
        /// <summary>
        /// Fixed ranges, 0 to 15 for music and 0 to 7 for other streams, with every stream starting
        /// at 5; real devices report their own values.
        /// </summary>
        public int GetStreamMaxVolume(Stream streamType) => streamType == Stream.Music ? 15 : 7;
        public int GetStreamVolume(Stream streamType) => _volumes.GetValueOrDefault(streamType, 5);
        public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags)
        {
            index = System.Math.Clamp(index, 0, GetStreamMaxVolume(streamType));
            if (GetStreamVolume(streamType) == index) return;
            _volumes[streamType] = index;
            AndroidStandIn.Phone.Print("device", $"volume {streamType.ToString().ToLowerInvariant()} {index}/{GetStreamMaxVolume(streamType)}");
        }
    }

    public partial class AudioAttributes : Java.Lang.Object
    {
        public AudioContentType ContentType { get; private set; }
        public AudioUsageKind Usage { get; private set; }

        public partial class Builder : Java.Lang.Object
        {
            readonly AudioAttributes _attributes = new();
            public Builder? SetContentType(AudioContentType contentType) { _attributes.ContentType = contentType; return this; }
            public Builder? SetUsage(AudioUsageKind usage) { _attributes.Usage = usage; return this; }
            public AudioAttributes? Build() => _attributes;
        }
    }

    public partial class MediaPlayer : Java.Lang.Object
    {
        MediaPlayer(string sound) { Sound = sound; }
        // What plays: the raw resource's name or the file's path.
        internal string Sound { get; }
        public bool Looping { get; set; }
        public bool IsPlaying { get; private set; }

        // Null when the sound can't be opened, as on Android.
        public static MediaPlayer? Create(Android.Content.Context? context, int resid) => RawName(resid) is string name ? new(name) : null;
        public static MediaPlayer? Create(Android.Content.Context? context, Android.Net.Uri? uri)
        {
            var text = uri?.ToString() ?? "";
            if (text.StartsWith("android.resource://")) return int.TryParse(text.Split('/').Last(), out var id) ? Create(context, id) : null;
            var path = uri?.Path ?? text;
            return System.IO.File.Exists(path) ? new(path) : null;
        }

        public void SetAudioAttributes(AudioAttributes? attributes) { }
        public void Start()
        {
            if (IsPlaying) return;
            IsPlaying = true;
            AndroidStandIn.Phone.Sound = Sound;
            AndroidStandIn.Phone.Print("device", $"sound {Sound} playing");
        }
        public void Stop()
        {
            if (!IsPlaying) return;
            IsPlaying = false;
            if (AndroidStandIn.Phone.Sound == Sound) AndroidStandIn.Phone.Sound = null;
            AndroidStandIn.Phone.Print("device", "sound stopped");
        }
        /// <summary>
        /// Release only stops playback here, so the player can be started again, unlike the real
        /// one, which cannot be used after release.
        /// </summary>
        public void Release() => Stop();

        static string? RawName(int id) => System.Type.GetType("_Microsoft.Android.Resource.Designer.Resource+Raw, _Microsoft.Android.Resource.Designer")
            ?.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue()! == id)?.Name;
    }
}
