namespace FirebrigadeSMS.Helpers;

/// <summary>
/// All five ids differ. Android replaces a shown notification when another is posted with the same
/// id.
/// </summary>
public static class NotificationConstants
{
    /// <summary>
    /// ID foreground-уведомления
    /// </summary>
    public const int MainAppNotificationId = 72;

    /// <summary>
    /// ID foreground-уведомления мягкого пуша о новой версии приложения
    /// </summary>
    public const int AvailableUpdateNotificationId = 73;

    /// <summary>
    /// ID alert-уведомления (тревога при входящем звонке)
    /// </summary>
    public const int AlertNotificationId = 1001;

    /// <summary>
    /// ID уведомления проверки расстояния
    /// </summary>
    public const int DistanceCheckNotificationId = 1002;

    /// <summary>
    /// ID silent-уведомления (обработка SMS)
    /// </summary>
    public const int SmsProcessingNotificationId = 1003;

    /// <summary>
    /// Changing a channel id creates a new channel, because Android keeps user settings per id.
    /// </summary>
    public const string ChannelApp = "firebrigade_app_channel";
    public const string ChannelAlert = "firebrigade_alert_channel";
    public const string ChannelSilent = "firebrigade_silent_channel";
}
