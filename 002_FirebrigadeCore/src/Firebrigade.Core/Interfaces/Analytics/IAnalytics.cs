/*
 * Logging and analytics contract used across the core. Most methods take caller member, file and
 * line parameters that are filled in automatically at each call site, so callers pass only the
 * message and data. Handlers call TrackException and then rethrow, and they publish info after
 * successful store updates.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Firebrigade.Core.Interfaces;

public interface IAnalytics
{
    void PublishInfo(
        string message,
        object? data = null,
        [CallerMemberName] string memberName = "",
        [CallerFilePath] string filePath = "",
        [CallerLineNumber] int lineNumber = 0);

    void PublishWarning(
        string message,
        object? data = null,
        [CallerMemberName] string memberName = "",
        [CallerFilePath] string filePath = "",
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// Both the exception and the message are optional, so an error can be reported with only one
    /// of them.
    /// </summary>
    void PublishError(
        Exception? ex = null,
        string? message = null,
        object? data = null,
        [CallerMemberName] string memberName = "",
        [CallerFilePath] string filePath = "",
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// Unlike PublishError, the exception is required here; the message adds context such as an
    /// alert id.
    /// </summary>
    void TrackException(
        Exception ex,
        string? message = null,
        [CallerMemberName] string memberName = "",
        [CallerFilePath] string filePath = "",
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// Takes an expression rather than a value, for example () =&gt; view, so implementations can
    /// inspect which expression was null.
    /// </summary>
    void PublishUnexpectedNull<T>(
        Expression<Func<T>> expr,
        [CallerMemberName] string memberName = "",
        [CallerFilePath] string filePath = "",
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// The only method without caller information. Its priority uses Android log levels and
    /// defaults to Info.
    /// </summary>
    void TrackEvent(
        string eventName,
        string category,
        string? data = null,
        Android.Util.LogPriority priority = Android.Util.LogPriority.Info);
}
