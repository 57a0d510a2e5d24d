using CommunityToolkit.Maui.Views;

namespace LorraRo;

/// <summary>
/// The broadcast notice: its message, image and command buttons in a popup over the main page.
/// </summary>
public class LorraRoBroadCastMessage
{
    bool visible = true;
    bool running;
    View view;
    Image image;

    /// <summary>Whether the notice's contents are shown.</summary>
    public bool IsVisible
    {
        get => visible;
        set { visible = value; if (view != null) view.IsVisible = value; }
    }

    /// <summary>Whether the notice's (animated) image plays.</summary>
    public bool IsRunning
    {
        get => running;
        set { running = value; if (image != null) image.IsAnimationPlaying = value; }
    }

    /// <summary>
    /// Shows the notice until it is closed. A tap on a command button closes it after the button's
    /// own action; primary then runs when that button carries the primary command (any button when
    /// it is None), otherwise secondary runs.
    /// </summary>
    public async Task BroadCastMessageAlert(Label message, Image img, LorraRoButton button1, LorraRoButton button2, LorraRo_BroadCastMessageCommandType primaryaction, Func<Task> primary, Func<Task> secondary)
    {
        bool primarychosen = false;
        LorraRoPopUp popup = null;
        StackLayout content = new StackLayout() { Orientation = StackOrientation.Vertical, BackgroundColor = Colors.White, Padding = 5, IsVisible = visible };
        if (!string.IsNullOrEmpty(message.Text))
        {
            content.Children.Add(message);
        }
        if (img.Source != null)
        {
            content.Children.Add(img);
        }
        HorizontalStackLayout buttons = new HorizontalStackLayout() { HorizontalOptions = LayoutOptions.Center };
        foreach (LorraRoButton button in new[] { button1, button2 })
        {
            if (button != null && !string.IsNullOrEmpty(button.Text))
            {
                buttons.Children.Add(button);
                button.Clicked += (s, e) =>
                {
                    primarychosen = primaryaction == LorraRo_BroadCastMessageCommandType.None || button.Text == primaryaction.ToString();
                    popup.ClosePopUp();
                };
            }
        }
        content.Children.Add(buttons);
        view = content;
        image = img;
        img.IsAnimationPlaying = running;
        popup = new LorraRoPopUp(AppGlobal.AppMainPage, AppInfo.Current.Name, content, LorraRoTheme.Orange);
        await AppGlobal.AppMainPage.ShowPopupAsync(popup);
        view = null;
        image = null;
        await (primarychosen ? primary : secondary)();
    }
}
