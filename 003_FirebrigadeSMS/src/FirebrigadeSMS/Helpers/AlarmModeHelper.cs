/*
 * Works out the alarm volume for the current moment. If the user has turned on a custom mode
 * window and the local time falls inside it, the custom volume percentage from preferences is
 * used; otherwise the base percentage is used. That percentage is then scaled to the device's
 * maximum music stream volume. The window is stored as two time strings, which are parsed in
 * 24-hour or 12-hour form and compared against today's clock, wrapping past midnight when the
 * start is later than the end.
 */
using System;
using System.Runtime.Versioning;
using Android.Content;
using Android.Media;
using Android.Runtime;
using Android.Text.Format;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Helpers;

using Stream = Android.Media.Stream;

namespace FirebrigadeSMS.Helpers
{
    [SupportedOSPlatform("android28.0")]
    public static class AlarmModeHelper
    {
        public static bool IsUserTimeFormat24Hour(Context ctx)
        {
            return DateFormat.Is24HourFormat(ctx);
        }

        public static string GetCustomAlarmModeDefaultFromTime(Context ctx)
        {
            // The default is given in the user's clock format, so it matches the format that
            // ParseTimeString tries first.
            return IsUserTimeFormat24Hour(ctx) ? "23:00" : "11:00 PM";
        }

        public static string GetCustomAlarmModeDefaultToTime(Context ctx)
        {
            return IsUserTimeFormat24Hour(ctx) ? "06:00" : "06:00 AM";
        }

        public static int GetVolumeValue(Context ctx, IPreferenceStore preferences)
        {
            int volumePercentage = GetCurrentAlarmVolumePercentage(ctx, preferences);

            // A zero or negative percentage returns 0 without querying the AudioManager.
            if (volumePercentage <= 0) return 0;

            var audioManager = ctx.GetSystemService(Context.AudioService).GetRequiredValueOfType<AudioManager>("ctx.GetSystemService(Context.AudioService)");
            var maxAlarmVolume = audioManager.GetStreamMaxVolume(Stream.Music);

            // Example: a maximum of 15 at 50% gives (int)7.5 = 7, since the cast truncates. The
            // clamp keeps the result within 0..max even if a stored percentage is above 100.
            int alarmVolume = (int)(maxAlarmVolume * (volumePercentage / 100.0));
            alarmVolume = Math.Max(0, Math.Min(alarmVolume, maxAlarmVolume));

            return alarmVolume;
        }

        public static int GetCurrentAlarmVolumePercentage(Context ctx, IPreferenceStore preferences)
        {
            if (!IsCustomAlarmModeTimeNow(ctx, preferences))
            {
                // When nothing is stored, the base volume is 100 and the custom volume is 50.
                return preferences.GetValue("baseAlarmModeVolume", AlarmHelper.BaseAlarmModeVolume);
            }
            else
            {
                return preferences.GetValue("customAlarmModeVolume", AlarmHelper.CustomAlarmModeVolume);
            }
        }

        public static (int hours, int minutes) ParseTimeString(Context ctx, string timeString)
        {
            // A time saved under the other clock format (the user switched it since) is read too.
            DateTime dateTime;
            // A string that matches neither format throws FormatException, and nothing in this
            // class catches it.
            if (IsUserTimeFormat24Hour(ctx))// time sys format
            {
                dateTime = DateTime.ParseExact(timeString, new[] { "HH:mm", "hh:mm tt" }, null, System.Globalization.DateTimeStyles.None);
            }
            else
            {
                dateTime = DateTime.ParseExact(timeString, new[] { "hh:mm tt", "HH:mm" }, null, System.Globalization.DateTimeStyles.None);
            }
            return (dateTime.Hour, dateTime.Minute);
        }

        /// <summary>
        /// Determines if the current time falls within the configured custom alarm mode
        /// time window.  Handles overnight spans (e.g. 23:00 -> 06:00) where the end
        /// time is earlier than the start time.
        /// </summary>
        /// <param name="ctx">Android Context.</param>
        /// <param name="preferences">Preference store to read start/end time from.</param>
        public static bool IsCustomAlarmModeTimeNow(Context ctx, IPreferenceStore preferences)
        {
            if (!preferences.GetValue("customAlarmMode", false))
            {
                return false;
            }

            var startTimeString = GetCustomAlarmModeTime("customAlarmModeFrom", preferences);
            var endTimeString = GetCustomAlarmModeTime("customAlarmModeTo", preferences);

            // If either end of the window is missing, custom mode is treated as off, even when the
            // toggle is on.
            if (string.IsNullOrEmpty(startTimeString) || string.IsNullOrEmpty(endTimeString))
            {
                return false;
            }

            var (startHour, startMinute) = ParseTimeString(ctx, startTimeString);
            var (endHour, endMinute) = ParseTimeString(ctx, endTimeString);

            var now = DateTime.Now;
            var startTime = new DateTime(now.Year, now.Month, now.Day, startHour, startMinute, 0);
            var endTime = new DateTime(now.Year, now.Month, now.Day, endHour, endMinute, 0);

            // Example: for 23:00 to 06:00 the start is later than the end, so 23:30 and 05:00
            // match while 12:00 does not. Both ends of the window are inclusive.
            if (startTime > endTime)
            {
                return now >= startTime || now <= endTime; // check if its now between overnight time
            }

            return now >= startTime && now <= endTime;
        }

        private static string? GetCustomAlarmModeTime(string type, IPreferenceStore preferences)
        {
            return preferences.GetValue(type, (string?)null);
        }
    }
}
