// Stand-in for CommunityToolkit.Maui (no registry serves it here): only the Popup v1 members, the
// popup extensions, UseMauiCommunityToolkit and the colour helpers that LorraRo and MyNoteBook call.
// A shown popup stays in Popup.Shown (where the stand-in device reads what is on screen) until it
// is closed; ShowPopupAsync ends with the result handed to Close.
namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    public static class ColorConversionExtensions
    {
        public static Color WithRed(this Color color, double red) => new((float)red, color.Green, color.Blue, color.Alpha);
        public static Color WithGreen(this Color color, double green) => new(color.Red, (float)green, color.Blue, color.Alpha);
        public static Color WithBlue(this Color color, double blue) => new(color.Red, color.Green, (float)blue, color.Alpha);
    }
}

namespace CommunityToolkit.Maui.Views
{
    public class Popup : Element
    {
        /// <summary>The popups on screen, the newest last.</summary>
        public static List<Popup> Shown { get; } = new();

        readonly TaskCompletionSource<object> closing = new();
        View content;

        public View Content
        {
            get => content;
            set { content = value; if (value != null) value.Parent = this; }
        }
        public Color Color { get; set; }
        public Size Size { get; set; }
        public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

        public event EventHandler Closed;

        internal Task<object> Result => closing.Task;

        internal void Open(Page page)
        {
            Parent = page;
            Shown.Add(this);
        }

        public void Close(object result = null)
        {
            if (!Shown.Remove(this)) return;
            Closed?.Invoke(this, EventArgs.Empty);
            closing.TrySetResult(result);
        }

        /// <summary>What a tap outside the popup does: closes it only when it allows that.</summary>
        public void TapOutside()
        {
            if (CanBeDismissedByTappingOutsideOfPopup) Close();
        }
    }

    public static class PopupExtensions
    {
        public static void ShowPopup(this Page page, Popup popup) => popup.Open(page);

        public static Task<object> ShowPopupAsync(this Page page, Popup popup)
        {
            popup.Open(page);
            return popup.Result;
        }
    }
}
