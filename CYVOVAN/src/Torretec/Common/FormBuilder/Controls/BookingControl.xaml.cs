/*
 * Lets the user pick a clinic, date and start time for a consultation booking, prefilled from the
 * controls ConsultationDate, ConsultationTime and ClinicBranchId when they are given. The
 * constructors that take a page model create the booking model and run Init, which loads active
 * clinics and sets the pickers. Picking a start time stores it as hours and sets an end time half
 * an hour later. ConfirmBooking passes clinic, date, time and user name to the booking model, and
 * on success stores the new booking's id on the page model.
 */
using Repository.Models;
using Repository.Models.MobileModels;
using Sampleapp.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torretec.Common.FormBuilder.Models;

namespace Torretec.Common.FormBuilder.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookingControl : ContentView
    {
        /// <summary>
        /// Receives the new booking id when ConfirmBooking succeeds, and its null state decides
        /// whether the failure alert shows.
        /// </summary>
        private Repository.Interfaces.IDynamicBookingControl _PageModel;
        /// <summary>
        /// Start time as hours of the day, for example 9.5 for 09:30, taken from the
        /// ConsultationTime control or the start-time picker.
        /// </summary>
        private double time;
        private BookingsModel _model;
        private List<TorretecControl> _controls;

        public BookingControl()
        {
            InitializeComponent();
        }

        public BookingControl(Repository.Interfaces.IDynamicBookingControl pageModel)
        {
            InitializeComponent();
            _model = new BookingsModel();
            _PageModel = pageModel;
            Init();
        }

        public BookingControl(Repository.Interfaces.IDynamicBookingControl pageModel, List<TorretecControl> controls)
        {
            InitializeComponent();
            _model = new BookingsModel();
            _PageModel = pageModel;
            _controls = controls;
            Init();
        }

        public void Init()
        {
            // InitClinics is async void, so the dates below are set before the clinic list has
            // loaded.
            InitClinics();
            // Dates before now cannot be picked, and a stored ConsultationDate then replaces
            // today.
            DatePick.MinimumDate = DateTime.Now;
            DatePick.Date = DateTime.Now;

            if (_controls != null)
            {
                var onDate = _controls.FirstOrDefault(r => r.ReferenceName == "ConsultationDate");
                if (onDate != null)
                    DatePick.Date = onDate.DateValue;

                var startTime = _controls.FirstOrDefault(r => r.ReferenceName == "ConsultationTime");
                if (startTime != null)
                {
                    time = startTime.DoubleValue;
                    // Hours become seconds here: 1.5 hours gives 5400 seconds, shown as 01:30.
                    StartTime.Text = new TimeSpan(0, 0, (int)(time * 60 * 60)).ToString(@"hh\:mm");
                }
            }
        }

        public async void InitClinics()
        {
            var repo = DependencyService.Get<Torretec.Interfaces.IRepoService<SQLite.SQLiteAsyncConnection>>();
            // Only clinics whose Active column holds the active status number are listed.
            var clinics = await repo.GetAsync<Repository.Clinics>($"Active = {(int)Repository.StatusOptions.Active}");
            if (clinics != null && clinics.Count() > 0)
            {
                pClinic.ItemsSource = clinics;
                // The clinic is preselected only when ClinicBranchId holds a Guid that matches a
                // loaded clinic.
                var consultationClinicId = _controls?.FirstOrDefault(r => r.ReferenceName == "ClinicBranchId")?.Value as Guid?;
                if (consultationClinicId != null && clinics.Any(c => c.Id == consultationClinicId))
                    pClinic.SelectedItem = clinics.FirstOrDefault(c => c.Id == consultationClinicId);
            }
        }

        void StartTime_DateSelected(System.Object sender, Telerik.XamarinForms.Input.DateChangedEventArgs e)
        {
            calculateEndTime();
        }

        public void calculateEndTime()
        {
            if (StartTime.SelectedDate != null)
            {
                var date = StartTime.SelectedDate;

                TimeSpan ts = new TimeSpan(date.Value.Hour, date.Value.Minute, 0);
                // For example, a start of 09:20 gives 9.3333 hours, which is rounded to 9.33.
                var t = ts.TotalSeconds / 60 / 60;
                time = Math.Round(t, 2);
                var endTime = date.Value.AddMinutes(30);
                EndTime.Date = endTime;
            }
        }

        private void DatePick_DateChanged(object sender, Xamarin.Forms.DateChangedEventArgs e)
        {
        }

        public async void ConfirmBooking(bool IsFollowup = false)
        {
            // The booking date passed is DatePick.Date, or now when none is picked. The time comes from the
            // last start-time selection, or from the stored control value.
            if (await _model.LoadDetals(pClinic.SelectedItem as Repository.Clinics, DatePick.Date ?? DateTime.Now, this.time, Environment.UserName, IsFollowup, _controls))
            {
                _PageModel.NewScheduledBookingId = _model.Model.Id;
            }
            // The loader is hidden whether or not the booking was saved.
            Sampleapp.Shared.SampleLoader.Instance.Hide();

            if (!_PageModel.NewScheduledBookingId.HasValue)
            {
                //Consultation was not saved, show error message and try again
                Device.BeginInvokeOnMainThread(async () =>
               {
                   await Shell.Current.DisplayAlert("", "Consultation booking has failed!", "OK");
               });
            }
        }
    }
}
