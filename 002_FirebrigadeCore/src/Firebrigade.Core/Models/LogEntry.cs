/*
 * Row of the logs table: level, message and optional data, the caller's member, file and line, a
 * creation time kept as text, and a dispatched flag that LogsStore queries on.
 */
using Firebrigade.Core.Helpers;
using SQLite;

namespace Firebrigade.Core.Models;

[Table(DatabaseHelper.Log.TableName)]
public class LogEntry
{
    [PrimaryKey, AutoIncrement, Column(DatabaseHelper.Log.Id)]
    public long Id { get; set; }

    [Column(DatabaseHelper.Log.Level)]
    public string Level { get; set; } = string.Empty;

    [Column(DatabaseHelper.Log.Message)]
    public string? Message { get; set; }

    [Column(DatabaseHelper.Log.Data)]
    public string? Data { get; set; }

    [Column(DatabaseHelper.Log.Member)]
    public string Member { get; set; } = string.Empty;

    [Column(DatabaseHelper.Log.File)]
    public string File { get; set; } = string.Empty;

    [Column(DatabaseHelper.Log.Line)]
    public int Line { get; set; }

    /// <summary>
    /// Because this is a string, LogsStore's ORDER BY created_at sorts it as text.
    /// </summary>
    [Column(DatabaseHelper.Log.CreatedAt)]
    public string CreatedAt { get; set; } = string.Empty;

    [Column(DatabaseHelper.Log.Dispatched)]
    public bool Dispatched { get; set; }
}
