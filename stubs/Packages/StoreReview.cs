// Stand-in for the StoreReview plugin (no registry serves it here): the member LorraRo calls,
// OpenStoreListingAsync. It opens the app's store listing through MAUI's Launcher (the store
// app), or the Play Store web page through the Browser when no store app answers.
namespace Plugin.StoreReview
{
    public enum StoreListingAction { Browse }

    public class StoreReview
    {
        public static StoreReview Default { get; } = new();

        public async Task<bool> OpenStoreListingAsync(string appId, StoreListingAction action = StoreListingAction.Browse)
        {
            if (await Launcher.Default.TryOpenAsync(new Uri("market://details?id=" + appId)))
                return true;
            return await Browser.Default.OpenAsync("https://play.google.com/store/apps/details?id=" + appId, BrowserLaunchMode.External);
        }
    }
}
