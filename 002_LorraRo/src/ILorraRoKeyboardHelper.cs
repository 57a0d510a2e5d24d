namespace LorraRo;

/// <summary>
/// A platform service, registered with DependencyService, that hides the soft keyboard.
/// </summary>
public interface ILorraRoKeyboardHelper
{
    void HideKeyboard();
}
