// Stand-in for Telerik.XamarinForms.Input's pickers: RadDatePicker, RadDateTimePicker and RadTimePicker hold a nullable chosen value shown through Forms date and time pickers.
using System;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    public class PickerPopupSelectorSettings : BindableObject
    {
        public static readonly BindableProperty HeaderLabelTextProperty = BindableProperty.Create(nameof(HeaderLabelText), typeof(string), typeof(PickerPopupSelectorSettings), null);

        public string HeaderLabelText { get => (string)GetValue(HeaderLabelTextProperty); set => SetValue(HeaderLabelTextProperty, value); }
    }

    public class DateChangedEventArgs : EventArgs
    {
        internal DateChangedEventArgs(DateTime? oldDate, DateTime? newDate) { OldDate = oldDate; NewDate = newDate; }
        public DateTime? OldDate { get; }
        public DateTime? NewDate { get; }
    }

    // The shared part of the pickers: a header label, a placeholder while nothing is chosen, and
    // the Forms pickers the value is chosen with.
    public abstract class PickerBase : ContentView
    {
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(PickerBase), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((PickerBase)b).OnDateChanged((DateTime?)o, (DateTime?)n));
        public static readonly BindableProperty MinimumDateProperty = BindableProperty.Create(nameof(MinimumDate), typeof(DateTime), typeof(PickerBase), new DateTime(1900, 1, 1), propertyChanged: (b, o, n) => ((PickerBase)b).UpdateViews());
        public static readonly BindableProperty MaximumDateProperty = BindableProperty.Create(nameof(MaximumDate), typeof(DateTime), typeof(PickerBase), new DateTime(2100, 12, 31), propertyChanged: (b, o, n) => ((PickerBase)b).UpdateViews());
        public static readonly BindableProperty DefaultHighlightedDateProperty = BindableProperty.Create(nameof(DefaultHighlightedDate), typeof(DateTime?), typeof(PickerBase), null, propertyChanged: (b, o, n) => ((PickerBase)b).UpdateViews());
        public static readonly BindableProperty SpinnerFormatProperty = BindableProperty.Create(nameof(SpinnerFormat), typeof(string), typeof(PickerBase), null, propertyChanged: (b, o, n) => ((PickerBase)b).UpdateViews());
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(PickerBase), "Select", propertyChanged: (b, o, n) => ((PickerBase)b).UpdateViews());
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(string), typeof(PickerBase), null, propertyChanged: (b, o, n) => ((PickerBase)b).UpdateViews());
        /// <summary>
        /// BorderColor is stored but never drawn in this stub, while Telerik's pickers paint their
        /// border with it.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(PickerBase), Color.Default);
        public static readonly BindableProperty SelectorSettingsProperty = BindableProperty.Create(nameof(SelectorSettings), typeof(PickerPopupSelectorSettings), typeof(PickerBase), null,
            propertyChanged: (b, o, n) => { if (n is BindableObject settings) SetInheritedBindingContext(settings, ((PickerBase)b).BindingContext); });

        readonly Label headerLabel = new Label();
        readonly Label placeholderLabel = new Label();
        /// <summary>
        /// The value is chosen in the Xamarin.Forms date and time pickers rather than in Telerik's
        /// popup of spinners, so SpinnerFormat only becomes the Format of these pickers.
        /// </summary>
        readonly DatePicker datePicker = new DatePicker();
        readonly TimePicker timePicker = new TimePicker();
        bool updating;

        protected PickerBase(bool showDate, bool showTime)
        {
            datePicker.IsVisible = showDate;
            timePicker.IsVisible = showTime;
            datePicker.DateSelected += (s, e) => PickedFromViews();
            timePicker.PropertyChanged += (s, e) => { if (e.PropertyName == TimePicker.TimeProperty.PropertyName) PickedFromViews(); };
            Content = new StackLayout { Spacing = 2, Children = { headerLabel, placeholderLabel, datePicker, timePicker } };
            UpdateViews();
        }

        public DateTime? Date { get => (DateTime?)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
        public DateTime MaximumDate { get => (DateTime)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }
        public DateTime? DefaultHighlightedDate { get => (DateTime?)GetValue(DefaultHighlightedDateProperty); set => SetValue(DefaultHighlightedDateProperty, value); }
        public string SpinnerFormat { get => (string)GetValue(SpinnerFormatProperty); set => SetValue(SpinnerFormatProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public string Header { get => (string)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public PickerPopupSelectorSettings SelectorSettings { get => (PickerPopupSelectorSettings)GetValue(SelectorSettingsProperty); set => SetValue(SelectorSettingsProperty, value); }

        protected string DisplayFormat { get; set; }

        public void ClearSelection() => Date = null;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (SelectorSettings != null) SetInheritedBindingContext(SelectorSettings, BindingContext);
        }

        protected virtual void OnDateChanged(DateTime? oldValue, DateTime? newValue) => UpdateViews();

        // A value picked in the Forms pickers becomes the chosen date, kept within the range.
        void PickedFromViews()
        {
            if (updating) return;
            var day = datePicker.IsVisible ? datePicker.Date.Date : (Date ?? DefaultHighlightedDate ?? DateTime.Today).Date;
            var picked = timePicker.IsVisible ? day + timePicker.Time : day;
            if (picked < MinimumDate) picked = MinimumDate;
            if (picked > MaximumDate) picked = MaximumDate;
            Date = picked;
        }

        void UpdateViews()
        {
            updating = true;
            headerLabel.Text = Header;
            headerLabel.IsVisible = !string.IsNullOrEmpty(Header);
            placeholderLabel.Text = Placeholder;
            placeholderLabel.IsVisible = !Date.HasValue;
            datePicker.MinimumDate = MinimumDate.Date;
            datePicker.MaximumDate = MaximumDate.Date;
            var shown = Date ?? DefaultHighlightedDate ?? DateTime.Now;
            datePicker.Date = shown.Date;
            timePicker.Time = shown.TimeOfDay;
            var format = DisplayFormat ?? SpinnerFormat;
            if (!string.IsNullOrEmpty(format))
            {
                datePicker.Format = format;
                timePicker.Format = format;
            }
            updating = false;
        }
    }

    public class RadDatePicker : PickerBase
    {
        public RadDatePicker() : base(true, false) { }

        public event EventHandler<Xamarin.Forms.DateChangedEventArgs> DateChanged;

        protected override void OnDateChanged(DateTime? oldValue, DateTime? newValue)
        {
            base.OnDateChanged(oldValue, newValue);
            DateChanged?.Invoke(this, new Xamarin.Forms.DateChangedEventArgs(oldValue ?? default(DateTime), newValue ?? default(DateTime)));
        }
    }

    public class RadDateTimePicker : PickerBase
    {
        public RadDateTimePicker() : base(true, true) { }
    }

    public class RadTimePicker : PickerBase
    {
        public static readonly BindableProperty FormatProperty = BindableProperty.Create(nameof(Format), typeof(string), typeof(RadTimePicker), null, propertyChanged: (b, o, n) => ((RadTimePicker)b).DisplayFormat = (string)n);
        public static readonly BindableProperty HandleColorProperty = BindableProperty.Create(nameof(HandleColor), typeof(Color), typeof(RadTimePicker), Color.Default);

        public RadTimePicker() : base(false, true) { }

        public event EventHandler<DateChangedEventArgs> DateSelected;

        public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public Color HandleColor { get => (Color)GetValue(HandleColorProperty); set => SetValue(HandleColorProperty, value); }

        public DateTime? SelectedDate => Date;

        // The chosen time as text ("HH:mm"); setting it chooses that time of today.
        public string Text
        {
            get => Date?.ToString(Format ?? "HH:mm");
            set => Date = TimeSpan.TryParse(value, out var time) ? DateTime.Today + time : (DateTime?)null;
        }

        protected override void OnDateChanged(DateTime? oldValue, DateTime? newValue)
        {
            base.OnDateChanged(oldValue, newValue);
            OnPropertyChanged(nameof(SelectedDate));
            OnPropertyChanged(nameof(Text));
            DateSelected?.Invoke(this, new DateChangedEventArgs(oldValue, newValue));
        }

        public override string ToString() => Text ?? string.Empty;
    }
}
