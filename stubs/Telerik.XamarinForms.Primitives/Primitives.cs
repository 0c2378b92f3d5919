// Stand-in for Telerik.XamarinForms.Primitives: RadBorder, RadCheckBox, RadPopup and RadExpander built from Forms views.
using System;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    public class RadBorder : Frame
    {
        public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(nameof(BorderThickness), typeof(Thickness), typeof(RadBorder), default(Thickness));

        public RadBorder()
        {
            HasShadow = false;
            Padding = 0;
        }

        /// <summary>
        /// BorderThickness is only stored in this stub and never drawn, while Telerik's RadBorder
        /// draws its border with this thickness.
        /// </summary>
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
    }

    public class IsCheckedChangedEventArgs : EventArgs
    {
        internal IsCheckedChangedEventArgs(bool? oldValue, bool? newValue) { OldValue = oldValue; NewValue = newValue; }
        public bool? OldValue { get; }
        public bool? NewValue { get; }
    }

    // A Forms CheckBox whose state the check box mirrors as a nullable value.
    public class RadCheckBox : ContentView
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(RadCheckBox), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((RadCheckBox)b).OnIsCheckedChanged((bool?)o, (bool?)n));

        readonly CheckBox box = new CheckBox();

        public RadCheckBox()
        {
            box.CheckedChanged += (s, e) => { if (IsChecked != e.Value) IsChecked = e.Value; };
            Content = box;
        }

        public event EventHandler<IsCheckedChangedEventArgs> IsCheckedChanged;

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        void OnIsCheckedChanged(bool? oldValue, bool? newValue)
        {
            // A null IsChecked (indeterminate) shows as an unchecked box in this stub, while
            // Telerik's RadCheckBox draws a separate indeterminate state.
            box.IsChecked = newValue == true;
            IsCheckedChanged?.Invoke(this, new IsCheckedChangedEventArgs(oldValue, newValue));
        }
    }

    public enum PlacementMode { Center, Top, Bottom, Left, Right, Relative }

    // While open, the popup's content is shown over the layout it is attached to (RadPopup.Popup).
    [ContentProperty(nameof(Content))]
    public class RadPopup : Grid
    {
        public static readonly BindableProperty PopupProperty = BindableProperty.CreateAttached("Popup", typeof(RadPopup), typeof(RadPopup), null,
            propertyChanged: (b, o, n) => { if (n is RadPopup popup) popup.Attach(b as Layout<View>); });
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(RadPopup), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((RadPopup)b).Update());
        public static readonly BindableProperty PlacementProperty = BindableProperty.Create(nameof(Placement), typeof(PlacementMode), typeof(RadPopup), PlacementMode.Center);
        public static readonly BindableProperty OutsideBackgroundColorProperty = BindableProperty.Create(nameof(OutsideBackgroundColor), typeof(Color), typeof(RadPopup), Color.Transparent, propertyChanged: (b, o, n) => ((RadPopup)b).BackgroundColor = (Color)n);

        Layout<View> host;
        View content;

        // A tap on the dimmed area around the content closes the popup.
        public RadPopup()
        {
            var outside = new BoxView { Color = Color.Transparent };
            outside.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsOpen = false) });
            Children.Add(outside);
        }

        public static RadPopup GetPopup(BindableObject target) => (RadPopup)target.GetValue(PopupProperty);
        public static void SetPopup(BindableObject target, RadPopup popup) => target.SetValue(PopupProperty, popup);

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        /// <summary>
        /// Placement and PlacementTarget are stored but ignored here, since Content is always
        /// centred over the host layout, whereas Telerik's RadPopup positions its content by these
        /// two properties.
        /// </summary>
        public PlacementMode Placement { get => (PlacementMode)GetValue(PlacementProperty); set => SetValue(PlacementProperty, value); }
        public Color OutsideBackgroundColor { get => (Color)GetValue(OutsideBackgroundColorProperty); set => SetValue(OutsideBackgroundColorProperty, value); }
        public VisualElement PlacementTarget { get; set; }

        public View Content
        {
            get => content;
            set
            {
                if (content != null) Children.Remove(content);
                content = value;
                if (content != null)
                {
                    content.HorizontalOptions = LayoutOptions.Center;
                    content.VerticalOptions = LayoutOptions.Center;
                    Children.Add(content);
                }
            }
        }

        void Attach(Layout<View> layout)
        {
            host = layout;
            if (host == null) return;
            SetInheritedBindingContext(this, host.BindingContext);
            host.BindingContextChanged += (s, e) => SetInheritedBindingContext(this, host.BindingContext);
            Update();
        }

        void Update()
        {
            if (host == null) return;
            if (IsOpen && !host.Children.Contains(this))
            {
                if (host is Grid grid)
                {
                    Grid.SetRowSpan(this, Math.Max(1, grid.RowDefinitions.Count));
                    Grid.SetColumnSpan(this, Math.Max(1, grid.ColumnDefinitions.Count));
                }
                host.Children.Add(this);
            }
            else if (!IsOpen && host.Children.Contains(this))
                host.Children.Remove(this);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (content != null) content.BindingContext = BindingContext;
        }
    }

    public class ExpanderHeader : ContentView
    {
    }

    // A header that opens and closes the content below it when tapped.
    [ContentProperty(nameof(Content))]
    public class RadExpander : StackLayout
    {
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(RadExpander), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((RadExpander)b).Update());

        ExpanderHeader header;
        View content;

        public RadExpander()
        {
            Spacing = 0;
        }

        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }

        public ExpanderHeader Header
        {
            get => header;
            set
            {
                if (header != null) Children.Remove(header);
                header = value;
                if (header != null)
                {
                    header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsExpanded = !IsExpanded) });
                    Children.Insert(0, header);
                }
            }
        }

        public View Content
        {
            get => content;
            set
            {
                if (content != null) Children.Remove(content);
                content = value;
                if (content != null) Children.Add(content);
                Update();
            }
        }

        void Update()
        {
            if (content != null) content.IsVisible = IsExpanded;
        }
    }
}
