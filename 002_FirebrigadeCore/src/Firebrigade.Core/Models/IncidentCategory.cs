/*
 * Row of the incident categories table, with an autoincrement id, a name, a key filter text, a
 * color held as an int, and an optional category id that may be null.
 */
using Firebrigade.Core.Helpers;
using SQLite;

namespace Firebrigade.Core.Models;

[Table(DatabaseHelper.IncidentCategory.TableName)]
public class IncidentCategory : Java.Lang.Object
{
    [PrimaryKey, AutoIncrement, Column(DatabaseHelper.Common.Id)]
    public long Id { get; set; }

    [Column(DatabaseHelper.Common.Name)]
    public string Name { get; set; } = string.Empty;

    [Column(DatabaseHelper.IncidentCategory.KeyFilter)]
    public string KeyFiletr { get; set; } = string.Empty;

    [Column(DatabaseHelper.IncidentCategory.Color)]
    public int Color { get; set; }

    [Column(DatabaseHelper.IncidentCategory.CategoryId)]
    public int? CategoryId { get; set; }
}
