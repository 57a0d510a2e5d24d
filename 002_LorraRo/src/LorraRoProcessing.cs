/*
 * Shows an icon in a square frame and spins it in 2000 ms full turns while a flag stays set.
 * Setting IsAnimationPlaying true, or calling showprocessing, starts the spin loop on the main
 * thread. Setting it false lets the current turn finish, and then the loop stops. The processing
 * flag decides whether to keep spinning, and the turning flag marks a running loop, so at most one
 * loop runs at a time.
 */
using Microsoft.Maui.Platform;
using System;

namespace LorraRo
{
    public class LorraRoProcessing : Frame
    {
        Microsoft.Maui.Controls.Image imageview = null;
        private bool processing = false;
        private bool turning = false;

        /// <summary>
        /// The size sets both the frame and the image, so the default gives a 40 by 40 box.
        /// </summary>
        public LorraRoProcessing(int size = 40)
        {
            this.HeightRequest = size;
            this.WidthRequest = size;
            this.BackgroundColor = Colors.Transparent;
            imageview = new Microsoft.Maui.Controls.Image();
            imageview.VerticalOptions = LayoutOptions.Fill;
            imageview.HorizontalOptions = LayoutOptions.Fill;
            imageview.Aspect = Aspect.AspectFill;
            imageview.Source = ImageSource.FromFile(AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "lorraro_star.png"));
            imageview.BackgroundColor = Colors.Transparent;
            imageview.HeightRequest = size;
            imageview.WidthRequest = size;
            this.Content = imageview;
        }
        public bool IsAnimationPlaying 
        {
            get { return processing; }
            // Setting false ends the loop; setting true while a loop is still turning keeps that
            // one loop.
            set { processing = value;
                if (processing)
                showprocessing();
            }
        }
        public async void showprocessing(string ImageWithPath = "", bool IsDirectionAntiClock = true)
        {
            // Off the main thread, the same call is posted to the main thread with the same
            // arguments, and the loop runs there.
            if (MainThread.IsMainThread)
            {
                processing = true;

                if (this.imageview != null)
                {
                    // An empty path keeps the current image. A given path swaps the source even
                    // while a loop is already turning.
                    if (!string.IsNullOrEmpty(ImageWithPath))
                        imageview.Source = ImageSource.FromFile(ImageWithPath);
                    // A loop still turning carries on, so no second loop starts beside it.
                    if (turning) return;
                    turning = true;
                    while (processing)
                    {

                        if (IsDirectionAntiClock)
                        {
                            var taResult = await imageview.RotateTo(-360, 2000);
                            // Resetting to 0 lets the next RotateTo make a full turn again,
                            // because a view left at -360 would not move.
                            imageview.Rotation = 0;
                        }

                        else
                        {
                            var taResult = await imageview.RotateTo(360, 2000);
                            imageview.Rotation = 0;
                        }
                    }
                    // Cleared after the loop ends, so a later start can begin a fresh loop.
                    turning = false;
                }
            }
            else
                _ = MainThread.InvokeOnMainThreadAsync(() => showprocessing(ImageWithPath, IsDirectionAntiClock));
        }

    }
}
