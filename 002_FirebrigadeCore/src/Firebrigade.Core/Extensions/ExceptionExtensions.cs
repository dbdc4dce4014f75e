/*
 * Flattens an exception and its chain of inner exceptions into multi-line text, so the whole cause
 * is readable in one string.
 */
using System.Text;

namespace Firebrigade.Core.Extensions;

public static class ExceptionExtensions
{
    /// <summary>
    /// Pomocná metoda pro snadné získání celéhо textu chyby.
    /// </summary>
    public static string GetFullMessage(this Exception? ex)
    {
        // A null exception gives fixed text instead of throwing.
        if (ex == null)
            return "An unknown error occurred.";

        var sb = new StringBuilder();
        AppendExceptionMessages(ex, sb);
        return sb.ToString();
    }

    /// <summary>
    /// Recurses once per inner exception. For example, a wrapper with one inner exception yields
    /// "Error: outer", "Inner Exception:", "Error: inner".
    /// </summary>
    private static void AppendExceptionMessages(Exception ex, StringBuilder sb)
    {
        sb.AppendLine($"Error: {ex.Message}");
        if (ex.InnerException != null)
        {
            sb.AppendLine("Inner Exception:");
            AppendExceptionMessages(ex.InnerException, sb);
        }
    }
}
