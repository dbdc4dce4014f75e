/*
 * Holds the table and column name strings for the local database, grouped by table. Each nested
 * class gives one table's name and its own columns. Common holds names that do not belong to a
 * single table. The values must match the stored schema exactly, including their mixed snake_case
 * and camelCase spellings, so changing a value points queries at a different column.
 */
namespace Firebrigade.Core.Helpers;

public static class DatabaseHelper
{
    /// <summary>
    /// The alarm table. ReactionDate and ReachedStation map to camelCase columns, while the
    /// category columns use snake_case.
    /// </summary>
    public static class AlarmRecord
    {
        public const string TableName = "alarms";
        public const string Date = "date";
        public const string Contact = "contact";
        public const string Message = "message";
        public const string CategoryKey = "category_key";
        public const string CategoryName = "category_name";
        public const string Reaction = "reaction";
        public const string ReactionDate = "reactionDate";
        public const string ReachedStation = "reachedStationDate";
    }

    /// <summary>
    /// Names not tied to one table, such as the generic id, entity_id and name columns.
    /// </summary>
    public static class Common
    {
        public const string Id = "id";
        public const string EntityId = "entity_id";
        public const string Name = "name";
    }

    /// <summary>
    /// The contact table is named phone_numbers. ActivateAlertForIncomingCall is stored under a
    /// camelCase column name.
    /// </summary>
    public static class Contact
    {
        public const string TableName = "phone_numbers";

        public const string Phone = "phone";
        public const string FilterStart = "filter_start";
        public const string FilterContains = "filter_contains";
        public const string ActivateAlertForIncomingCall = "activateAlertForIncomingCall";
    }

    /// <summary>
    /// The incident category table. Its key column is spelled filter_key.
    /// </summary>
    public static class IncidentCategory
    {
        public const string TableName = "incident_categories";
        public const string KeyFilter = "filter_key";
        public const string Color = "color";
        public const string CategoryId = "category_id";
    }

    public static class Log
    {
        public const string TableName = "logs";

        /// <summary>
        /// Log declares its own Id with the same value as Common.Id.
        /// </summary>
        public const string Id = "id";
        public const string Level = "level";
        public const string Message = "message";
        public const string Data = "data";
        public const string Member = "member";
        public const string File = "file";
        public const string Line = "line";
        public const string CreatedAt = "created_at";
        public const string Dispatched = "dispatched";
    }
}
