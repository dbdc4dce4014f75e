// Stands in for Android.Hardware.Camera2: the phone's cameras (back with a flash unit, front without) and the torch, shown as device: torch on/off.
namespace Android.Hardware.Camera2
{
    public enum LensFacing { Front = 0, Back = 1, External = 2 }

    public partial class CameraManager : Java.Lang.Object
    {
        static readonly Dictionary<string, CameraCharacteristics> Cameras = new()
        {
            ["0"] = new(Android.Hardware.Camera2.LensFacing.Back, true),
            ["1"] = new(Android.Hardware.Camera2.LensFacing.Front, false),
        };
        readonly HashSet<string> _torches = new();

        public bool TorchOn { get { lock (_torches) return _torches.Count > 0; } }
        public string[] GetCameraIdList() => Cameras.Keys.ToArray();
        public CameraCharacteristics GetCameraCharacteristics(string cameraId) => Cameras[cameraId];
        /// <summary>
        /// Any id is accepted here, including the front camera, which has no flash unit, and ids
        /// not in the list; the real manager rejects these with an exception.
        /// </summary>
        public void SetTorchMode(string cameraId, bool enabled)
        {
            lock (_torches)
            {
                bool was = _torches.Count > 0;
                if (enabled) _torches.Add(cameraId); else _torches.Remove(cameraId);
                if (was != _torches.Count > 0) AndroidStandIn.Phone.Print("device", enabled ? "torch on" : "torch off");
            }
        }
    }

    public partial class CameraCharacteristics : Java.Lang.Object
    {
        public static readonly Key LensFacing = new("android.lens.facing");
        public static readonly Key FlashInfoAvailable = new("android.flash.info.available");
        readonly Dictionary<Key, Java.Lang.Object> _values;

        internal CameraCharacteristics(Android.Hardware.Camera2.LensFacing facing, bool flash)
        {
            _values = new() { [LensFacing] = (int)facing, [FlashInfoAvailable] = Java.Lang.Boolean.ValueOf(flash) };
        }
        public Java.Lang.Object? Get(Key key) => _values.GetValueOrDefault(key);

        public partial class Key : Java.Lang.Object
        {
            public Key(string name) { Name = name; }
            public string Name { get; }
        }
    }
}

namespace Android.Hardware.Camera2.Params
{
    public partial class StreamConfigurationMap : Java.Lang.Object { }
}
