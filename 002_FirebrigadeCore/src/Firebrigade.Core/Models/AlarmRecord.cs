/*
 * One received alarm as stored in SQLite, with the user's reaction and the times of reaction and
 * of reaching the station. Two computed strings format those times for display. ContactName is not
 * a column and is filled in after loading.
 */
using Firebrigade.Core.Enums;
using Firebrigade.Core.Helpers;
using SQLite;

namespace Firebrigade.Core.Models;

[Table(DatabaseHelper.AlarmRecord.TableName)]
public class AlarmRecord : Java.Lang.Object
{
    [PrimaryKey, AutoIncrement, Column(DatabaseHelper.Common.Id)]
    public long Id { get; set; }

    [Column(DatabaseHelper.AlarmRecord.Date)]
    public DateTimeOffset Date { get; set; }

    [Column(DatabaseHelper.AlarmRecord.Contact)]
    public string Contact { get; set; } = string.Empty;

    [Column(DatabaseHelper.AlarmRecord.Message)]
    public string Message { get; set; } = string.Empty;

    [Column("color")]
    public int? Color { get; set; }

    [Column(DatabaseHelper.AlarmRecord.CategoryName)]
    public string? CategoryName { get; set; }

    [Column(DatabaseHelper.AlarmRecord.CategoryKey)]
    public string? CategoryKey { get; set; }

    [Column(DatabaseHelper.AlarmRecord.Reaction)]
    public AlertReaction Reaction { get; set; }

    [Column(DatabaseHelper.AlarmRecord.ReactionDate)]
    public DateTimeOffset? ReactionDate { get; set; }

    [Column(DatabaseHelper.AlarmRecord.ReachedStation)]
    public DateTimeOffset? ReachedStationDate { get; set; }

    [Ignore]
    public string? ContactName { get; set; }

    public string? ReactionTimeFormatted => FormatSinceAlarm(ReactionDate);

    public string? TimeToStationFormatted => FormatSinceAlarm(ReachedStationDate);

    /// <summary>
    /// Time elapsed since Date as hh:mm:ss, or null when the time is missing or earlier than Date.
    /// Example: an alarm at 10:00:00 and a reaction at 10:02:05 give "00:02:05". Whole days are not
    /// shown, so 25 hours prints as "01:00:00".
    /// </summary>
    private string? FormatSinceAlarm(DateTimeOffset? time)
        => time is { } t && t >= Date ? (t - Date).ToString(@"hh\:mm\:ss") : null;
}
