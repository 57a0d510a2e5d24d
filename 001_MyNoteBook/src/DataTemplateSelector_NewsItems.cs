/*
 * Builds a fresh template for each notebook item, and its gestures work on the list held by
 * MyGlobal.MyAppMainPage. While a page row is dragged, its DragOver puts a placeholder item
 * (emptydragitem) into notebookItems above the row under the pointer. On a drop, the target index
 * is read only after the placeholders are removed, and MoveItem then moves the dragged page's Id
 * to that index. DropCompleted clears any placeholders that are left.
 */
namespace MyNoteBook
{
    /// <summary>
    /// The row of one item of the notebook list: the page number (a reminder's target date
    /// instead) and the title. Tapping a row opens its page. A page row can be dragged onto
    /// another page row: a gap opens above the row it is over, and the drop moves the page there.
    /// </summary>
    internal class DataTemplateSelector_NewsItems : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return new DataTemplate(() =>
            {
                // The item must be a NoteBookPageViewData, or this cast throws.
                var data = (NoteBookPageViewData)item;
                var g = new Grid
                {
                    Padding = 5,
                    MinimumHeightRequest = 50,
                    ColumnDefinitions = { new ColumnDefinition(new GridLength(70)), new ColumnDefinition(GridLength.Star) }
                };
                // A placeholder row is only a grey band, with no labels and no tap.
                if (data.emptydragitem)
                {
                    g.BackgroundColor = Colors.LightGray;
                }
                else
                {
                    // Column 0 shows a page without a reminder as its number, blue at size 20. A
                    // reminder shows its target date at size 14, green when isfutureReminder is
                    // set and red otherwise.
                    g.Add(new Label
                    {
                        Text = data.REMTYPE == (int)Models.ReminderType.None ? data.PageNO.ToString() : data.targetdateformat,
                        FontSize = data.REMTYPE == (int)Models.ReminderType.None ? 20 : 14,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = data.REMTYPE == (int)Models.ReminderType.None ? Colors.Blue : data.isfutureReminder ? Colors.Green : Colors.Red,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.Center
                    }, 0, 0);
                    g.Add(new Label { Text = data.PageTitle, FontSize = 18, VerticalOptions = LayoutOptions.Center }, 1, 0);
                    var tap = new TapGestureRecognizer();
                    // The tap opens the page by its Id.
                    tap.Tapped += async (s, e) => await MyGlobal.MyAppMainPage.OpenPage(data.Id);
                    g.GestureRecognizers.Add(tap);
                }
                // Only rows whose REMTYPE is None get drag and drop handling.
                if (data.REMTYPE == (int)Models.ReminderType.None)
                {
                    // The list page is read once, when the row is built, and every handler below
                    // uses that instance.
                    AppMainPage list = MyGlobal.MyAppMainPage;
                    if (!data.emptydragitem)
                    {
                        var drag = new DragGestureRecognizer();
                        // The dragged item travels under the key "page", which the Drop handler
                        // reads back.
                        drag.DragStarting += (s, e) => e.Data.Properties["page"] = data;
                        // When any drop ends, every placeholder is removed, including those left
                        // by a drop that moved nothing.
                        drag.DropCompleted += (s, e) => list.ClearAllEmptyItem();
                        g.GestureRecognizers.Add(drag);
                    }
                    var drop = new DropGestureRecognizer();
                    drop.DragOver += async (s, e) =>
                    {
                        int index = await list.GetIndex(data);
                        // A placeholder goes in only above a real row whose previous item is not
                        // one already, so repeated DragOver events don't stack gaps. Example:
                        // hovering over the row at index 3 inserts a placeholder at 3, which
                        // pushes the row to 4. The next DragOver finds notebookItems[3] is a
                        // placeholder and adds nothing. The index < 1 check stops a read at index
                        // -1.
                        if (!data.emptydragitem && (index < 1 || !list.notebookItems[index - 1].emptydragitem))
                        {
                            list.InsertEmptyItem(index, new NoteBookPageViewData { Id = "", emptydragitem = true });
                        }
                    };
                    drop.Drop += async (s, e) =>
                    {
                        // A drop that carries no "page" entry does nothing.
                        if (e.Data.Properties.TryGetValue("page", out object dragged))
                        {
                            int index;
                            if (data.emptydragitem)
                            {
                                // Dropped on a placeholder: the placeholder is removed, and the
                                // spot it filled becomes the target index.
                                list.RemoveItemAt(index = await list.GetIndex(data));
                            }
                            else
                            {
                                // Dropped on a real row: placeholders are cleared first, so the
                                // row's index is counted without the gaps.
                                list.ClearAllEmptyItem();
                                index = await list.GetIndex(data);
                            }
                            // MoveItem takes the target index and the dragged page's Id.
                            list.MoveItem(index, ((NoteBookPageViewData)dragged).Id);
                        }
                    };
                    g.GestureRecognizers.Add(drop);
                }
                return g;
            });
        }
    }
}
