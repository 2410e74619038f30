// Stand-in for Plugin.LocalNotifications: the phone keeps the schedule (one notification an id) and
// prints one line a call.
using System;
using System.Collections.Generic;

namespace Plugin.LocalNotifications
{
    public interface ILocalNotifications
    {
        void Show(string title, string body, int id, DateTime notifyTime);
        void Cancel(int id);
    }

    public class ScheduledNotification
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public DateTime NotifyTime { get; set; }
    }

    public static class CrossLocalNotifications
    {
        public static ILocalNotifications Current { get; } = new LocalNotificationsImplementation();
    }

    public class LocalNotificationsImplementation : ILocalNotifications
    {
        public static Dictionary<int, ScheduledNotification> Scheduled { get; } = new Dictionary<int, ScheduledNotification>();

        public void Show(string title, string body, int id, DateTime notifyTime)
        {
            Scheduled[id] = new ScheduledNotification { Title = title, Body = body, NotifyTime = notifyTime };
            Console.WriteLine("NOTIFY #" + id + " at " + notifyTime.ToString("yyyy-MM-dd HH:mm") + ": " + title + " | " + body);
        }

        public void Cancel(int id)
        {
            Scheduled.Remove(id);
            Console.WriteLine("NOTIFY #" + id + " cancelled");
        }
    }
}
