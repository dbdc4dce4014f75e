/*
 * Extension methods that return a value unchanged or throw ArgumentNullException named after the
 * caller's argument expression.
 */
using System.Runtime.CompilerServices;

namespace Firebrigade.Core.Helpers;

public static class Guard
{
    /// <summary>
    /// Also throws when the value is non-null but of another type, still as ArgumentNullException,
    /// with the expected type's name in the message.
    /// </summary>
    public static T GetRequiredValueOfType<T>(this object? value, [CallerArgumentExpression(nameof(value))] string paramName = "")
        => value is T result ? result : throw new ArgumentNullException(paramName, $"Expected a value of type {typeof(T).Name}.");

    public static T GetRequiredValueOfType<T>(this T? value, [CallerArgumentExpression(nameof(value))] string paramName = "")
        where T : class
        => value ?? throw new ArgumentNullException(paramName);

    public static T GuardAgainstNull<T>(this T? value, [CallerArgumentExpression(nameof(value))] string paramName = "")
        where T : class
        => value ?? throw new ArgumentNullException(paramName);
}
