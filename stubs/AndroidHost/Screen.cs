// The launcher's text screen: shows what the Forms pages would draw (pages, menus, labels, links, fields, buttons, web views, lists, popups, dialogs) and works them as a user's taps and typing would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ButtonCircle.FormsPlugin.Abstractions;
using Telerik.XamarinForms.DataControls;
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

        // The items of the Telerik list being walked: a view that shows one of them is a row.
        HashSet<object> rows;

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
                screen.Walk(NavigationPage.GetTitleView(page));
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
            if (rows != null && element is View row && row.BindingContext != null && rows.Contains(row.BindingContext) && row.Parent?.BindingContext != row.BindingContext)
            {
                WalkRow(row);
                return;
            }
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    if (!string.IsNullOrWhiteSpace(text)) Add(label, null, Named(text.Trim(), TapOf(label).Gesture, TapGestureRecognizer.CommandProperty));
                    foreach (var span in label.FormattedText?.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) ?? new Span[0])
                    {
                        var link = span.GestureRecognizers.OfType<TapGestureRecognizer>().First();
                        Items.Add(new Item { Kind = "link", Text = Named(span.Text, link, TapGestureRecognizer.CommandProperty), Element = label, Tap = () => link.SendTapped(label) });
                    }
                    return;
                case Button button:
                    Items.Add(new Item { Kind = "button", Text = Named(button.Text, button, Button.CommandProperty, (button as CircleButton)?.Icon), Element = button, Tap = button.SendClicked });
                    return;
                case ImageButton imageButton:
                    Items.Add(new Item { Kind = "button", Text = Named(imageButton.AutomationId, imageButton, ImageButton.CommandProperty, (imageButton.Source as FileImageSource)?.File), Element = imageButton, Tap = imageButton.SendClicked });
                    return;
                case Image image when image.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    var imageName = Named(null, TapOf(image).Gesture, TapGestureRecognizer.CommandProperty, (image.Source as FileImageSource)?.File);
                    if (imageName.Length > 0) Add(image, null, imageName);
                    return;
                case WebView web:
                    Items.Add(new Item { Kind = "web", Text = (web.Source as UrlWebViewSource)?.Url, Element = web });
                    return;
                case RadListView list:
                    var outer = rows;
                    rows = new HashSet<object>(list.ItemsSource?.Cast<object>() ?? new object[0]);
                    Walk(list.Content);
                    rows = outer;
                    return;
                case Entry entry:
                    // Typing always fires Completed here, as if the return key ended it. On a
                    // device, an Entry fires Completed only on that key.
                    Items.Add(new Item { Kind = "entry", Text = $"{entry.Placeholder}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}", Element = entry, Tap = TapOf(entry).Tap, Type = t => { entry.Text = t; entry.SendCompleted(); } });
                    return;
                case Editor editor:
                    // Typing here never fires Completed. On a device, an Editor fires it when it
                    // loses focus.
                    Items.Add(new Item { Kind = "entry", Text = $"{editor.Placeholder}: {editor.Text}", Element = editor, Type = t => editor.Text = t });
                    return;
                case SignaturePad.Forms.SignaturePadView pad:
                    // Typing on a signature pad signs it: one stroke as wide as the text.
                    Items.Add(new Item { Kind = "pad", Text = $"{pad.CaptionText}: {(pad.IsBlank ? "" : "signed")}", Element = pad, Type = t => pad.Strokes = new[] { new[] { new Point(0, 0), new Point(10 * t.Length, 20) } } });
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
            var tap = TapOf(element).Tap;
            Items.Add(new Item { Kind = kind ?? (tap != null ? "tap" : null), Text = text, Element = element, Tap = tap });
        }

        // A text with no letter or digit (an icon, or none) is named by its icon or image and the command it is bound to, e.g. "md-add AddPatientCommand".
        static string Named(string text, BindableObject bindable, BindableProperty command, string icon = null)
        {
            if (text != null && text.Any(char.IsLetterOrDigit)) return text;
            var context = bindable == null ? null : typeof(BindableObject).GetMethod("GetContext", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bindable, new object[] { command });
            var bound = (context?.GetType().GetField("Binding").GetValue(context) as Binding)?.Path;
            return string.Join(" ", new[] { text, icon, bound }.Where(t => !string.IsNullOrWhiteSpace(t)));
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
        static (TapGestureRecognizer Gesture, Action Tap) TapOf(Element element)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent)
                if (e is View view)
                {
                    var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null) return (tap, () => tap.SendTapped(view));
                }
            return (null, null);
        }

        // A row of a Telerik list is one item, as other lists show it; the buttons and fields in it stay usable.
        void WalkRow(View row)
        {
            var inner = new Screen();
            inner.Walk(row);
            Items.Add(new Item { Kind = "item", Text = string.Join(" | ", inner.Items.Select(i => i.Text).Where(t => !string.IsNullOrWhiteSpace(t))), Element = row, Tap = TapOf(row).Tap });
            Items.AddRange(inner.Items.Where(i => !(i.Element is Label)));
        }

        void WalkList(ListView list)
        {
            if (list.Header is Element header) Walk(header);
            var index = 0;
            foreach (var item in Flatten(list.ItemsSource, list.IsGroupingEnabled))
            {
                var row = index++;
                var text = TextOf(list.ItemTemplate, item, list, out var rowTap);
                Items.Add(new Item { Kind = "item", Text = text, Tap = rowTap ?? (() => list.NotifyRowTapped(row, null)) });
            }
        }

        void WalkItems(ItemsView view)
        {
            var source = view.ItemsSource;
            var grouped = view is GroupableItemsView g && g.IsGrouped;
            foreach (var item in Flatten(source, grouped))
            {
                var text = TextOf(view.ItemTemplate, item, view, out _);
                Items.Add(new Item
                {
                    Kind = "item",
                    Text = text,
                    Tap = () =>
                    {
                        // A tap sets SelectedItem whatever the SelectionMode is. On a device, a
                        // tap selects nothing when SelectionMode is None.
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

        // A row shows the labels its template makes for the item; a tap gesture of its view is where a finger on the row lands.
        static string TextOf(DataTemplate template, object item, BindableObject container, out Action tap)
        {
            tap = null;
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
            tap = TapOf(view).Tap;
            var inner = new Screen();
            inner.Walk(view);
            return string.Join(" | ", inner.Items.Select(i => i.Text).Where(t => !string.IsNullOrWhiteSpace(t)));
        }

        // The first thing whose text (or a part of a row's) is the one asked for, else the first that contains it.
        public Item Find(string text, Func<Item, bool> can)
        {
            var usable = Items.Where(can).ToList();
            return usable.FirstOrDefault(i => i.Text != null && i.Text.Split(" | ").Any(t => string.Equals(t.Trim(), text, StringComparison.OrdinalIgnoreCase)))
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
