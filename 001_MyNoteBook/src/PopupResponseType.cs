namespace MyNoteBook
{
    /// <summary>
    /// The index a two-button dialog of AppGlobal.DisplayAlert gives its UserAction: the first
    /// button (Yes) is 0, the second (No) is 1.
    /// </summary>
    public enum PopupResponseType
    {
        Yes = 0,
        No = 1
    }
}
