/*
 * Renders a form-builder field where the user picks a booking slot from a popup, and books that
 * slot with the scheduling web service when the form is validated. The constructor binds the
 * control to the form context (visibility, the two-way SelectedBooking value and the validation
 * message) and registers a "makeBooking" custom validation that posts the booking. BookingCommand
 * works out date limits, slot interval and facility from the control model, the consultation and
 * local SQLite data, then opens BookingPopup. The popup's selection flows back through
 * SelectedBooking into BookingText. The returned booking id is kept either on the stored answer
 * row or in NewScheduledBookingId, and either one stops a second booking being posted.
 */
using DorveLor.Core.Views.Popup;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.Formbuiler.CustomControls.Material;
using System.Globalization;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Providers.Interfaces;
using Torretec.Interfaces;
using Repository.Interfaces;
using Torretec.Common.Converters;
using System.Net;
using Acr.UserDialogs;
using SQLite;
using DorveLor.Core.PageModels;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicBookingControl : BaseMaterialContentView, IDynamicBookingControl
    {
        ITorretecFormBuilderContext MainContext;
        public MaterialEntry txtEntryControl;
        ISelectedUser _selectedUser;
        IRepoService<SQLiteAsyncConnection> _repo;
        IWebApiComms _webApi;

        /// <summary>
        /// Guards BookingCommand against preparing a second popup while one is still being set up.
        /// It is set before the asynchronous setup and cleared only after the popup has been
        /// pushed.
        /// </summary>
        private bool _popupOpening;
        public bool PopupOpening
        {
            set
            {
                if (_popupOpening == value)
                    return;

                _popupOpening = value;
                OnPropertyChanged();
            }
            get { return _popupOpening; }
        }
        /// <summary>
        /// Holds the id returned by the service when no stored answer row existed to receive it.
        /// Later validation runs see it and do not post again.
        /// </summary>
        private Guid? _newScheduledBookingId;
        public Guid? NewScheduledBookingId
        {
            set
            {
                if (_newScheduledBookingId == value)
                    return;
                _newScheduledBookingId = value;
                OnPropertyChanged();
            }
            get { return _newScheduledBookingId; }
        }
        public DynamicBookingControl(TorretecControl control, ITorretecFormBuilderContext context, ISelectedUser selectedUser, IRepoService<SQLiteAsyncConnection> repo, IWebApiComms webApi)
        {
            InitializeComponent();

            _selectedUser = selectedUser;
            MainContext = context;
            // Setting the binding context to the form context makes every binding path below
            // resolve against that context, such as the ControlVisibility indexer and
            // control.BindingProperty.
            this.BindingContext = MainContext;
            _repo = repo;
            _webApi = webApi;

            this.TorretecControl = control; //Now we have access to the models data

            // Visibility follows the context's ControlVisibility entry keyed by this control's
            // BindingControlId, so changing that entry shows or hides the field.
            this.SetBinding(IsVisibleProperty, $"ControlVisibility[{control.BindingControlId}]");

            lblNonMaterialLabel.Text = control.Text;
            this.IsRequired = control.IsRequired.GetValueOrDefault();

            // Uses the property's default two-way mode, so each picked slot is written back to the
            // context property named by BindingProperty, and any existing value there is loaded
            // into the control.
            this.SetBinding(SelectedBookingProperty, control.BindingProperty);
            lblValidation.SetBinding(Xamarin.Forms.Label.TextProperty, control.ValidationMessageBindingProperty);
            // The label's text and its visibility both come from the same validation message
            // property; the visibility passes through InverseNullOrEmptyConverter.
            lblValidation.SetBinding(IsVisibleProperty, control.ValidationMessageBindingProperty, converter: new InverseNullOrEmptyConverter());

            // The validation is keyed by "makeBooking" plus the BindingControlId, so each booking
            // control on a form registers its own entry. Returning true lets validation pass;
            // returning false blocks it.
            MainContext.CustomValidations.Add("makeBooking" + TorretecControl.BindingControlId, async (o) =>
            {
                Guid? consultationId = _selectedUser.ConsultationId ?? _selectedUser.Consultation?.Id;
                // Collects the ids of every questionnaire group answer for the current
                // consultation; the next query uses them to find the answer row stored for this
                // control.
                var answeIds = (await _repo.Database.Table<QuestionnaireGroupAnswer>().Where(o => o.ConsultationId == consultationId).ToListAsync()).Select(o => o.Id)?.ToList();

                // A non-null GuidValue on that row means a booking id was saved earlier, which
                // suppresses a new booking.
                var itemAnsw = await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(o => o.QuestionnaireItemPropertyItemId == TorretecControl.ControlId && answeIds.Contains(o.QuestionnaireGroupAnswerId)).FirstOrDefaultAsync();

                //Create Booking
                if (SelectedBooking != null && itemAnsw?.GuidValue == null && NewScheduledBookingId == null)
                {
                    // The consultation type comes from the in-memory consultation when it has one,
                    // otherwise from the local Consultation table by ConsultationId. It stays null
                    // if neither yields a value.
                    Guid? consultationTypeId = null;
                    if (_selectedUser.Consultation != null && _selectedUser.Consultation.ConsultationTypeId != null)
                    {
                        consultationTypeId = _selectedUser.Consultation.ConsultationTypeId;
                    }
                    else
                    {
                        var consultation = await _repo.Database.Table<Consultation>().Where(o => o.Id == _selectedUser.ConsultationId).FirstOrDefaultAsync();
                        if (consultation != null)
                            consultationTypeId = consultation.ConsultationTypeId;
                    }

                    var patient = await _repo.Database.Table<Patient>().Where(o => o.Id == _selectedUser.SelectedPatientId).FirstOrDefaultAsync();
                    // The request books a single instant, with StartDate and EndDate both set to
                    // the selected slot, and carries the patient's details from the local table.
                    // The project and organisation ids travel as headers.
                    var response = await _webApi.PostAsync<CreateResult>("api/ScheduledBooking/schedule/", new { ConsultationTypeId = consultationTypeId, _selectedUser.SelectedPatientId, patient.FirstName, patient.LastName, patient.DOB, patient.ContactNumber, patient.IdentificationNo, StartDate = SelectedBooking, EndDate = SelectedBooking }, headers: new Dictionary<string, string>() { { "project", DorveLor.App.SelectedProjectId.ToString() }, { "organisation-context", DorveLor.App.SelectedOrganisationId.ToString() } });

                    if (response.Success)
                    {
                        // An existing answer row takes the new id and is saved locally; without
                        // one, the id is kept on the control instead. Either path makes the create
                        // condition false on the next validation run.
                        if (itemAnsw != null)
                        {
                            itemAnsw.GuidValue = response.Data.Id;
                            await _repo.InsertOrUpdate(itemAnsw);
                        }
                        else
                        {
                            NewScheduledBookingId = response.Data.Id;
                        }


                        return true;
                    }
                    else
                    {
                        // A bad request shows the server's error text and runs BookingCommand
                        // again so the user can choose another slot. Any other failure shows a
                        // generic message. Both cases return false and leave the form invalid.
                        if (response.ErrorCode == HttpStatusCode.BadRequest)
                        {
                            UserDialogs.Instance.Alert(response.Error, "Booking Failed");
                            BookingCommand.Execute(null);
                        }
                        else
                        {
                            UserDialogs.Instance.Alert("Unknown Error", "Booking Failed");
                        }

                        return false;
                    }

                }
                else
                {
                    // With no selection, or with a booking already stored or already made by this
                    // control (NewScheduledBookingId), validation passes without calling the service.
                    return true;
                }
            });
        }

        private string _bookingText="No Booking";
        public string BookingText
        {
            set
            {
                if (string.Equals(_bookingText, value, StringComparison.Ordinal))
                    return;
                _bookingText = value;
                OnPropertyChanged();
            }
            get { return _bookingText; }
        }

        /// <summary>
        /// Each read of this property builds a new Command. All the work runs inside the command
        /// delegate, so nothing happens until it is executed.
        /// </summary>
        public Command BookingCommand
        {
            get
            {

                return new Command(async () =>
                {
                    // The command does nothing when the control is disabled or a popup is already
                    // being prepared.
                    if (!TorretecControl.IsDisabled.GetValueOrDefault() && PopupOpening == false)
                    {
                        PopupOpening = true;
                        var popup = new BookingPopup();
                        // MinValue is either a keyword or a date string. "CurrentDate" gives
                        // today's date, "ConsultationDate" gives the consultation's date (from
                        // memory or the local table), and an exact yyyyMMdd string is parsed with
                        // invariant culture. Any other value leaves DateSetup.MinValue as it was.
                        // The result is written into the control model, so it persists between
                        // opens.
                        if (TorretecControl.MinValue != null)
                        {
                            if (TorretecControl.DateSetup == null)
                                TorretecControl.DateSetup = new DateSetup();
                            if (TorretecControl.MinValue.ToString() == "CurrentDate")
                            {
                                TorretecControl.DateSetup.MinValue = DateTime.Now.Date;
                            }
                            else if (TorretecControl.MinValue.ToString() == "ConsultationDate")
                            {
                                if (_selectedUser.Consultation != null && _selectedUser.Consultation.ConsultationDate != null)
                                {
                                    TorretecControl.DateSetup.MinValue = _selectedUser.Consultation?.ConsultationDate;
                                }
                                else
                                {
                                    // When neither the in-memory consultation nor the table row
                                    // supplies a date, MinValue is left unchanged.
                                    var consultation = await _repo.Database.Table<Consultation>().Where(o => o.Id == _selectedUser.ConsultationId).FirstOrDefaultAsync();
                                    if(consultation != null)
                                    TorretecControl.DateSetup.MinValue = consultation.ConsultationDate;
                                }
                               

                            }
                            else if (DateTime.TryParseExact(TorretecControl.MinValue.ToString(), "yyyyMMdd",
                                                          CultureInfo.InvariantCulture,
                                                          DateTimeStyles.None, out var result))
                            {
                                TorretecControl.DateSetup.MinValue = result;
                            }
                        }
                        // MaxValue is resolved by the same rules as MinValue, into
                        // DateSetup.MaxValue.
                        if (TorretecControl.MaxValue != null)
                        {
                            if (TorretecControl.DateSetup == null)
                                TorretecControl.DateSetup = new DateSetup();
                            if (TorretecControl.MaxValue.ToString() == "CurrentDate")
                            {
                                TorretecControl.DateSetup.MaxValue = DateTime.Now.Date;
                            }
                            else if (TorretecControl.MaxValue.ToString() == "ConsultationDate")
                            {
                                if (_selectedUser.Consultation != null && _selectedUser.Consultation.ConsultationDate != null)
                                {

                                    TorretecControl.DateSetup.MaxValue = _selectedUser.Consultation?.ConsultationDate;
                                }
                                else
                                {
                                    var consultation = await _repo.Database.Table<Consultation>().Where(o => o.Id == _selectedUser.ConsultationId).FirstOrDefaultAsync();
                                    if (consultation != null)
                                    {
                                        TorretecControl.DateSetup.MaxValue = consultation.ConsultationDate;
                                    }
                                }
                            }
                            else if (DateTime.TryParseExact(TorretecControl.MaxValue.ToString(), "yyyyMMdd",
                                                      CultureInfo.InvariantCulture,
                                                      DateTimeStyles.None, out var result2))
                            {
                                TorretecControl.DateSetup.MaxValue = result2;
                            }
                                
                        }

                        // Without a minimum, the popup starts at midnight today. Without a
                        // maximum, it ends three months from now and keeps the current time of
                        // day, because no .Date is taken.
                        popup.MinDate = TorretecControl.DateSetup?.MinValue?.Date ?? DateTime.Now.Date;
                        popup.MaxDate = TorretecControl.DateSetup?.MaxValue?.Date ?? DateTime.Now.AddMonths(3);
                        // The slot interval is fifteen minutes unless CustomSettings gives a
                        // parseable "intervalMinutes"; for example, "30" gives half-hour slots.
                        popup.Interval = TimeSpan.FromMinutes(15);
                        if (TorretecControl.CustomSettings != null)
                        {
                            if (TorretecControl.CustomSettings.ContainsKey("intervalMinutes"))
                            {
                                if (int.TryParse(TorretecControl.CustomSettings["intervalMinutes"], out var result))
                                {
                                    popup.Interval = TimeSpan.FromMinutes(result);
                                }
                            }
                            // The offset settings shift the limits already resolved above. For
                            // example, with no MinValue and a "minValueAddHours" of "2", MinDate
                            // becomes 02:00 today. Unparseable values are ignored, and negative
                            // numbers move a limit earlier.
                            if (TorretecControl.CustomSettings.ContainsKey("minValueAddHours"))
                            {
                                if (double.TryParse(TorretecControl.CustomSettings["minValueAddHours"], out var result))
                                {
                                    popup.MinDate = popup.MinDate.Value.AddHours(result);
                                }
                            }
                            if (TorretecControl.CustomSettings.ContainsKey("minValueAddDays"))
                            {
                                if (double.TryParse(TorretecControl.CustomSettings["minValueAddDays"], out var result))
                                {
                                    popup.MinDate = popup.MinDate.Value.AddDays(result);
                                }
                            }
                            if (TorretecControl.CustomSettings.ContainsKey("maxValueAddHours"))
                            {
                                if (double.TryParse(TorretecControl.CustomSettings["maxValueAddHours"], out var result))
                                {
                                    popup.MaxDate = popup.MaxDate.Value.AddHours(result);
                                }
                            }
                            if (TorretecControl.CustomSettings.ContainsKey("maxValueAddDays"))
                            {
                                if (double.TryParse(TorretecControl.CustomSettings["maxValueAddDays"], out var result))
                                {
                                    popup.MaxDate = popup.MaxDate.Value.AddDays(result);
                                }
                            }
                            // "facilityQIPI" names another form item by Guid. The facility comes
                            // from that item's current value in ControlValues if the form holds
                            // one; otherwise it comes from the answer already stored for that item
                            // under this consultation.
                            if (TorretecControl.CustomSettings.ContainsKey("facilityQIPI") && Guid.TryParse(TorretecControl.CustomSettings["facilityQIPI"], out var facilityQIPI))
                            {
                                if (MainContext.ControlValues.ContainsKey(facilityQIPI.ToString()))
                                {
                                    popup.FacilityId = (Guid?)MainContext.ControlValues[facilityQIPI.ToString()];
                                }
                                else
                                {
                                    var consultationId = _selectedUser.ConsultationId ?? _selectedUser.Consultation?.Id;
                                    var answeIds = (await _repo.Database.Table<QuestionnaireGroupAnswer>().Where(o => o.ConsultationId == consultationId).ToListAsync()).Select(o => o.Id)?.ToList();

                                    var itemAnsw = await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(o => o.QuestionnaireItemPropertyItemId == facilityQIPI && answeIds.Contains(o.QuestionnaireGroupAnswerId)).FirstOrDefaultAsync();
                                    if (itemAnsw != null)
                                    {
                                        popup.FacilityId = itemAnsw.GuidValue;
                                    }
                                }
                            }

                            if (TorretecControl.CustomSettings.ContainsKey("allowBookingsOutsideTimeslots"))
                            {
                                // Only the exact string "1" turns outside-timeslot booking on; any
                                // other value turns it off, and an absent key leaves the popup's
                                // own default.
                                popup.AllowBookingsOutsideTimeslots = TorretecControl.CustomSettings["allowBookingsOutsideTimeslots"] == "1" ? true : false;
                            }
                        }

                        // The consultation type is taken from the selected user, then the
                        // in-memory consultation, then the local Consultation table; the first
                        // non-null value wins.
                        popup.ConsultationTypeId = _selectedUser.ConsultationTypeId ?? _selectedUser.Consultation?.ConsultationTypeId
                            ?? (await _repo.Database.Table<Consultation>().Where(o => o.Id == _selectedUser.ConsultationId).FirstOrDefaultAsync())?.ConsultationTypeId;
                        popup.ProjectId = DorveLor.App.SelectedProjectId;
                        popup.OrganisationId = DorveLor.App.SelectedOrganisationId;
                        popup.Label = TorretecControl.Text;
                        // Init is called only after all limits and ids are set, so the popup reads
                        // the final values.
                        popup.Init();
                        // Picking a slot writes it into SelectedBooking, which updates BookingText
                        // and, through the two-way binding, the form context.
                        popup.OnBookingSelected += (s, e) =>
                        {
                            this.SelectedBooking = popup.SelectedDate;
                        };

                        // The push runs on the main thread. PopupOpening is cleared only once
                        // PushAsync completes, so taps made while the popup is appearing are still
                        // ignored.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await PopupNavigation.Instance.PushAsync(popup);
                            PopupOpening = false;
                        });
                    }
                });
            }
        }
        public DateTime? SelectedBooking
        {
            get
            {
                return (DateTime?)GetValue(SelectedBookingProperty);

            }
            set
            {
                // Returning early on an equal value avoids pushing an unchanged value through the
                // binding and re-raising change notifications.
                if (SelectedBooking == value)
                    return;

                this.SetValue(SelectedBookingProperty, value);
                // SetValue already triggers the bindable property's change callback; this call
                // also raises PropertyChanged under the SelectedBooking name.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The change callback keeps BookingText in step with the value. Null shows "No Booking";
        /// otherwise the text is "Booking @" followed by day, abbreviated month, year and 24-hour
        /// time.
        /// </summary>
        public static BindableProperty SelectedBookingProperty = BindableProperty.Create(
            nameof(SelectedBooking),
            typeof(DateTime?), typeof(DynamicBookingControl), defaultValue: null,
        defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, o, n) => {

                var data = (DynamicBookingControl)bindable;

                if (n == null)
                    data.BookingText = $"No Booking";
                else
                    data.BookingText = $"Booking @ {((DateTime?)n)?.ToString("dd MMM yyyy HH:mm")}";
            });

        private TorretecControl _torretecControl;
        /// <summary>
        /// Holds the form-builder model that drives the control. BookingCommand and the validation
        /// read its ids, limits and settings, and BookingCommand also writes the resolved limits
        /// into its DateSetup.
        /// </summary>
        public TorretecControl TorretecControl
        {
            set
            {
                if (Equals(_torretecControl, value))
                    return;
                _torretecControl = value;
                OnPropertyChanged();
            }
            get { return _torretecControl; }
        }
    }
}
