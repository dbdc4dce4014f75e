/*
 * Row of the alarm files table: an autoincrement id plus a display name and a stored file path.
 */
using SQLite;

namespace Firebrigade.Core.Models;

[Table(SQLiteHelper.TABLE_ALARM_FILES)]
public class AlarmFile
{
    [PrimaryKey, AutoIncrement, Column("id")]
    public long Id { get; set; }

    [Column("name")]
    public string Name { get; set; } = string.Empty;

    [Column("file_path")]
    public string FilePath { get; set; } = string.Empty;
}
