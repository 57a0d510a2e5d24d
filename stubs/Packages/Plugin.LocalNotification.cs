// Stand-in for Plugin.LocalNotification (no registry serves it here): the members MyNoteBook calls.
// Showing, cancelling and clearing notifications are told to the stand-in device through Changed,
// which prints them.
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
        void Cancel(params int[] notificationIdList);
        void ClearAll();
        event EventHandler<string> Changed;
    }

    class NotificationService : INotificationService
    {
        public event EventHandler<string> Changed;

        /// <summary>
        /// The request is only announced through Changed. No notification is queued, and the task
        /// gives true whatever the request holds.
        /// </summary>
        public Task<bool> Show(NotificationRequest request)
        {
            Changed?.Invoke(this, $"notification {request.NotificationId} \"{request.Title}\" scheduled for {request.Schedule?.NotifyTime:yyyy-MM-dd HH:mm}");
            return Task.FromResult(true);
        }

        public void Cancel(params int[] notificationIdList)
            => Changed?.Invoke(this, $"notification {string.Join(",", notificationIdList)} cancelled");

        public void ClearAll() => Changed?.Invoke(this, "notifications cleared");
    }

    public enum NotificationCategoryType { Reminder }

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
        public AndroidIcon(string resourceName) { }
    }

    public class AndroidOptions
    {
        public AndroidIcon IconLargeName { get; set; }
        public AndroidIcon IconSmallName { get; set; }
    }
}
