// Stand-in for the phone's platform part: the renderers, reduced to text. Walks the page shown
// and prints each visible element on one line, numbering what can be tapped or typed into; makes
// the item views of lists from their templates and runs carousels (first item current, ScrollTo).
using System.Collections;
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    class Line
    {
        public Line(string text, Action tap = null)
        {
            Text = text;
            Tap = tap;
        }

        public string Text { get; set; }

        public Action Tap { get; set; }

        public Action<string> Type { get; set; }
    }

    class Renderer
    {
        readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        readonly HashSet<CarouselView> carousels = new HashSet<CarouselView>();

        public static string Format(List<Line> lines)
        {
            int number = 0;
            return string.Join("\n", lines.Select(l => l.Tap != null || l.Type != null ? $"[{++number}] {l.Text}" : l.Text));
        }

        public List<Line> Render(Screen screen)
        {
            var lines = new List<Line>();
            if (screen.BrowserUrl != null)
            {
                lines.Add(new Line("浏览器: " + screen.BrowserUrl));
                return lines;
            }
            var (page, container) = screen.Shown();
            // Only the topmost popup is listed; the page beneath it, which stays visible on a
            // device, is left out.
            Page popup = PopupNavigation.PopupStack.LastOrDefault();
            if (popup != null)
            {
                lines.Add(new Line("弹窗: " + popup.Title));
                Walk(popup, lines, null, null);
            }
            else if (page != null)
            {
                lines.Add(new Line("页面: " + page.Title));
                if (container == null && screen.App.MainPage is Shell shell)
                {
                    // The tab bar: tapping a tab switches to it, as the Shell's renderer does.
                    ShellItem bar = shell.CurrentItem;
                    foreach (ShellSection section in bar.Items)
                        lines.Add(new Line("底栏: " + section.Title + (bar.CurrentItem == section ? " (当前)" : ""), () => bar.CurrentItem = section));
                }
                foreach (ToolbarItem tool in (container?.ToolbarItems ?? Enumerable.Empty<ToolbarItem>()).Concat(page.ToolbarItems))
                {
                    string text = string.IsNullOrEmpty(tool.Text) ? (tool.IconImageSource as FontImageSource)?.Glyph : tool.Text;
                    lines.Add(new Line("工具栏: " + text, tool.IsEnabled ? () => ((IMenuItemController)tool).Activate() : null));
                }
                Walk(page, lines, null, null);
            }
            if (screen.Alerts.Count > 0)
            {
                // A dialog covers the screen: only its buttons can be tapped.
                foreach (Line line in lines)
                {
                    line.Tap = null;
                    line.Type = null;
                }
                AlertArguments alert = screen.Alerts[screen.Alerts.Count - 1];
                lines.Add(new Line("对话框: " + (string.IsNullOrEmpty(alert.Title) ? "" : alert.Title + " | ") + alert.Message));
                if (alert.Accept != null)
                    lines.Add(new Line("对话框按钮: " + alert.Accept, () => screen.Answer(alert, true)));
                if (alert.Cancel != null)
                    lines.Add(new Line("对话框按钮: " + alert.Cancel, () => screen.Answer(alert, false)));
            }
            return lines;
        }

        // One element and its visible children. tapOwner: the nearest view with a tap gesture;
        // texts: while inside a list item, label texts go to the item's line instead.
        void Walk(Element element, List<Line> lines, View tapOwner, List<string> texts)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                tapOwner = view;
            switch (element)
            {
                case Label label:
                    string text = Plain(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);
                    if (text.Length == 0)
                        return;
                    if (texts != null)
                        texts.Add(text);
                    else
                        lines.Add(new Line("标签: " + text, tapOwner == null ? null : Tapper(tapOwner)));
                    return;
                case Entry entry:
                    // Typing sets Text in one step and never raises Completed, as the keyboard's
                    // done key would.
                    lines.Add(new Line($"输入: {entry.Placeholder}: {entry.Text}") { Type = typed => entry.Text = typed });
                    return;
                case Button button:
                    lines.Add(new Line("按钮: " + Plain(button.Text) + (button.IsEnabled ? "" : " (不可用)"), button.IsEnabled ? () => ((IButtonController)button).SendClicked() : null));
                    return;
                case Image image when image.Source != null:
                    lines.Add(new Line("图片: " + Source(image.Source)));
                    return;
                case ImageButton imageButton:
                    lines.Add(new Line("图片按钮: " + Source(imageButton.Source), imageButton.IsEnabled ? () => ((IButtonController)imageButton).SendClicked() : null));
                    return;
                case ListView list:
                    WalkList(list, lines);
                    return;
                case CarouselView carousel:
                    List<object> items = Items(carousel);
                    if (items.Count > 0)
                    {
                        int position = Math.Clamp(carousel.Position, 0, items.Count - 1);
                        lines.Add(new Line($"轮播: 第 {position + 1}/{items.Count} 项"));
                        // A swipe: to the previous or the next item.
                        if (position > 0)
                            lines.Add(new Line("轮播: 上一项", () => MoveTo(carousel, position - 1)));
                        if (position < items.Count - 1)
                            lines.Add(new Line("轮播: 下一项", () => MoveTo(carousel, position + 1)));
                        Walk(ItemView(carousel, carousel.CurrentItem ?? items[position]), lines, tapOwner, texts);
                    }
                    return;
                case StructuredItemsView collection:
                    WalkCollection(collection, lines);
                    return;
                case TableView table:
                    foreach (TableSection section in table.Root)
                    {
                        if (!string.IsNullOrEmpty(section.Title))
                            lines.Add(new Line("分组: " + section.Title));
                        foreach (Cell cell in section)
                            WalkCell(cell, lines, null);
                    }
                    return;
            }
            foreach (Element child in element.LogicalChildren)
                Walk(child, lines, tapOwner, texts);
        }

        void WalkList(ListView list, List<Line> lines)
        {
            if (list.IsPullToRefreshEnabled && list.RefreshAllowed)
                lines.Add(new Line("下拉刷新", () => ((IListViewController)list).SendRefreshing()));
            if (list.HeaderElement != null)
                Walk(list.HeaderElement, lines, null, null);
            ITemplatedItemsList<Cell> cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int i = 0; i < cells.Count; i++)
            {
                int index = i;
                if (!list.IsGroupingEnabled)
                {
                    Cell cell = cells[index];
                    WalkCell(cell, lines, () => list.NotifyRowTapped(index, cell));
                    continue;
                }
                ITemplatedItemsList<Cell> group = cells.GetGroup(index);
                lines.Add(new Line("分组: " + CellText(group.HeaderContent)));
                for (int j = 0; j < group.Count; j++)
                {
                    int inGroup = j;
                    Cell cell = group[inGroup];
                    WalkCell(cell, lines, () => list.NotifyRowTapped(index, inGroup, cell));
                }
            }
            if (list.FooterElement != null)
                Walk(list.FooterElement, lines, null, null);
        }

        // A list row (tap given) is one numbered line with its texts; a table cell shows its view.
        void WalkCell(Cell cell, List<Line> lines, Action tap)
        {
            if (tap == null)
            {
                if (cell is ViewCell viewCell)
                    Walk(viewCell.View, lines, null, null);
                else
                    lines.Add(new Line("标签: " + CellText(cell)));
                return;
            }
            var row = new Line("列表项: ", tap);
            lines.Add(row);
            var texts = new List<string>();
            if (cell is ViewCell rowView)
                Walk(rowView.View, lines, null, texts);
            else
                texts.Add(CellText(cell));
            row.Text += string.Join(" | ", texts);
        }

        void WalkCollection(StructuredItemsView collection, List<Line> lines)
        {
            WalkHeader(collection, collection.Header, lines);
            List<object> items = Items(collection);
            var selectable = collection as SelectableItemsView;
            foreach (object item in items)
            {
                View view = ItemView(collection, item);
                if (selectable == null || selectable.SelectionMode == SelectionMode.None)
                {
                    Walk(view, lines, null, null);
                    continue;
                }
                var row = new Line("列表项: ", () => Select(selectable, item));
                lines.Add(row);
                var texts = new List<string>();
                Walk(view, lines, null, texts);
                bool selected = selectable.SelectionMode == SelectionMode.Single ? Equals(selectable.SelectedItem, item) : selectable.SelectedItems?.Contains(item) == true;
                row.Text += string.Join(" | ", texts) + (selected ? " (已选)" : "");
            }
            // Only a string EmptyView is shown; a view or templated empty view shows nothing here,
            // though the platform renders those too.
            if (items.Count == 0 && collection.EmptyView is string empty)
                lines.Add(new Line("标签: " + empty));
            WalkHeader(collection, collection.Footer, lines);
        }

        // A header or footer: a view (parented to the list, as its renderer does) or a text.
        void WalkHeader(ItemsView itemsView, object header, List<Line> lines)
        {
            if (header is View view)
            {
                if (view.Parent == null)
                    itemsView.AddLogicalChild(view);
                Walk(view, lines, null, null);
            }
            else if (header is string text)
                lines.Add(new Line("标签: " + text));
        }

        // Tapping an item of a CollectionView selects it (multiple selection toggles it).
        static void Select(SelectableItemsView view, object item)
        {
            if (view.SelectionMode == SelectionMode.Single)
                view.SelectedItem = item;
            else if (view.SelectedItems.Contains(item))
                view.SelectedItems.Remove(item);
            else
                view.SelectedItems.Add(item);
        }

        // The view for one item, made once from the ItemTemplate (or its selector) with the item as
        // BindingContext and kept, so its state lasts between screens.
        View ItemView(ItemsView itemsView, object item)
        {
            // Item views are kept for the life of the list and never recycled, unlike the Android
            // renderers, which reuse item views while scrolling.
            Dictionary<object, View> views = itemViews.GetValue(itemsView, _ => new Dictionary<object, View>(ReferenceEqualityComparer.Instance));
            if (views.TryGetValue(item, out View view))
                return view;
            DataTemplate template = itemsView.ItemTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, itemsView);
            view = template == null ? new Label { Text = item?.ToString() } : (View)template.CreateContent();
            view.BindingContext = item;
            itemsView.AddLogicalChild(view);
            views[item] = view;
            return view;
        }

        // A carousel's renderer: the first item becomes current when items arrive, ScrollTo moves.
        public void RunCarousels(Element element)
        {
            if (element is CarouselView carousel)
            {
                if (carousels.Add(carousel))
                {
                    // IsAnimated and the scroll position setting of the request are ignored; the
                    // move is immediate.
                    carousel.ScrollToRequested += (sender, e) => SynchronizationContext.Current.Post(_ =>
                        MoveTo(carousel, e.Mode == ScrollToMode.Position ? e.Index : Items(carousel).IndexOf(e.Item)), null);
                }
                if (carousel.CurrentItem == null)
                    MoveTo(carousel, 0);
            }
            foreach (Element child in element.LogicalChildren)
                RunCarousels(child);
        }

        static void MoveTo(CarouselView carousel, int index)
        {
            List<object> items = Items(carousel);
            if (index < 0 || index >= items.Count)
                return;
            carousel.Position = index;
            carousel.CurrentItem = items[index];
        }

        static List<object> Items(ItemsView itemsView) => itemsView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();

        /// <summary>
        /// Every tap recognizer fires once per tap, whatever its NumberOfTapsRequired, unlike the
        /// platform, which waits for that many taps.
        /// </summary>
        static Action Tapper(View owner) => () =>
        {
            foreach (TapGestureRecognizer tap in owner.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                tap.SendTapped(owner);
        };

        /// <summary>
        /// Only TextCell and its subclasses give text; SwitchCell and EntryCell show as empty and
        /// cannot be toggled or typed into.
        /// </summary>
        static string CellText(Cell cell) => cell is TextCell text ? Plain(text.Text) + (string.IsNullOrEmpty(text.Detail) ? "" : " | " + Plain(text.Detail)) : "";

        static string Source(ImageSource source) => source switch
        {
            UriImageSource uri => uri.Uri?.ToString(),
            FileImageSource file => file.File,
            _ => source?.ToString(),
        };

        // One line per element: line breaks become spaces.
        static string Plain(string text) => string.Join(" ", (text ?? "").Split('\n').Select(part => part.Trim()).Where(part => part.Length > 0));
    }
}
