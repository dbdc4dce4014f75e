/*
 * Stored contact: a name and phone, two optional message filters, and a flag marking the number
 * for incoming-call alerts.
 */
using Firebrigade.Core.Helpers;
using SQLite;

namespace Firebrigade.Core.Models;

[Table(DatabaseHelper.Contact.TableName)]
public class PhoneNumber : Java.Lang.Object
{
    [PrimaryKey, AutoIncrement, Column(DatabaseHelper.Common.Id)]
    public long Id { get; set; }

    [Column(DatabaseHelper.Common.Name)]
    public string Name { get; set; } = string.Empty;

    [Column(DatabaseHelper.Contact.Phone)]
    public string Phone { get; set; } = string.Empty;

    [Column(DatabaseHelper.Contact.FilterStart)]
    public string? FilterStart { get; set; }

    [Column(DatabaseHelper.Contact.FilterContains)]
    public string? FilterContains { get; set; }

    /// <summary>
    /// PhoneNumbersStore.GetAllCallAlertNumbers returns only rows with this set.
    /// </summary>
    [Column(DatabaseHelper.Contact.ActivateAlertForIncomingCall)]
    public bool ActivateAlertForIncomingCall { get; set; }
}
