/*
 * Declares showing app, periodic-alert, distance-check and update notifications, and stopping a
 * periodic alert by alert id. It also closes or checks notifications by int id and builds the
 * foreground Notification.
 */
using Android.App;

namespace FirebrigadeSMS.Interfaces;

public interface INotificationManager
{
    void ShowAppNotification();
    void ShowPeriodicAlertNotification(long alertId, string phoneNumber, string message);
    void StopPeriodicAlertNotification(long alertId);
    void ShowDistanceCheckNotification();
    void ShowAppAvailableUpdateNotification();
    Notification GetAppForegroundNotification();
    void CloseAppNotification(int notificationId);
    bool IsNotificationVisible(int notificationId);
}
