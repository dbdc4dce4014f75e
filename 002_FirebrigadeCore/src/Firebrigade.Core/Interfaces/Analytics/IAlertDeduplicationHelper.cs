namespace Firebrigade.Core.Interfaces;

/// <summary>
/// Helper service for alert deduplication to prevent duplicate alerts
/// from multiple sources within a configured time window.
/// </summary>
public interface IAlertDeduplicationHelper
{
    /// <summary>
    /// Checks if an alert should be triggered based on deduplication rules.
    /// </summary>
    /// <param name="phoneNumber">The phone number to check.</param>
    /// <param name="message">The message to check.</param>
    /// <param name="source">The source of the alert (e.g., "Sms", "Call").</param>
    /// <param name="deduplicationWindowMs">Optional time window in milliseconds (defaults to system setting).</param>
    /// <returns>True if the alert should be triggered, false if it's a duplicate.</returns>
    bool ShouldTriggerAlert(string phoneNumber, string message, string source, int? deduplicationWindowMs = null);
}
