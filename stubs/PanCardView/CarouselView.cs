// Stand-in for PanCardView.CarouselView: shows the item of ItemsSource at SelectedIndex; other children (the indicators) stay on top.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace PanCardView
{
    public class CarouselView : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselView),
            propertyChanged: (b, o, n) => ((CarouselView)b).ShowSelected());
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).ShowSelected());

        readonly ContentView current = new ContentView();

        public CarouselView()
        {
            Children.Add(current);
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        internal int ItemsCount => ItemsSource?.Cast<object>().Count() ?? 0;

        /// <summary>
        /// Only the selected item is shown and it cannot be swiped, unlike PanCardView's carousel,
        /// which pans between its cards.
        /// </summary>
        void ShowSelected()
        {
            var item = ItemsSource?.Cast<object>().ElementAtOrDefault(SelectedIndex);
            current.Content = item as View ?? (item == null ? null : new Label { Text = item.ToString() });
        }
    }
}
