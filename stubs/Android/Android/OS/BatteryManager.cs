// Stands in for Android.OS.BatteryManager: the battery level and charging state the host sets (Phone.BatteryLevel, Phone.BatteryCharging).
namespace Android.OS
{
    public enum BatteryProperty { ChargeCounter = 1, CurrentNow = 2, CurrentAverage = 3, Capacity = 4, EnergyCounter = 5 }

    public partial class BatteryManager : Java.Lang.Object
    {
        public bool IsCharging => AndroidStandIn.Phone.BatteryCharging;
        /// <summary>
        /// Only Capacity is reported, unlike Android.
        /// </summary>
        public int GetIntProperty(int id) => id == (int)BatteryProperty.Capacity ? AndroidStandIn.Phone.BatteryLevel : int.MinValue;
    }
}
