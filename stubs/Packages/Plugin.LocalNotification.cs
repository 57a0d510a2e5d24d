// Stand-in for Plugin.LocalNotification (no registry serves it here): the members MyNoteBook calls.
// A shown request is kept as scheduled until it is cancelled or cleared; Pending lists them and
// Changed tells the stand-in device.
using Plugin.LocalNotification.AndroidOption;

namespace Plugin.LocalNotification
{
    public static class LocalNotificationCenter
    {
        public static INotificationService Current { get; } = new NotificationService();
    }

    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseLocalNotification(this MauiAppBuilder builder) => builder;
    }

    public interface INotificationService
    {
        Task<bool> Show(NotificationRequest request);
        bool Cancel(params int[] notificationIdList);
        bool ClearAll();
        IReadOnlyList<NotificationRequest> Pending { get; }
        event EventHandler<string> Changed;
    }

    class NotificationService : INotificationService
    {
        readonly List<NotificationRequest> pending = new();
        public event EventHandler<string> Changed;

        public IReadOnlyList<NotificationRequest> Pending { get { lock (pending) return pending.ToList(); } }

        public Task<bool> Show(NotificationRequest request)
        {
            lock (pending)
            {
                pending.RemoveAll(r => r.NotificationId == request.NotificationId);
                pending.Add(request);
            }
            Changed?.Invoke(this, $"notification {request.NotificationId} \"{request.Title}\" scheduled for {request.Schedule?.NotifyTime:yyyy-MM-dd HH:mm}");
            return Task.FromResult(true);
        }

        public bool Cancel(params int[] notificationIdList)
        {
            int removed;
            lock (pending) removed = pending.RemoveAll(r => notificationIdList.Contains(r.NotificationId));
            Changed?.Invoke(this, $"notification {string.Join(",", notificationIdList)} cancelled");
            return removed > 0;
        }

        public bool ClearAll()
        {
            lock (pending) pending.Clear();
            Changed?.Invoke(this, "notifications cleared");
            return true;
        }
    }

    public enum NotificationCategoryType { None, Reminder }

    public class NotificationRequestSchedule
    {
        public DateTime? NotifyTime { get; set; }
    }

    public class NotificationRequest
    {
        public int NotificationId { get; set; }
        public string ReturningData { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public NotificationCategoryType CategoryType { get; set; }
        public NotificationRequestSchedule Schedule { get; set; }
        public AndroidOptions Android { get; set; }
    }
}

namespace Plugin.LocalNotification.AndroidOption
{
    public class AndroidIcon
    {
        public AndroidIcon(string resourceName) { ResourceName = resourceName; }
        public string ResourceName { get; }
    }

    public class AndroidOptions
    {
        public AndroidIcon IconLargeName { get; set; }
        public AndroidIcon IconSmallName { get; set; }
    }
}
