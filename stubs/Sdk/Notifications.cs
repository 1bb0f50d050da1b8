// Stand-in of the device's notification centre: it keeps the scheduled local notifications and the
// app badge; nothing is shown.
using System;
using System.Collections.Generic;

namespace Device
{
    public static class NotificationCenter
    {
        public class Notification
        {
            public string message;
            public DateTime fireTime;
        }

        public static List<Notification> scheduled = new List<Notification>();
        public static int badge;

        public static void Schedule(string message, DateTime fireTime)
        {
            scheduled.Add(new Notification { message = message, fireTime = fireTime });
        }

        public static void CancelAll() { scheduled.Clear(); }
    }
}
