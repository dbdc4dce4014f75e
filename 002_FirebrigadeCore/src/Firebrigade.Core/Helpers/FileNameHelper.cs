/*
 * Strips the directory and extension from a path, so "/a/b/c.mp3" gives "c".
 */
namespace Firebrigade.Core.Helpers;

public static class FileNameHelper
{
    public static string Extract(string fileName) => Path.GetFileNameWithoutExtension(fileName);
}
