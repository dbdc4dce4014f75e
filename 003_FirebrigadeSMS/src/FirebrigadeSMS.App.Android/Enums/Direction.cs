/*
 * Three values, None, Left and Right; None is zero and the default.
 */
namespace FirebrigadeSMS.App.Android.Enums;

public enum Direction
{
    None,
    Left,
    Right
}
