// Stand-in for PanCardView.Controls.IndicatorsControl: one frame per carousel item, styled as selected or not; tapping one moves the carousel there.
using System.ComponentModel;
using Xamarin.Forms;

namespace PanCardView.Controls
{
    public class IndicatorsControl : StackLayout
    {
        public static readonly BindableProperty SelectedIndicatorStyleProperty = BindableProperty.Create(nameof(SelectedIndicatorStyle), typeof(Style), typeof(IndicatorsControl),
            Styles.DefaultIndicatorItemStyles.DefaultSelectedIndicatorItemStyle, propertyChanged: (b, o, n) => ((IndicatorsControl)b).Rebuild());
        public static readonly BindableProperty UnselectedIndicatorStyleProperty = BindableProperty.Create(nameof(UnselectedIndicatorStyle), typeof(Style), typeof(IndicatorsControl),
            Styles.DefaultIndicatorItemStyles.DefaultUnselectedIndicatorItemStyle, propertyChanged: (b, o, n) => ((IndicatorsControl)b).Rebuild());

        CarouselView carousel;

        public IndicatorsControl()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.End;
        }

        public Style SelectedIndicatorStyle { get => (Style)GetValue(SelectedIndicatorStyleProperty); set => SetValue(SelectedIndicatorStyleProperty, value); }
        public Style UnselectedIndicatorStyle { get => (Style)GetValue(UnselectedIndicatorStyleProperty); set => SetValue(UnselectedIndicatorStyleProperty, value); }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (carousel != null) carousel.PropertyChanged -= CarouselChanged;
            carousel = Parent as CarouselView;
            if (carousel != null) carousel.PropertyChanged += CarouselChanged;
            Rebuild();
        }

        void CarouselChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CarouselView.ItemsSource) || e.PropertyName == nameof(CarouselView.SelectedIndex)) Rebuild();
        }

        void Rebuild()
        {
            Children.Clear();
            if (carousel == null) return;
            for (int i = 0; i < carousel.ItemsCount; i++)
            {
                int index = i;
                var frame = new Frame { Style = i == carousel.SelectedIndex ? SelectedIndicatorStyle : UnselectedIndicatorStyle };
                frame.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => carousel.SelectedIndex = index) });
                Children.Add(frame);
            }
        }
    }

    public static class Styles
    {
        public static class DefaultIndicatorItemStyles
        {
            public static Style DefaultSelectedIndicatorItemStyle { get; } = Indicator(Color.White);
            public static Style DefaultUnselectedIndicatorItemStyle { get; } = Indicator(Color.Gray);

            static Style Indicator(Color color) => new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = color },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 10d },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 10d },
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 5f },
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(0) },
                    new Setter { Property = Frame.HasShadowProperty, Value = false }
                }
            };
        }
    }
}
