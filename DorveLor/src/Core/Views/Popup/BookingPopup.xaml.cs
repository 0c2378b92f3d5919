/*
 * Shows a calendar popup of bookable time slots fetched from a web API and reports the slot the
 * user picks. The constructor resolves the API client from the FreshMvvm container, binds the page
 * to itself and sets a three-month date window. Callers then set properties such as Interval and
 * call Init, which selects the first allowed day and loads slots. LoadBookings posts the
 * consultation type and date range with project and organisation headers, and turns each slot with
 * free places into an "Available" appointment. Tapping an appointment stores its start in
 * SelectedDate before closing, and every close path here raises OnBookingSelected and pops all
 * popups.
 */
using Acr.UserDialogs;
using ButtonCircle.FormsPlugin.Abstractions;
using FreshMvvm;
using Torretec.Common;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;

namespace DorveLor.Core.Views.Popup
{
    public partial class BookingPopup : PopupPage
    {
        #region Fields

        /// <summary>
        /// Raised with a null sender on every close, not only after a slot is tapped. Handlers
        /// should read SelectedDate, which this class sets only from an appointment tap.
        /// </summary>
        public event EventHandler OnBookingSelected;

        private List<ControlLookup> _facilities = new List<ControlLookup>();

        private IWebApiComms _webApi;

        private IRepoService<SQLiteAsyncConnection> _repo;

        private bool _showFacility = true;
        private string _label;
        private bool _loading;
        private DateTime? _minDate;
        private DateTime? _maxDate;
        private CalendarViewMode _calendarViewMode = CalendarViewMode.Month;
        private Guid? _facilityId;
        private TimeSpan _interval;
        private bool _allowBookingsOutsideTimeslots;
        /// <summary>
        /// Default ids sent with every bookings request; callers can overwrite them before calling
        /// Init.
        /// </summary>
        private Guid? _consultationTypeId = new Guid("4338722a-015e-4723-aab8-a2af41844855");
        private Guid? _projectId = new Guid("d93790c1-f96f-40cb-af84-334429b0c37f");
        private Guid? _organisationId = new Guid("e5c02fa4-21cc-478f-b546-0814b680798b");
        private DateTime? _selectedDate;
        private ObservableCollection<Appointment> _appointments;

        #endregion

        #region Properties
        /// <summary>
        /// Like every setter below, this returns early on an equal value so bindings are only
        /// refreshed on a real change.
        /// </summary>
        public string Label
        {
            get => _label;
            set { if (string.Equals(_label, value, StringComparison.Ordinal)) return; _label = value; OnPropertyChanged(nameof(Label)); }
        }
        public List<ControlLookup> Facilities
        {
            get => _facilities;
            // object.Equals compares list references here, so assigning a new list with the same
            // items still raises the notification.
            set { if (object.Equals(Facilities, value)) return; _facilities = value; OnPropertyChanged(nameof(Facilities)); }
        }
        public bool ShowFacility
        {
            get => _showFacility;
            set { if (_showFacility == value) return; _showFacility = value; OnPropertyChanged(nameof(ShowFacility)); }
        }
        public bool Loading
        {
            get => _loading;
            set { if (_loading == value) return; _loading = value; OnPropertyChanged(nameof(Loading)); }
        }
        public DateTime? MinDate
        {
            get => _minDate;
            set { if (Nullable.Equals(MinDate, value)) return; _minDate = value; OnPropertyChanged(nameof(MinDate)); }
        }
        public DateTime? MaxDate
        {
            get => _maxDate;
            set { if (Nullable.Equals(MaxDate, value)) return; _maxDate = value; OnPropertyChanged(nameof(MaxDate)); }
        }
        public CalendarViewMode CalendarViewMode
        {
            get => _calendarViewMode;
            set { if (_calendarViewMode == value) return; _calendarViewMode = value; OnPropertyChanged(nameof(CalendarViewMode)); }
        }
        public Guid? FacilityId
        {
            get => _facilityId;
            set { if (Nullable.Equals(FacilityId, value)) return; _facilityId = value; OnPropertyChanged(nameof(FacilityId)); }
        }
        /// <summary>
        /// Copied to the day-view timeline only in Init, so a change made after Init does not reach
        /// the calendar.
        /// </summary>
        public TimeSpan Interval
        {
            get => _interval;
            set { if (TimeSpan.Equals(_interval, value)) return; _interval = value; OnPropertyChanged(nameof(Interval)); }
        }
        public bool AllowBookingsOutsideTimeslots
        {
            get => _allowBookingsOutsideTimeslots;
            set { if (_allowBookingsOutsideTimeslots == value) return; _allowBookingsOutsideTimeslots = value; OnPropertyChanged(nameof(AllowBookingsOutsideTimeslots)); }
        }
        public Guid? ConsultationTypeId
        {
            get => _consultationTypeId;
            set { if (Nullable.Equals(ConsultationTypeId, value)) return; _consultationTypeId = value; OnPropertyChanged(nameof(ConsultationTypeId)); }
        }
        public Guid? ProjectId
        {
            get => _projectId;
            set { if (Nullable.Equals(ProjectId, value)) return; _projectId = value; OnPropertyChanged(nameof(ProjectId)); }
        }
        public Guid? OrganisationId
        {
            get => _organisationId;
            set { if (Nullable.Equals(OrganisationId, value)) return; _organisationId = value; OnPropertyChanged(nameof(OrganisationId)); }
        }
        public DateTime? SelectedDate
        {
            get => _selectedDate;
            set { if (Nullable.Equals(SelectedDate, value)) return; _selectedDate = value; OnPropertyChanged(nameof(SelectedDate)); }
        }
        /// <summary>
        /// LoadBookings replaces the whole collection rather than editing it, so this setter is
        /// what tells the calendar to redraw.
        /// </summary>
        public ObservableCollection<Appointment> Appointments
        {
            get { return _appointments; }
            set { if (object.Equals(Appointments, value)) return; _appointments = value; OnPropertyChanged(nameof(ChangeViewCommand)); OnPropertyChanged(nameof(Appointments)); }
        }
        /// <summary>
        /// A new Command is built on each read. The XAML parameter "Day", "Month" or "MultiDayView"
        /// picks the view, and any other value does nothing.
        /// </summary>
        public Command ChangeViewCommand => new Command((type) => {
            switch (type)
            {
                case "Day":
                    CalendarViewMode = CalendarViewMode.Day;
                    // Ordering first makes this the earliest slot on the displayed date; with
                    // slots at 14:00 and 09:00 the view scrolls to 09:00.
                    var appointmentHelpDesk = Appointments.OrderBy(o => o.StartDate).FirstOrDefault(o => o.StartDate.Date == (calendar.DisplayDate.Date));
                    if (appointmentHelpDesk != null)
                        calendar.ScrollAppointmentIntoView(appointmentHelpDesk);
                    break;
                case "Month":
                    CalendarViewMode = CalendarViewMode.Month;
                    break;
                case "MultiDayView":
                    CalendarViewMode = CalendarViewMode.MultiDay;
                    var appointemntTechnical = Appointments.OrderBy(o => o.StartDate).FirstOrDefault(o => o.StartDate.Date == calendar.DisplayDate.Date);
                    if (appointemntTechnical != null)
                        calendar.ScrollAppointmentIntoView(appointemntTechnical);
                    break;
            }
        });

        #endregion

        /// <summary>
        /// Services are resolved before InitializeComponent. BindingContext is the popup itself, so
        /// XAML binds to these properties. MinDate is today at midnight and MaxDate three months
        /// later; AddMonths clamps to the month end, so 31 January gives 30 April.
        /// </summary>
        public BookingPopup()
        {
            _webApi = FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<IWebApiComms>();
            _repo = FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<IRepoService<SQLiteAsyncConnection>>();

            InitializeComponent();
            BindingContext = this;
            MinDate = DateTime.Now.Date;
            MaxDate = DateTime.Now.Date.AddMonths(3);

            // An empty collection lets the view commands and ScrollToFirstAppointment query slots
            // before the first load finishes.
            Appointments = new ObservableCollection<Appointment>();
        }

        /// <summary>
        /// Call after setting Interval and the ids. Loading is queued on the main thread, so Init
        /// returns before any slots arrive.
        /// </summary>
        public void Init()
        {
            calendar.DayViewSettings.TimelineInterval = Interval;
            calendar.SelectedDate = MinDate ?? DateTime.Now;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await LoadBookings(calendar.SelectedDate.Value);
            });
        }

        public async Task LoadBookings(DateTime date)
        {
            Loading = true;
            // StartDate is clamped to MinDate: loading from the 1st when today is the 15th
            // requests from the 15th. EndDate is always MaxDate, so each load covers the rest of
            // the window from the start date.
            var bookings = await _webApi.PostAsync<JSONScheduledBookings>("api/scheduledBooking/scheduledBookings", new { ConsultationTypeId, IncludeAgents = true, StartDate = date < MinDate ? MinDate : date, EndDate = MaxDate, MinDate }, additionalHeaders: new Dictionary<string, string>() { { "project", ProjectId?.ToString() }, { "organisation-context", OrganisationId?.ToString() } });
            // On failure or missing data the slots are cleared, so no slots from a previous month
            // stay visible.
            if (bookings.Success && bookings.Data.TableData != null)
            {
                // Keeps only slots with free places that start no later than MaxDate. Detail reads
                // "09:00 - 09:30", or just "09:00" when bookings outside timeslots are allowed.
                // The colour comes from the PrimaryColor application resource.
                Appointments = new ObservableCollection<Appointment>(
                    bookings.Data.TableData.Where(o => o.AvailableBookings > 0 && o.StartTime <= MaxDate).Select(o => new Appointment() { StartDate = o.StartTime, EndDate = o.EndTime, Title = "Available", Detail = $"{ o.StartTime.ToString("HH:mm") }{(AllowBookingsOutsideTimeslots ? "" : $" - { o.EndTime.ToString("HH:mm")}")}", Color = Xamarin.Forms.Color.FromHex(Application.Current.Resources["PrimaryColor"].ToString()) }).ToList());
            }
            else
                Appointments = new ObservableCollection<Appointment>();
            Loading = false;
        }

        /// <summary>
        /// HeightRequest -1 returns the frame to automatic sizing. With animation on, the close
        /// image starts rotated 30 degrees, at 0.3 scale and invisible; otherwise it starts in its
        /// final state.
        /// </summary>
        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
            FrameContainer.HeightRequest = -1;
            if (IsAnimationEnabled == false)
            {
                CloseImage.Rotation = 0;
                CloseImage.Scale = 1;
                CloseImage.Opacity = 1;
            }
            else
            {
                CloseImage.Rotation = 30;
                CloseImage.Scale = 0.3;
                CloseImage.Opacity = 0;
            }
        }

        /// <summary>
        /// Animates the close image back to full opacity, full scale and zero rotation together
        /// over 250 ms.
        /// </summary>
        protected override async Task OnAppearingAnimationEndAsync()
        {
            if (IsAnimationEnabled == false)
                return;

            await Task.WhenAll(
                CloseImage.FadeTo(1, 250),
                CloseImage.ScaleTo(1, 250, Easing.SpringOut),
                CloseImage.RotateTo(0, 250));
        }

        private void OnCloseButtonTapped(object sender, EventArgs e)
        {
            CloseAllPopup();
        }

        /// <summary>
        /// Closes through CloseAllPopup so OnBookingSelected is raised for background taps too.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            CloseAllPopup();
            return false;
        }

        /// <summary>
        /// The event is raised before the pop is awaited, so handlers run while the popup is still
        /// on screen.
        /// </summary>
        private async void CloseAllPopup()
        {
            OnBookingSelected?.Invoke(null, new EventArgs());
            await Navigation.PopAllPopupAsync();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the platform does not navigate back
        /// as well.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CloseAllPopup();
            return true;
        }

        /// <summary>
        /// SelectedDate is set before closing so OnBookingSelected handlers see the tapped slot's
        /// start time.
        /// </summary>
        private void calendar_AppointmentTapped(object sender, AppointmentTappedEventArgs e)
        {
            SelectedDate = e.Appointment.StartDate;
            CloseAllPopup();
        }

        /// <summary>
        /// Falls back to the calendar's selection, then today, when the tapped cell is not a date
        /// cell. Month view switches to day view before scrolling.
        /// </summary>
        private void calendar_CellTapped(object sender, CalendarCell e)
        {
            var date = calendar.SelectedDate?.Date ?? DateTime.Now.Date;

            if (CalendarViewMode == CalendarViewMode.Month)
                CalendarViewMode = CalendarViewMode.Day;

            if (e is CalendarDateCell dayCell)
                date = dayCell.Date.Date;
            ScrollToFirstAppointment(date);
        }
        /// <summary>
        /// Dates outside the window show an alert and leave the calendar unchanged. A null MinDate
        /// or MaxDate makes the comparison false, which also shows the alert.
        /// </summary>
        public void ScrollToFirstAppointment(DateTime date)
        {
            if (!(date.Date >= MinDate && date.Date <= MaxDate))
            {
                UserDialogs.Instance.Alert("Bookings not available for this day.", "Not Available");
                return;
            }

            calendar.SelectedDate = date.Date;
            calendar.DisplayDate = date.Date;
            // Picks the earliest slot on that day; with no slot that day, the calendar only moves
            // and does not scroll.
            var appointemntTechnical = Appointments.OrderBy(o => o.StartDate).FirstOrDefault(o => o.StartDate.Date == date.Date);
            if (appointemntTechnical != null)
                calendar.ScrollAppointmentIntoView(appointemntTechnical);
        }

        private void calendar_SelectionChanged(object sender, Telerik.XamarinForms.Input.Calendar.CalendarSelectionChangedEventArgs<object> e)
        {
        }

        /// <summary>
        /// Reloads only when the month changes, starting from the 1st of the new month, e.g. moving
        /// from 20 March to 3 April loads from 1 April. LoadBookings then clamps that date to
        /// MinDate. Moves within the same month keep the current slots.
        /// </summary>
        private void calendar_DisplayDateChanged(object sender, Telerik.XamarinForms.Common.ValueChangedEventArgs<object> e)
        {
            if (e.NewValue is DateTime newDate && e.PreviousValue is DateTime oldDate && newDate.Month != oldDate.Month)
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await LoadBookings(new DateTime(newDate.Year, newDate.Month, 1));
                });
                    
        }
    }
}
