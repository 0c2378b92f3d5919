// The launcher's text screen: shows what the Forms pages would draw (pages, menus, labels, fields, buttons, lists, popups, dialogs) and works them as a user's taps and typing would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public class Screen
    {
        // One thing on the screen: its text, and what a tap, typing or a pick does with it.
        public class Item
        {
            public string Kind;
            public string Text;
            public Element Element;
            public Action Tap;
            public Action<string> Type;
            public Action<string> Pick;
            public override string ToString() => Kind == null ? Text : $"[{Kind}] {Text}";
        }

        // Extra layers drawn above the pages (popups, dialogs of the dialog library), added by the host.
        public static List<Func<IEnumerable<Item>>> Layers { get; } = new List<Func<IEnumerable<Item>>>();
        public static List<Func<IEnumerable<Element>>> Overlays { get; } = new List<Func<IEnumerable<Element>>>();

        public List<string> Header { get; } = new List<string>();
        public List<Item> Items { get; } = new List<Item>();

        public static Screen Capture()
        {
            var screen = new Screen();
            var pages = HostScreen.CurrentPages();
            screen.Header.Add("pages: " + string.Join(" > ", pages.Select(p => p.GetType().Name)));
            foreach (var layer in Layers) screen.Items.AddRange(layer());
            lock (HostScreen.Dialogs)
                foreach (var dialog in HostScreen.Dialogs) screen.Items.Add(new Item { Kind = "dialog", Text = Describe(dialog) });
            foreach (var overlay in Overlays)
                foreach (var element in overlay()) screen.Walk(element);
            foreach (var page in pages.AsEnumerable().Reverse())
            {
                if (!string.IsNullOrEmpty(page.Title)) screen.Header.Add("title: " + page.Title);
                foreach (var tool in page.ToolbarItems)
                    screen.Items.Add(new Item { Kind = "toolbar", Text = tool.Text, Element = tool, Tap = ((IMenuItemController)tool).Activate });
                if (page is ContentPage content) screen.Walk(content.Content);
            }
            return screen;
        }

        static string Describe(object dialog)
        {
            switch (dialog)
            {
                case Xamarin.Forms.Internals.AlertArguments a: return $"{a.Title}: {a.Message} ({string.Join(" / ", new[] { a.Accept, a.Cancel }.Where(b => b != null))})";
                case Xamarin.Forms.Internals.ActionSheetArguments s: return $"{s.Title}: {string.Join(" / ", s.Buttons.Concat(new[] { s.Destruction, s.Cancel }).Where(b => b != null))}";
                case Xamarin.Forms.Internals.PromptArguments p: return $"{p.Title}: {p.Message} [{p.Placeholder}] ({p.Accept} / {p.Cancel})";
            }
            return dialog.ToString();
        }

        public void Walk(Element element)
        {
            if (element == null || element is VisualElement v && !v.IsVisible) return;
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    if (!string.IsNullOrWhiteSpace(text)) Add(label, null, text.Trim());
                    return;
                case Button button:
                    Items.Add(new Item { Kind = "button", Text = button.Text, Element = button, Tap = button.SendClicked });
                    return;
                case ImageButton imageButton:
                    Items.Add(new Item { Kind = "button", Text = imageButton.AutomationId ?? imageButton.Source?.ToString(), Element = imageButton, Tap = imageButton.SendClicked });
                    return;
                case Entry entry:
                    Items.Add(new Item { Kind = "entry", Text = $"{entry.Placeholder}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}", Element = entry, Tap = TapOf(entry), Type = t => { entry.Text = t; entry.SendCompleted(); } });
                    return;
                case Editor editor:
                    Items.Add(new Item { Kind = "entry", Text = $"{editor.Placeholder}: {editor.Text}", Element = editor, Type = t => editor.Text = t });
                    return;
                case SearchBar search:
                    Items.Add(new Item { Kind = "entry", Text = $"{search.Placeholder}: {search.Text}", Element = search, Type = t => { search.Text = t; search.OnSearchButtonPressed(); } });
                    return;
                case Picker picker:
                    var names = Names(picker);
                    Items.Add(new Item
                    {
                        Kind = "picker",
                        Text = $"{picker.Title}: {(picker.SelectedIndex >= 0 && picker.SelectedIndex < names.Count ? names[picker.SelectedIndex] : "")} ({string.Join(", ", names)})",
                        Element = picker,
                        Pick = t => picker.SelectedIndex = names.FindIndex(n => string.Equals(n, t, StringComparison.OrdinalIgnoreCase))
                    });
                    return;
                case DatePicker date:
                    Items.Add(new Item { Kind = "date", Text = date.Date.ToString(date.Format ?? "d"), Element = date, Pick = t => date.Date = DateTime.Parse(t) });
                    return;
                case TimePicker time:
                    Items.Add(new Item { Kind = "time", Text = time.Time.ToString(), Element = time, Pick = t => time.Time = TimeSpan.Parse(t) });
                    return;
                case Switch toggle:
                    Items.Add(new Item { Kind = "switch", Text = toggle.IsToggled ? "on" : "off", Element = toggle, Tap = () => toggle.IsToggled = !toggle.IsToggled });
                    return;
                case CheckBox check:
                    Items.Add(new Item { Kind = "check", Text = check.IsChecked ? "checked" : "unchecked", Element = check, Tap = () => check.IsChecked = !check.IsChecked });
                    return;
                case ListView list:
                    WalkList(list);
                    return;
                case ItemsView items when !(items is Xamarin.Forms.CarouselView):
                    WalkItems(items);
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList()) Walk(child);
        }

        void Add(Element element, string kind, string text)
        {
            var tap = TapOf(element);
            Items.Add(new Item { Kind = kind ?? (tap != null ? "tap" : null), Text = text, Element = element, Tap = tap });
        }

        static List<string> Names(Picker picker)
        {
            if (picker.ItemsSource == null) return picker.Items.ToList();
            return picker.ItemsSource.Cast<object>().Select(i =>
            {
                if (picker.ItemDisplayBinding is Binding b && !string.IsNullOrEmpty(b.Path))
                    return i?.GetType().GetProperty(b.Path)?.GetValue(i)?.ToString();
                return i?.ToString();
            }).ToList();
        }

        // A tap reaches the nearest tap gesture of the element or of the views around it.
        static Action TapOf(Element element)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent)
                if (e is View view)
                {
                    var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null) return () => tap.SendTapped(view);
                }
            return null;
        }

        void WalkList(ListView list)
        {
            if (list.Header is Element header) Walk(header);
            var index = 0;
            foreach (var item in Flatten(list.ItemsSource, list.IsGroupingEnabled))
            {
                var row = index++;
                var text = TextOf(list.ItemTemplate, item, list);
                Items.Add(new Item { Kind = "item", Text = text, Tap = () => list.NotifyRowTapped(row, null) });
            }
        }

        void WalkItems(ItemsView view)
        {
            var source = view.ItemsSource;
            var grouped = view is GroupableItemsView g && g.IsGrouped;
            foreach (var item in Flatten(source, grouped))
            {
                var text = TextOf(view.ItemTemplate, item, view);
                Items.Add(new Item
                {
                    Kind = "item",
                    Text = text,
                    Tap = () =>
                    {
                        if (view is SelectableItemsView selectable) selectable.SelectedItem = item;
                    }
                });
            }
        }

        static IEnumerable<object> Flatten(IEnumerable source, bool grouped)
        {
            if (source == null) yield break;
            foreach (var item in source)
            {
                if (grouped && item is IEnumerable group && !(item is string))
                    foreach (var inner in group) yield return inner;
                else yield return item;
            }
        }

        // A row shows the labels its template makes for the item.
        static string TextOf(DataTemplate template, object item, BindableObject container)
        {
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, container);
            if (template == null) return item?.ToString();
            var content = template.CreateContent();
            if (content is TextCell cell)
            {
                cell.BindingContext = item;
                return string.Join(" | ", new[] { cell.Text, cell.Detail }.Where(t => !string.IsNullOrWhiteSpace(t)));
            }
            var view = (content as ViewCell)?.View ?? content as View;
            if (view == null) return item?.ToString();
            view.BindingContext = item;
            var inner = new Screen();
            inner.Walk(view);
            return string.Join(" | ", inner.Items.Select(i => i.Text).Where(t => !string.IsNullOrWhiteSpace(t)));
        }

        // The first thing whose text is the one asked for, else the first that contains it.
        public Item Find(string text, Func<Item, bool> can)
        {
            var usable = Items.Where(can).ToList();
            return usable.FirstOrDefault(i => string.Equals(i.Text?.Trim(), text, StringComparison.OrdinalIgnoreCase))
                ?? usable.FirstOrDefault(i => i.Text != null && i.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        public string Render()
        {
            var lines = new List<string>(Header);
            lines.AddRange(Items.Select(i => "  " + i));
            return string.Join(Environment.NewLine, lines);
        }
    }
}
