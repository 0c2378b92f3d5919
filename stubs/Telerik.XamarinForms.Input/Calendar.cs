// Stand-in for Telerik.XamarinForms.Input's RadCalendar: a month of day cells or the appointments of the shown days, as Forms buttons, raising the calendar's events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.Input.Calendar;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    public enum CalendarViewMode { Month, Week, Day, MultiDay, Year }

    public class Appointment
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }
        public Color Color { get; set; }
        public bool IsAllDay { get; set; }
    }

    public class AppointmentTappedEventArgs : EventArgs
    {
        internal AppointmentTappedEventArgs(Appointment appointment) { Appointment = appointment; }
        public Appointment Appointment { get; }
    }

    public class CalendarCell
    {
    }

    public class CalendarDateCell : CalendarCell
    {
        internal CalendarDateCell(DateTime date) { Date = date; }
        public DateTime Date { get; }
    }

    public class CalendarCellStyle : BindableObject
    {
        public Color BackgroundColor { get; set; } = Color.Default;
    }

    public enum AppointmentDisplayMode { Text, TextWithShape, TextWithBackground, Shape }
    public enum AppointmentShapeType { Rectangle, Ellipse, TriangleUp, TriangleDown }

    public class CalendarAppointmentsStyle : BindableObject
    {
        public AppointmentDisplayMode DisplayMode { get; set; }
        public AppointmentShapeType ShapeType { get; set; }
    }

    public class DayViewSettings : BindableObject
    {
        public TimeSpan TimelineInterval { get; set; } = TimeSpan.FromHours(1);
    }

    public class MultiDayViewStyle : BindableObject
    {
        public Color AllDayAppointmentBackgroundColor { get; set; } = Color.Default;
        public Color AllDayAppointmentTextColor { get; set; } = Color.Default;
        public double AllDayAppointmentFontSize { get; set; }
        public Color TimelineLabelsTextColor { get; set; } = Color.Default;
        public double TimelineLabelsFontSize { get; set; }
    }

    public class DayViewStyle : MultiDayViewStyle
    {
        public double AppointmentFontSize { get; set; }
        public double AppointmentDetailsFontSize { get; set; }
    }

    public class RadCalendar : ContentView
    {
        public static readonly BindableProperty ViewModeProperty = BindableProperty.Create(nameof(ViewMode), typeof(CalendarViewMode), typeof(RadCalendar), CalendarViewMode.Month, propertyChanged: Rebuild);
        public static readonly BindableProperty AppointmentsSourceProperty = BindableProperty.Create(nameof(AppointmentsSource), typeof(IEnumerable), typeof(RadCalendar), null, propertyChanged: (b, o, n) => ((RadCalendar)b).OnAppointmentsSourceChanged(o, n));
        public static readonly BindableProperty MinDateProperty = BindableProperty.Create(nameof(MinDate), typeof(DateTime?), typeof(RadCalendar), null, propertyChanged: Rebuild);
        public static readonly BindableProperty MaxDateProperty = BindableProperty.Create(nameof(MaxDate), typeof(DateTime?), typeof(RadCalendar), null, propertyChanged: Rebuild);
        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(RadCalendar), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((RadCalendar)b).OnSelectedDateChanged(o, n));
        public static readonly BindableProperty DisplayDateProperty = BindableProperty.Create(nameof(DisplayDate), typeof(DateTime), typeof(RadCalendar), DateTime.Today, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((RadCalendar)b).OnDisplayDateChanged(o, n));

        readonly StackLayout root = new StackLayout();
        readonly ScrollView scroll = new ScrollView();

        public RadCalendar()
        {
            scroll.Content = root;
            Content = scroll;
            Build();
        }

        public event EventHandler<AppointmentTappedEventArgs> AppointmentTapped;
        public event EventHandler<CalendarCell> CellTapped;
        public event EventHandler<CalendarSelectionChangedEventArgs<object>> SelectionChanged;
        public event EventHandler<ValueChangedEventArgs<object>> DisplayDateChanged;

        public CalendarViewMode ViewMode { get => (CalendarViewMode)GetValue(ViewModeProperty); set => SetValue(ViewModeProperty, value); }
        public IEnumerable AppointmentsSource { get => (IEnumerable)GetValue(AppointmentsSourceProperty); set => SetValue(AppointmentsSourceProperty, value); }
        public DateTime? MinDate { get => (DateTime?)GetValue(MinDateProperty); set => SetValue(MinDateProperty, value); }
        public DateTime? MaxDate { get => (DateTime?)GetValue(MaxDateProperty); set => SetValue(MaxDateProperty, value); }
        public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }
        public DateTime DisplayDate { get => (DateTime)GetValue(DisplayDateProperty); set => SetValue(DisplayDateProperty, value); }

        public CalendarCellStyle DisabledCellStyle { get; set; }
        public CalendarAppointmentsStyle AppointmentsStyle { get; set; }
        public DayViewSettings DayViewSettings { get; set; } = new DayViewSettings();
        public DayViewStyle DayViewStyle { get; set; }
        public MultiDayViewStyle MultiDayViewStyle { get; set; }

        public void ScrollAppointmentIntoView(Appointment appointment)
        {
            var view = root.Children.FirstOrDefault(v => v.BindingContext == appointment);
            if (view != null) scroll.ScrollToAsync(view, ScrollToPosition.MakeVisible, false);
        }

        static void Rebuild(BindableObject bindable, object oldValue, object newValue) => ((RadCalendar)bindable).Build();

        void OnAppointmentsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection) oldCollection.CollectionChanged -= OnAppointmentsChanged;
            if (newValue is INotifyCollectionChanged newCollection) newCollection.CollectionChanged += OnAppointmentsChanged;
            Build();
        }

        void OnAppointmentsChanged(object sender, NotifyCollectionChangedEventArgs e) => Build();

        void OnSelectedDateChanged(object oldValue, object newValue)
        {
            var args = new CalendarSelectionChangedEventArgs<object>(
                oldValue == null ? new List<object>() : new List<object> { oldValue },
                newValue == null ? new List<object>() : new List<object> { newValue });
            SelectionChanged?.Invoke(this, args);
            Build();
        }

        void OnDisplayDateChanged(object oldValue, object newValue)
        {
            DisplayDateChanged?.Invoke(this, new ValueChangedEventArgs<object>(oldValue, newValue));
            Build();
        }

        bool IsEnabledDate(DateTime date) => (!MinDate.HasValue || date.Date >= MinDate.Value.Date) && (!MaxDate.HasValue || date.Date <= MaxDate.Value.Date);

        void Build()
        {
            root.Children.Clear();
            var mode = ViewMode;
            var step = mode == CalendarViewMode.Month ? "month" : mode == CalendarViewMode.MultiDay ? "week" : "day";
            var navigation = new StackLayout { Orientation = StackOrientation.Horizontal };
            navigation.Children.Add(new Button { Text = "Previous " + step, Command = new Command(() => Move(-1)) });
            navigation.Children.Add(new Label { Text = Title(), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.CenterAndExpand });
            navigation.Children.Add(new Button { Text = "Next " + step, Command = new Command(() => Move(1)) });
            root.Children.Add(navigation);

            // Week and Year modes draw the same month grid as Month, while Telerik's RadCalendar
            // shows a single week and a year of months for them; Move and Title here also treat
            // both as one-day steps with a day-style title.
            if (mode == CalendarViewMode.Month || mode == CalendarViewMode.Year || mode == CalendarViewMode.Week)
                BuildMonth();
            else
                BuildDays(DisplayDate.Date, mode == CalendarViewMode.MultiDay ? 7 : 1);
        }

        string Title() => ViewMode == CalendarViewMode.Month
            ? DisplayDate.ToString("MMMM yyyy", CultureInfo.CurrentCulture)
            : DisplayDate.ToString("dd MMM yyyy", CultureInfo.CurrentCulture);

        void Move(int direction)
        {
            switch (ViewMode)
            {
                case CalendarViewMode.Month: DisplayDate = DisplayDate.AddMonths(direction); break;
                case CalendarViewMode.MultiDay: DisplayDate = DisplayDate.AddDays(7 * direction); break;
                default: DisplayDate = DisplayDate.AddDays(direction); break;
            }
        }

        void BuildMonth()
        {
            var grid = new Grid { ColumnSpacing = 1, RowSpacing = 1 };
            for (var c = 0; c < 7; c++) grid.ColumnDefinitions.Add(new ColumnDefinition());
            var first = new DateTime(DisplayDate.Year, DisplayDate.Month, 1);
            var offset = (int)first.DayOfWeek;
            var appointments = Appointments().ToList();
            for (var day = 0; day < DateTime.DaysInMonth(first.Year, first.Month); day++)
            {
                var date = first.AddDays(day);
                var count = appointments.Count(a => a.StartDate.Date == date);
                var enabled = IsEnabledDate(date);
                var cell = new Button
                {
                    Text = date.Day + (count > 0 ? " (" + count + ")" : ""),
                    IsEnabled = enabled,
                    BindingContext = date,
                    Command = new Command(() => TapCell(date)),
                };
                if (!enabled && DisabledCellStyle != null) cell.BackgroundColor = DisabledCellStyle.BackgroundColor;
                if (SelectedDate?.Date == date) cell.FontAttributes = FontAttributes.Bold;
                grid.Children.Add(cell, (offset + day) % 7, (offset + day) / 7);
            }
            root.Children.Add(grid);
        }

        /// <summary>
        /// Day and MultiDay show only a flat list of appointment buttons.
        /// DayViewSettings.TimelineInterval, DayViewStyle, MultiDayViewStyle and AppointmentsStyle
        /// are ignored, where Telerik draws a timeline split at that interval and styles it with
        /// them.
        /// </summary>
        void BuildDays(DateTime start, int days)
        {
            var appointments = Appointments().Where(a => a.StartDate.Date >= start && a.StartDate.Date < start.AddDays(days)).OrderBy(a => a.StartDate).ToList();
            if (appointments.Count == 0) root.Children.Add(new Label { Text = "No appointments" });
            foreach (var appointment in appointments)
            {
                var button = new Button
                {
                    Text = appointment.StartDate.ToString("g", CultureInfo.CurrentCulture) + " - " + appointment.EndDate.ToString("t", CultureInfo.CurrentCulture) + " " + appointment.Title,
                    BindingContext = appointment,
                    Command = new Command(() => AppointmentTapped?.Invoke(this, new AppointmentTappedEventArgs(appointment))),
                };
                root.Children.Add(button);
            }
        }

        /// <summary>
        /// Items of any type other than this Appointment class are dropped, whereas Telerik's
        /// calendar accepts any IAppointment implementation.
        /// </summary>
        IEnumerable<Appointment> Appointments() => AppointmentsSource?.OfType<Appointment>() ?? Enumerable.Empty<Appointment>();

        void TapCell(DateTime date)
        {
            SelectedDate = date;
            CellTapped?.Invoke(this, new CalendarDateCell(date));
        }
    }
}

namespace Telerik.XamarinForms.Input.Calendar
{
    public class CalendarSelectionChangedEventArgs<T> : EventArgs
    {
        internal CalendarSelectionChangedEventArgs(IList<T> removedItems, IList<T> addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList<T> RemovedItems { get; }
        public IList<T> AddedItems { get; }
    }
}
