// Stand-in device: the screen as text. The page shown (its title, title bar, search box and views),
// then what lies over it: the Shell flyout, the top popup, a dialog. Each thing that can be used gets
// a number, only in the top layer; a tappable area whose content can't be used is one line. Items of
// a CollectionView or CarouselView are realised from their item template (or selector) here.
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Platform;

namespace StandIn;

public sealed partial class Phone
{
    /// <summary>
    /// Only recognizers needing at most one tap are kept, so a double-tap recognizer never fires on
    /// this device, whereas on a phone it fires on a double tap.
    /// </summary>
    readonly List<(object Target, Action Tap)> things = new();
    readonly List<Action<string>> webPages = new();
    static readonly ConditionalWeakTable<BindableObject, Dictionary<object, View>> realised = new();
    static readonly MethodInfo sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance);
    StringBuilder text = new();
    string indent = "";
    bool usable, attached;

    /// <summary>Writes the screen; true when it gave a web view its handler (so time must run again).</summary>
    bool Render(out string screen)
    {
        things.Clear();
        webPages.Clear();
        text.Clear();
        attached = false;
        var modal = window.Navigation.ModalStack.LastOrDefault();
        var page = Chain(modal ?? window.Page).LastOrDefault() ?? new ContentPage { Title = "(no page)" };
        var shell = modal == null ? window.Page as Shell : null;
        var popup = Popup.Shown.LastOrDefault();
        Dialog dialog;
        lock (dialogs) dialog = dialogs.LastOrDefault();
        usable = dialog == null && popup == null && shell?.FlyoutIsPresented != true;
        Line($"== {page.Title} ==");
        if (Shell.GetNavBarIsVisible(page) && NavigationPage.GetHasNavigationBar(page)
            && (Shell.GetTitleView(page) ?? NavigationPage.GetTitleView(page)) is View bar) Walk(bar);
        if (Shell.GetSearchHandler(page) is { IsSearchEnabled: true, SearchBoxVisibility: not SearchBoxVisibility.Hidden } search)
        {
            Thing(search, $"search: \"{search.Query}\"" + Hint(search.Placeholder));
            if (search.ShowsResults && !string.IsNullOrEmpty(search.Query) && search.ItemsSource != null)
                foreach (var (item, view) in Realise(search, search.ItemTemplate, search.ItemsSource, search.DisplayMemberName))
                    Group(item, "result", () => ((ISearchHandlerController)search).ItemSelected(item), () => Walk(view));
        }
        if (page is not Shell) Walk(page);
        usable = dialog == null && popup == null;
        if (shell?.FlyoutIsPresented == true) Overlay("flyout", () => Flyout(shell));
        usable = dialog == null;
        if (popup != null) Overlay("popup", () => Walk(popup.Content));
        usable = true;
        if (dialog != null) Overlay(dialog.Title ?? "dialog", () =>
        {
            if (!string.IsNullOrEmpty(dialog.Message)) Line(dialog.Message);
            if (dialog.Prompt) Thing(dialog, $"entry: \"{dialog.Input}\"" + Hint(dialog.Placeholder));
            for (int i = 0; i < dialog.Buttons.Length; i++)
            {
                int button = i;
                Thing(dialog.Buttons[i], "button: " + dialog.Buttons[i], () => Close(dialog, button));
            }
        });
        screen = text.ToString();
        return attached;
    }

    void Flyout(Shell shell)
    {
        var flyout = (IShellController)shell;
        if (flyout.FlyoutHeader != null) Walk(flyout.FlyoutHeader);
        if (flyout.FlyoutContent != null) Walk(flyout.FlyoutContent);
        else foreach (var item in flyout.GenerateFlyoutGrouping().SelectMany(g => g))
            Thing(item, "item: " + ((item as BaseShellItem)?.Title ?? (item as MenuItem)?.Text), () => flyout.OnFlyoutItemSelected(item));
        if (flyout.FlyoutFooter != null) Walk(flyout.FlyoutFooter);
    }

    void Walk(Element e, bool tapsTaken = false)
    {
        if (e is VisualElement { IsVisible: false }) return;
        Action tap = !tapsTaken && e is View v && Taps(v).Any() ? () => Tap(v) : null;
        switch (e)
        {
            case Label l: Leaf(e, (l.FormattedText?.ToString() ?? l.Text)?.Trim(), tap); return;
            case Image i: Leaf(e, Name(i.Source) is { Length: > 0 } name ? "image: " + name : tap != null ? "image" : null, tap); return;
            case Button b: Thing(b, "button: " + b.Text, () => Press(b)); return;
            case ImageButton b: Thing(b, "image button: " + Name(b.Source), () => Press(b)); return;
            case InputView input:
                string kind = input is Editor ? "editor" : input is SearchBar ? "search bar" : "entry";
                string typed = input is Entry { IsPassword: true } ? new string('*', input.Text?.Length ?? 0) : input.Text;
                Thing(input, $"{kind}: \"{typed}\"" + Hint(input.Placeholder));
                return;
            case Picker p: Thing(p, $"picker: {(p.SelectedIndex >= 0 ? p.Items[p.SelectedIndex] : p.Title)} ({string.Join(" | ", p.Items)})"); return;
            case DatePicker d: Thing(d, $"date: {d.Date:yyyy-MM-dd}"); return;
            case TimePicker t: Thing(t, $@"time: {t.Time:hh\:mm}"); return;
            case CheckBox c: Thing(c, $"check box: [{(c.IsChecked ? "x" : " ")}]", () => Check(c)); return;
            case Switch s: Thing(s, $"switch: {(s.IsToggled ? "on" : "off")}", () => Check(s)); return;
            case RadioButton r: Thing(r, $"radio: ({(r.IsChecked ? "x" : " ")}) {r.Content}", () => Check(r)); return;
            case WebView w:
                // The handler is made here, the first time the web view is written, rather than by
                // the platform when the page appears; attached makes Render return true so time
                // runs again.
                if (w.Handler == null) { w.ToHandler(context); attached = true; }
                // The editor is the platform view's Text: the device's WebPage.
                var page = w.Handler?.PlatformView as WebPage;
                if (usable && page != null) webPages.Add(text => page.Text = text);
                Line($"web: \"{page?.Text}\"" + (w.Source is UrlWebViewSource u ? " at " + u.Url : ""));
                return;
            case CarouselView c:
                var slides = Realise(c, c.ItemTemplate, c.ItemsSource);
                int at = Math.Clamp(c.Position, 0, Math.Max(0, slides.Count - 1));
                Group(c, $"carousel {Math.Min(at + 1, slides.Count)} of {slides.Count}", null, () => { if (slides.Count > 0) Walk(slides[at].View); });
                return;
            case ItemsView list:
                var items = Realise(list, list.ItemTemplate, list.ItemsSource);
                if (items.Count == 0 && list.EmptyView is View empty) Walk(empty);
                else if (items.Count == 0 && list.EmptyView != null) Line(list.EmptyView.ToString());
                foreach (var (item, view) in items)
                    Group(item, list is SelectableItemsView s && (s.SelectedItem == item || s.SelectedItems?.Contains(item) == true) ? "item (selected)" : "item",
                        () => Select(list, item, view), () => Walk(view, true));
                return;
            case RefreshView r: Thing(r, r.IsRefreshing ? "refreshing" : "pull to refresh (swipe)"); break;
            case TableView t:
                foreach (var section in t.Root)
                {
                    if (!string.IsNullOrEmpty(section.Title)) Line(section.Title);
                    // Only TextCell rows are written (ImageCell too, as it derives from TextCell);
                    // SwitchCell, EntryCell and ViewCell rows, which MAUI's TableView shows, leave
                    // no line here.
                    foreach (var cell in section.OfType<TextCell>()) Leaf(cell, $"{cell.Text} {cell.Detail}".Trim(), null);
                }
                return;
        }
        if (tap != null) Group(e, "tap", tap, () => Children(e));
        else Children(e);
    }

    void Children(Element e)
    {
        foreach (var child in ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>().ToList())
            if (child != Shell.GetTitleView(e) && child != NavigationPage.GetTitleView(e)) Walk(child);
    }

    /// <summary>Views for the items, made once from the template (or a selector) and kept while the item stays.</summary>
    static List<(object Item, View View)> Realise(BindableObject host, DataTemplate template, IEnumerable source, string member = null)
    {
        var items = source?.Cast<object>().Where(i => i != null).ToList() ?? [];
        var views = realised.GetOrCreateValue(host);
        foreach (var gone in views.Keys.Except(items, ReferenceEqualityComparer.Instance).ToList())
        {
            (host as Element)?.RemoveLogicalChild(views[gone]);
            views.Remove(gone);
        }
        return items.Select(item =>
        {
            if (views.TryGetValue(item, out var view)) return (item, view);
            var content = (template is DataTemplateSelector selector ? selector.SelectTemplate(item, host) : template)?.CreateContent();
            view = content as View ?? (content as ViewCell)?.View;
            if (view == null) (view = new Label()).SetBinding(Label.TextProperty, member ?? ".");
            view.BindingContext = item;
            (host as Element)?.AddLogicalChild(view);
            views.Add(item, view);
            return (item, view);
        }).ToList();
    }

    static void Select(ItemsView list, object item, View view)
    {
        if (list is SelectableItemsView { SelectionMode: SelectionMode.Single } single) single.SelectedItem = item;
        else if (list is SelectableItemsView { SelectionMode: SelectionMode.Multiple } multiple && !multiple.SelectedItems.Remove(item)) multiple.SelectedItems.Add(item);
        Tap(view);
    }

    static IEnumerable<TapGestureRecognizer> Taps(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => g.NumberOfTapsRequired <= 1).ToList();

    static void Tap(View v)
    {
        // No touch position is passed, so TappedEventArgs.GetPosition gives null for these taps,
        // unlike a touch on a device.
        foreach (var g in Taps(v)) sendTapped.Invoke(g, BindingFlags.DoNotWrapExceptions, null, [v, null], null);
    }

    static void Press(IButton button)
    {
        button.Pressed();
        button.Released();
        button.Clicked();
    }

    static string Name(ImageSource source) => source switch
    {
        FileImageSource f => Path.GetFileName(f.File),
        UriImageSource u => u.Uri?.ToString(),
        null => null,
        _ => "(picture)",
    };

    static string Hint(string placeholder) => string.IsNullOrEmpty(placeholder) ? "" : $" ({placeholder})";

    void Overlay(string name, Action body)
    {
        Line($"--- {name} ---");
        indent += "  ";
        body();
        indent = indent[..^2];
    }

    /// <summary>An area the user can tap: one line when nothing inside can be used, else a heading.</summary>
    void Group(object target, string label, Action tap, Action inside)
    {
        int before = things.Count;
        string number = Number(target, tap);
        var outer = text;
        text = new StringBuilder();
        indent += "  ";
        inside();
        indent = indent[..^2];
        string body = text.ToString();
        text = outer;
        if (things.Count == before + (number.Length > 0 ? 1 : 0))
            Line(number + label + ": " + string.Join(" | ", body.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)));
        else
        {
            Line(number + label + ":");
            text.Append(body);
        }
    }

    string Number(object target, Action tap)
    {
        if (!usable || target is VisualElement { IsEnabled: false }) return "";
        things.Add((target, tap));
        return $"[{things.Count}] ";
    }

    void Thing(object target, string label, Action tap = null)
        => Line(Number(target, tap) + label + (target is VisualElement { IsEnabled: false } ? " (disabled)" : ""));

    void Leaf(object target, string label, Action tap)
    {
        if (tap != null) Thing(target, label, tap);
        else if (!string.IsNullOrWhiteSpace(label)) Line(label);
    }

    void Line(string line)
    {
        foreach (var part in line.Split('\n')) text.Append(indent).AppendLine(part.TrimEnd('\r'));
    }
}
