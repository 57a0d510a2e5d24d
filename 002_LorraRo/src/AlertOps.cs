namespace LorraRo;

/// <summary>
/// AppDatabase's alerts, shown through AppGlobal's alert popup.
/// </summary>
public static class AlertOps
{
    public static Task ShowAlertAsync(string title, string message, string buttonText)
    {
        AppGlobal.DisplayAlert(title, message, buttonText);
        return Task.CompletedTask;
    }

    // A snack bar has no title, so the message shows under the app's name with the action on its
    // button; the popup stays until that button closes it, so no duration applies.
    public static Task ShowSnackBarAsync(string message, string actionText, int durationMs)
    {
        AppGlobal.DisplayAlert(LorraRoApp.Appname, message, actionText);
        return Task.CompletedTask;
    }
}
