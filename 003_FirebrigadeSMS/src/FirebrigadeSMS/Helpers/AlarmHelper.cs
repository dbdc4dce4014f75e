using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using Android.Content;
using Android.Net;
using Android.Provider;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using PhoneNumbers;
using PN = PhoneNumbers.PhoneNumber;
using StringSplitOptions = System.StringSplitOptions;

namespace FirebrigadeSMS.Helpers
{
    [SupportedOSPlatform("android28.0")]
    public static class AlarmHelper
    {
        #region Constants
        public const string AppWakeUpIntent = "firebrigade.ALARM_WAKEUP";

        // sound level
        public const int BaseAlarmModeVolume = 100;
        public const int CustomAlarmModeVolume = 50;

        public static readonly string[] KnownDialerPackages = new[]
        {
            "com.android.incallui",
            "com.google.android.dialer",
            "com.samsung.android.incallui",
            "com.miui.dialer",
            "com.huawei.android.dialer",
            "com.oppo.dialer",
            "com.vivo.dialer",
            "com.oneplus.dialer",
        };

        public const int DefaultAlarmStopTime = 2;

        public const int DefaultAlarmScreenAutoCloseTime = 5;

        public const int DefaultPhoneReadyStateAfterAlarm = 5 * 1000;

        public const int SecondaryAlertActivationDely = 2500;

        public const int DefaultAlarmMaxDirection = 15;

        /// <summary>
        /// A distance is never negative, so -1 cannot be mistaken for a real value.
        /// </summary>
        public const float UknownDeviceDistance = -1f;

        public const int DefaultAppWakeUpTimeInMinutes = 20;
        public const int NumberOfDefaultAlarmSong = 7;

        public const string IncomingCallAlertNumberPlaceholder = "Uknown";
        public const string IncomingCallAlertMessage = "Alert call detected";
        #endregion

        /// <summary>
        /// Returns true when no last alert time is stored or at least
        /// 60 seconds have passed since the last alert.
        /// </summary>
        public static bool CanActivateActiveAlert(IPreferenceStore preferencesStore)
        {
            // The default given is 0, not null. If 0 comes back, elapsed is the whole Unix time in
            // milliseconds, far above 60 s, so the result is still true.
            var lastAlertTime = preferencesStore.GetValue<long?>(
                "PrefsLastAlertTime", 0L);

            if (lastAlertTime is null)
            {
                return true; // no alert has ever fired
            }

            var now = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // Both operands are long? here, so elapsed stays nullable. The null case has already
            // returned, though.
            var elapsed = now - lastAlertTime;
            const long SixtySeconds = 60 * 1000;

            return elapsed >= SixtySeconds;
        }

        /// <summary>
        /// Returns true when the new trigger should proceed; false to drop it
        /// because an alert cycle began less than 60 seconds ago.
        /// </summary>
        public static bool ShouldTriggerNewCallAlert(IPreferenceStore store)
        {
            var lastTime = store.GetValue("PrefsLastCallAlertTime", 0L);

            // A stored 0 is read as "never stored", so the first call alert always passes.
            if (lastTime == 0L)
            {
                return true;
            }

            // The stored value is read as ticks (100 ns units), not Unix milliseconds. Whatever
            // writes this key must store UTC ticks. 60 s is 600,000,000 ticks.
            var lastAlertDate = new System.DateTimeOffset(lastTime, System.TimeSpan.Zero);
            var elapsed = System.DateTimeOffset.UtcNow - lastAlertDate;

            return elapsed.TotalSeconds >= 60.0d;
        }

        public static bool IsActiveAlertActive(IPreferenceStore preferencesStore)
        {
            return GetIsVibrating(preferencesStore) || GetIsFlashing(preferencesStore) || GetIsRinging(preferencesStore);
        }

        public static bool GetIsVibrating(IPreferenceStore preferencesStore) => preferencesStore.GetValue("current_alert_is_vibrating", false);

        public static void SetIsVibrating(IPreferenceStore preferencesStore, bool isVibrating) => preferencesStore.SetValue("current_alert_is_vibrating", isVibrating);

        public static bool GetIsFlashing(IPreferenceStore preferencesStore) => preferencesStore.GetValue("current_alert_is_flashing", false);

        public static void SetIsFlashing(IPreferenceStore preferencesStore, bool isFlashing) => preferencesStore.SetValue("current_alert_is_flashing", isFlashing);

        public static bool GetIsRinging(IPreferenceStore preferencesStore) => preferencesStore.GetValue("current_alert_is_ringing", false);

        public static void SetIsRinging(IPreferenceStore preferencesStore, bool isRinging) => preferencesStore.SetValue("current_alert_is_ringing", isRinging);

        ///<summary>
        /// Check for phone numbers and filters from the preferences
        /// The logic is as follow :
        /// 1. Format the phone number so it doesn't matter if it contains 00, +<contryCode>, 08, 8, 053
        /// 2. Check for monitored number if the same number is found then. If the filter not set for this number., then return true
        /// 3. Check for the numner's filter and return true if positive match was fond
        /// 4. If the number was not found, check for global filters and return true if positive match was found.
        /// 5. If no match was found return false.
        ///</summary>
        public static bool IsAlertNumber(IPreferenceStore preferencesStore, List<Firebrigade.Core.Models.PhoneNumber> phoneNumbers, string phoneNumber, string message)
        {
            // This is null when parsing fails. The message filters below still run, so an
            // unparseable sender can still raise an alert.
            var receivedNumber = GetValidPhoneNumber(phoneNumber);

            var genralStartWithFilters = GetFilters(preferencesStore, "alert_filter_start");
            var genralContainsFilters = GetFilters(preferencesStore, "alert_filter_contains");

            // 1. check the message for general filters
            if (ApplyStartWithFilter(genralStartWithFilters, message) || ApplyContainsFilter(genralContainsFilters, message))
            {
                return true;
            }

            // 2. If invalid number then we cant do any more check
            if (receivedNumber == null)
            {
                return false;
            }

            // Check if we monitoring any number
            var globalStartWithFilters = GetFilters(preferencesStore, "global_filter_start_with");
            var globalContainsFilters = GetFilters(preferencesStore, "global_filter_contains");
            var phoneUtil = PhoneNumberUtil.GetInstance();
            // The first monitored entry that matches decides the result. Later entries for the
            // same number are never examined.
            foreach (var monitoredNumber in phoneNumbers)
            {
                var monitoredPhone = GetValidPhoneNumber(monitoredNumber.Phone);
                // Skip invalid number or number that don't match the recevied number
                if (monitoredPhone == null || phoneUtil.IsNumberMatch(receivedNumber, monitoredPhone) != PhoneNumberUtil.MatchType.EXACT_MATCH)
                {
                    continue;
                }

                // Check for filters - if one of the filter matched then SMS is accepted
                var monitoredStartWithFilters = !string.IsNullOrEmpty(monitoredNumber.FilterStart) ? monitoredNumber.FilterStart.Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries) : Array.Empty<string>();
                var monitoredContainsFilters = !string.IsNullOrEmpty(monitoredNumber.FilterContains) ? monitoredNumber.FilterContains.Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries) : Array.Empty<string>();

                // 3. The number has filters , try match the filters
                if (monitoredStartWithFilters.Any() || monitoredContainsFilters.Any())
                {
                    // A number's own filters replace the global ones. Global filters are not
                    // consulted for it.
                    return ApplyStartWithFilter(monitoredStartWithFilters, message)
                        || ApplyContainsFilter(monitoredContainsFilters, message);
                }

                // 4. No global filter are set, accept the SMS from this number
                if (!globalStartWithFilters.Any() && !globalContainsFilters.Any())
                {
                    return true;
                }

                // 5. The number do not have filter but the global filter are set - check for filter again
                return ApplyStartWithFilter(globalStartWithFilters, message)
                    || ApplyContainsFilter(globalContainsFilters, message);
            }

            return false;
        }

        private static PhoneNumbers.PhoneNumber GetValidPhoneNumber(string phoneNumber)
        {
            try
            {
                var phoneUtil = PhoneNumberUtil.GetInstance();
                // The device locale's country is the default region for numbers written without a
                // + prefix, so national formats parse for that country only. Any parse exception
                // gives null.
                var country = Java.Util.Locale.Default.Country;
                return phoneUtil.Parse(phoneNumber, country);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Check if the coming call number is one of the numbers from the list
        /// And if the activation of the alert is enalbed for this number
        /// </summary>
        public static bool IsIncomingCallAlertNumber(List<Firebrigade.Core.Models.PhoneNumber> storedNumbers, string incomingNumber)
        {
            if (string.IsNullOrWhiteSpace(incomingNumber))
            {
                return false;
            }

            // Get the validate phone number formated
            var phoneUtil = PhoneNumberUtil.GetInstance();
            var receivedNumber = GetValidPhoneNumber(incomingNumber);
            if (receivedNumber is null)
            {
                return false;
            }

            foreach (var monitoredNumber in storedNumbers)
            {
                // Entries with call alerts turned off or with no phone are skipped before parsing.
                if (!monitoredNumber.ActivateAlertForIncomingCall || string.IsNullOrWhiteSpace(monitoredNumber.Phone))
                {
                    continue;
                }

                var monitoredPhone = GetValidPhoneNumber(monitoredNumber.Phone);

                // Can't validate the phone no
                if (monitoredPhone == null)
                {
                    continue;
                }

                // Match exects number, no force exact match, and short local number local format.
                var match = phoneUtil.IsNumberMatch(receivedNumber, monitoredPhone);
                // NSN and short NSN matches are also accepted. This lets a number stored with or
                // without its country code match the caller.
                if (match == PhoneNumberUtil.MatchType.EXACT_MATCH
                    || match == PhoneNumberUtil.MatchType.NSN_MATCH
                    || match == PhoneNumberUtil.MatchType.SHORT_NSN_MATCH)
                {
                    // Match
                    return true;
                }
            }

            return false;
        }

        public static string GetElapsedTimeBetween(DateTimeOffset startTime, DateTimeOffset stopTime)
        {
            // A default (MinValue) on either side counts as "not set".
            if (startTime == default || stopTime == default)
            {
                return null;
            }

            // Check that the start is before the Stop
            if (stopTime < startTime)
            {
                return null;
            }

            var elapsed = stopTime - startTime;
            // "hh" is the hours component (0–23), and days are dropped. 26 hours prints as
            // "02:00:00".
            return elapsed.ToString(@"hh\:mm\:ss");
        }

        public static string GetElapsedTimeSince(DateTimeOffset startTime)
        {
            if (startTime == default)
            {
                return null;
            }

            // DateTimeOffset compares by UTC instant, so a startTime with a different offset still
            // compares correctly.
            var stopTime = System.DateTimeOffset.Now;

            // Check that the start is before the Stop
            if (stopTime < startTime)
            {
                return null;
            }

            var elapsed = stopTime - startTime;
            return elapsed.ToString(@"hh\:mm\:ss");
        }

        ///<summary>
        ///Check the if the alert stop time is running , 
        ///So we will not start the alert twice
        ///</summary>
        public static bool IsAlerRunning(IPreferenceStore preferencesStore)
        {
            var state = preferencesStore.GetValue("current_alert_state", (string?)null);
            // The comparison is ordinal and case-sensitive.
            return !string.IsNullOrEmpty(state) && state.Equals("alert_state_running");
        }

        private static List<string> GetFilters(IPreferenceStore preferencesStore, string? preferenceKey)
        {
            if (preferenceKey is null)
            {
                return new List<string>();
            }

            var filters = preferencesStore.GetValue(preferenceKey, string.Empty);
            return !string.IsNullOrEmpty(filters) ? filters.Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).ToList() : new List<string>();
        }

        private static bool ApplyStartWithFilter(IEnumerable<string> filters, string message)
        {
            // An empty or null message matches nothing. The match is case-insensitive, so "fire"
            // matches "FIRE ALARM".
            return !string.IsNullOrEmpty(message) && filters.Any(filter => message.StartsWith(filter.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        private static bool ApplyContainsFilter(IEnumerable<string> filters, string message)
        {
            return !string.IsNullOrEmpty(message) && filters.Any(filter => message.Contains(filter.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Check whether the Firestation location has been stored in the preferences.
        /// </summary>
        public static bool IsFirestationLocationSet(IPreferenceStore preferencesStore)
        {
            if (preferencesStore is null)
            {
                return false;
            }
            // NaN marks "not set", so a stored 0,0 still counts as a set location.
            var lat = preferencesStore.GetValue("PrefsFirestationLat", double.NaN);
            var lng = preferencesStore.GetValue("PrefsFirestationLng", double.NaN);

            return !(double.IsNaN(lat) || double.IsNaN(lng));
        }
    }
}
