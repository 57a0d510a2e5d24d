/*
 * Builds a tabbed about screen whose three child pages are added one by one from a background
 * task, half a second apart, each addition marshalled onto the main thread.
 */
namespace LorraRo
{
    public class About : TabbedPage
    {
        public About(string AppDetailText)
        {

            // The constructor returns before any tab exists, so tabs appear after about 0.5, 1 and
            // 1.5 seconds.
            Task.Run(async () =>
            {
                await Task.Delay(500);
                // The call is not awaited, so the next delay starts at once.
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    Children.Add(new AboutAppPage(AppDetailText));

                });

                await Task.Delay(500);
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    Children.Add(new AboutInfoPage());

                });

                await Task.Delay(500);
                MainThread.InvokeOnMainThreadAsync(() =>
                {

                    Children.Add(new AboutLorraRoPage());

                });

            });


        }
    }


}
