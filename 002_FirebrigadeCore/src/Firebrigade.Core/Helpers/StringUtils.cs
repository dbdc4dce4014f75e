/*
 * Uppercases the first character and returns null or empty input unchanged.
 */
namespace Firebrigade.Core.Helpers;

public static class StringUtils
{
    public static string? MakeFirstLetterUpperCase(string? str) => string.IsNullOrEmpty(str) ? str : $"{str[0].ToString().ToUpper()}{str[1..]}";
}
