using System;
using Device;

/// <summary>
/// Local notifications through the device's notification centre; a new one replaces the pending one.
/// </summary>
public static class RSLocalNotifications
{
    public static void SetupNotification(string message, DateTime fireTime)
    {
        NotificationCenter.CancelAll();
        NotificationCenter.Schedule(message, fireTime);
    }

    public static void ResetAppBadgeIcon()
    {
        NotificationCenter.badge = 0;
    }
}
