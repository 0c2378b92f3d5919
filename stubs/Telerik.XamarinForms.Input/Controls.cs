// Stand-in for Telerik.XamarinForms.Input's RadSegmentedControl and RadAutoCompleteView, built from Forms buttons and an entry.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    // One button per item; the tapped one becomes the selected segment.
    public class RadSegmentedControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadSegmentedControl), null, propertyChanged: (b, o, n) => ((RadSegmentedControl)b).Build());
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(RadSegmentedControl), -1, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((RadSegmentedControl)b).UpdateColors());
        public static readonly BindableProperty SelectedSegmentBackgroundColorProperty = BindableProperty.Create(nameof(SelectedSegmentBackgroundColor), typeof(Color), typeof(RadSegmentedControl), Color.Default, propertyChanged: (b, o, n) => ((RadSegmentedControl)b).UpdateColors());
        public static readonly BindableProperty SelectedSegmentTextColorProperty = BindableProperty.Create(nameof(SelectedSegmentTextColor), typeof(Color), typeof(RadSegmentedControl), Color.Default, propertyChanged: (b, o, n) => ((RadSegmentedControl)b).UpdateColors());

        readonly StackLayout segments = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

        public RadSegmentedControl()
        {
            Content = segments;
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public Color SelectedSegmentBackgroundColor { get => (Color)GetValue(SelectedSegmentBackgroundColorProperty); set => SetValue(SelectedSegmentBackgroundColorProperty, value); }
        public Color SelectedSegmentTextColor { get => (Color)GetValue(SelectedSegmentTextColorProperty); set => SetValue(SelectedSegmentTextColorProperty, value); }

        void Build()
        {
            segments.Children.Clear();
            var index = 0;
            foreach (var item in ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                var position = index++;
                segments.Children.Add(new Button { Text = item?.ToString(), HorizontalOptions = LayoutOptions.FillAndExpand, Command = new Command(() => SelectedIndex = position) });
            }
            UpdateColors();
        }

        void UpdateColors()
        {
            for (var i = 0; i < segments.Children.Count; i++)
            {
                var button = (Button)segments.Children[i];
                button.BackgroundColor = i == SelectedIndex ? SelectedSegmentBackgroundColor : Color.Default;
                button.TextColor = i == SelectedIndex ? SelectedSegmentTextColor : Color.Default;
            }
        }
    }

    // An entry whose text filters its items; the matches are listed under it when the suggestion view is shown.
    public class RadAutoCompleteView : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(RadAutoCompleteView), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((RadAutoCompleteView)b).OnTextChanged((string)o, (string)n));
        public static readonly BindableProperty WatermarkProperty = BindableProperty.Create(nameof(Watermark), typeof(string), typeof(RadAutoCompleteView), null, propertyChanged: (b, o, n) => ((RadAutoCompleteView)b).entry.Placeholder = (string)n);
        public static readonly BindableProperty TextSearchPathProperty = BindableProperty.Create(nameof(TextSearchPath), typeof(string), typeof(RadAutoCompleteView), null);
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadAutoCompleteView), null, propertyChanged: (b, o, n) => ((RadAutoCompleteView)b).ShowSuggestions());
        public static readonly BindableProperty ShowSuggestionViewProperty = BindableProperty.Create(nameof(ShowSuggestionView), typeof(bool), typeof(RadAutoCompleteView), true, propertyChanged: (b, o, n) => ((RadAutoCompleteView)b).ShowSuggestions());

        readonly Entry entry = new Entry();
        readonly StackLayout suggestions = new StackLayout();

        public RadAutoCompleteView()
        {
            entry.TextChanged += (s, e) => Text = e.NewTextValue;
            Content = new StackLayout { Children = { entry, suggestions } };
        }

        public event System.EventHandler<TextChangedEventArgs> TextChanged;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Watermark { get => (string)GetValue(WatermarkProperty); set => SetValue(WatermarkProperty, value); }
        public string TextSearchPath { get => (string)GetValue(TextSearchPathProperty); set => SetValue(TextSearchPathProperty, value); }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public bool ShowSuggestionView { get => (bool)GetValue(ShowSuggestionViewProperty); set => SetValue(ShowSuggestionViewProperty, value); }

        void OnTextChanged(string oldValue, string newValue)
        {
            if (entry.Text != newValue) entry.Text = newValue;
            TextChanged?.Invoke(this, new TextChangedEventArgs(oldValue, newValue));
            ShowSuggestions();
        }

        string SearchText(object item)
        {
            if (string.IsNullOrEmpty(TextSearchPath)) return item?.ToString();
            return item?.GetType().GetProperty(TextSearchPath)?.GetValue(item)?.ToString();
        }

        void ShowSuggestions()
        {
            suggestions.Children.Clear();
            if (!ShowSuggestionView || string.IsNullOrEmpty(Text) || ItemsSource == null) return;
            foreach (var item in ItemsSource.Cast<object>())
            {
                var text = SearchText(item);
                if (text == null || text.IndexOf(Text, System.StringComparison.CurrentCultureIgnoreCase) < 0) continue;
                // Suggestions are listed as buttons in the layout under the entry, not in a popup
                // as in Telerik's control. Tapping one sets Text to it, which runs the filter
                // again, so the chosen item stays listed.
                suggestions.Children.Add(new Button { Text = text, Command = new Command(() => Text = text) });
            }
        }
    }
}
