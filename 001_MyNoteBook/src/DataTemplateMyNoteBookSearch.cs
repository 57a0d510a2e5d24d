namespace MyNoteBook
{
    /// <summary>
    /// A search result of the page search: the page title.
    /// </summary>
    internal class DataTemplateMyNoteBookSearch : DataTemplate
    {
        public DataTemplateMyNoteBookSearch() : base(() =>
        {
            var title = new Label { Padding = 10, FontSize = 18 };
            title.SetBinding(Label.TextProperty, nameof(NoteBookPageViewData.PageTitle));
            return title;
        })
        {
        }
    }
}
