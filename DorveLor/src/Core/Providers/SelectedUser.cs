/*
 * Holds the app's current selection (patient, consultation, batch, appointment, practice) along
 * with the repository and credential services, which the constructor resolves from the FreshIOC
 * container. Changing the selected patient drops any pending consultation and raises change
 * notifications for the patient id and the person id derived from it. GetBanners builds the banner
 * list in layers: the custom banners, then patient and project banners, then alert banners driven
 * by questionnaire answers whose property settings start with "alertBanner". Initialise fills the
 * selection from navigation arguments, and UpdateBannerNotification lets subscribers know that
 * they should fetch the banners again.
 */
using CYVOVAN.Core.Models.Mobile;
using Torretec.Interfaces;
using Repository;
using Repository.Models;
using Repository.Models.BackendModels;
using Repository.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using SQLite;
using CYVOVAN.Core.Models.Mobile;
using System.Security.Principal;
using FreshMvvm;
using System.Linq;
using Xamarin.Essentials;
using DorveLor.Providers.Interfaces;
using DorveLor;

namespace DorveLor.Core.Providers
{
    /// <summary>
    /// Only SelectedPatientId raises PropertyChanged; every other property is a plain
    /// auto-property, so bindings to those do not refresh when they are assigned.
    /// </summary>
    public class SelectedUser : ISelectedUser, INotifyPropertyChanged
    {
        private readonly Torretec.Interfaces.IRepoService<SQLiteAsyncConnection> _repo;

        private object _patientCreds;

        private Torretec.Interfaces.ICredentialService _cred;

        private string _patientDisplayName;

        /// <summary>
        /// Data the selected context hands to lookup sources; null until set.
        /// </summary>
        public object Data { get; set; }


        /// <summary>
        /// Both services are resolved here, so both must already be registered in the FreshIOC
        /// container before an instance is created.
        /// </summary>
        public SelectedUser()
        {
            _repo = FreshIOC.Container.Resolve<Torretec.Interfaces.IRepoService<SQLiteAsyncConnection>>();
            _cred = FreshIOC.Container.Resolve<Torretec.Interfaces.ICredentialService>();
        }

        private Guid? _selectedPatientId;
        public Guid? SelectedPatientId
        {
            get => _selectedPatientId;
            set
            {
                // Nullable Guid equality treats null == null as equal, so assigning the same value
                // (including null twice) returns early, keeps any pending consultation and raises
                // no notifications.
                if (SelectedPatientId == value)
                {
                    return;
                }

                _selectedPatientId = value;
                // A pending consultation is discarded whenever the patient id actually changes,
                // including when it changes to null.
                if (PendingConsultationToOpen != null)
                {
                    PendingConsultationToOpen = null;
                }

                // SelectedPersonId is computed from this field and stores nothing, so its
                // notification has to be raised here as well.
                OnPropertyChanged(nameof(SelectedPersonId));
                OnPropertyChanged(nameof(SelectedPatientId));
            }
        }

        public Guid SelectedPersonId
        {
            // A missing patient is reported as Guid.Empty rather than null.
            get => SelectedPatientId ?? Guid.Empty;
        }
        public Guid? LatestPatientChecked { get; set; }

        public Guid? ConsultationId { get; set; }
        public bool ConsultationReadOnly { get; set; }

        public bool IsPatientApp { get; set; }

        public Guid? ConsultationTypeId { get; set; }
        private Consultation _consultation;

        public Consultation Consultation
        {
            get
            {
                return _consultation;
            }
            set
            {
                _consultation = value;
            }
        }

        public Guid? QuestionnaireGroupAnswerId { get; set; }
        public WorkFlows? PrependWorkflow { get; set; }

        public SelectedConsultationModel PendingConsultationToOpen { get; set; }

        public Guid? ConsultationBatchTypeId { get; set; }

        public ConsultationBatch ConsultationBatch { get; set; }

        public Guid? ConsultationBatchId { get; set; }

        public double? QuestionnaireGroupInstance { get; set; }

        public Guid ProjectId { get; set; }

        public Guid? WoundcareProgressId { get; set; }

        public Guid? WoundcareWoundId { get; set; }

        public List<Banner> CustomBanners { get; set; } = new List<Banner>();

        /// <summary>
        /// Works on a copy of CustomBanners made by ToList, so the banners added below never enter
        /// the stored list. Queries go through the repo argument, not the field.
        /// </summary>
        public async Task<List<Banner>> GetBanners(Torretec.Interfaces.IRepoService<SQLiteAsyncConnection> _repo)
        {
            var banners = CustomBanners.ToList();

            // Patient-based banners are only built for a real id; both null and Guid.Empty skip
            // the patient lookup.
            if (SelectedPatientId != Guid.Empty && SelectedPatientId != null)
            {
                var patient = await _repo.Database.Table<Patient>().FirstOrDefaultAsync(o => o.Id == SelectedPatientId);
                // Only in this fixed project does the patient's PublicIdentifier become a banner,
                // and only when it is non-empty.
                if (DorveLor.App.SelectedProjectId == new Guid("FF0DA93D-9206-4B43-AC8F-4FCFA24CEC2A"))
                {
                    if (patient != null)
                    {
                        if (!string.IsNullOrEmpty(patient.PublicIdentifier))
                        {
                            banners.Add(new Banner
                            {
                                Text = patient.PublicIdentifier,
                                Icon = "\uf007",
                                Color = (System.Drawing.Color)(Color)Application.Current.Resources["AccentColor"]
                            });
                        }
                    }
                }
                // Only in this fixed organisation is a name banner added, and it needs a non-empty
                // FirstName; the text is "FirstName LastName".
                if (DorveLor.App.SelectedOrganisationId == new Guid("e5c02fa4-21cc-478f-b546-0814b680798b"))
                {
                    if (patient != null)
                    {
                        if (!string.IsNullOrEmpty(patient.FirstName))
                        {
                            banners.Add(new Banner
                            {
                                Text = $"{patient.FirstName} {patient.LastName}",
                                Icon = "\uf007",
                                Color = (System.Drawing.Color)(Color)Application.Current.Resources["AccentColor"]
                            });
                        }
                    }
                }

                if (patient != null)
                {
                    // Stored banners are limited to this patient and the currently selected
                    // project. Only those with ShouldShowBanner are kept, ordered by Sequence with
                    // null sorting as 0. An empty BannerColor falls back to the AccentColor
                    // resource.
                    var patientBanners = await _repo.Database.Table<PatientBanners>().Where(b => b.PatientId == patient.Id && b.ProjectId == App.SelectedProjectId).ToListAsync();
                    banners.AddRange(patientBanners.Where(a => a.ShouldShowBanner).OrderBy(s => s.Sequence ?? 0).Select(pBan => new Banner { Text = pBan.BannerText, Color = (System.Drawing.Color)(string.IsNullOrEmpty(pBan.BannerColor) ? (Color)Application.Current.Resources["AccentColor"] : Color.FromHex(pBan.BannerColor)), Icon = pBan.BannerIcon }).ToList());
                }
            }

            // Get bannerProperty answers
            var bannerPropertySettings = await _repo.Database.Table<QuestionnaireItemPropertyItemSetting>().Where(o => o.Name.StartsWith("alertBanner")).ToListAsync();
            var propertySettings = bannerPropertySettings;
            // With no alertBanner settings there is nothing to match, so the consultation and
            // answer queries are skipped.
            if (propertySettings.Count == 0)
            {
                return banners;
            }
            var bannerPropertyItemIds = propertySettings.Select(o => o.QuestionnaireItemPropertyItemId).Distinct().ToList();
            // Group answers count for the patient when they name the patient directly through
            // PartyId or belong to any of the patient's consultations. The ids are lifted to Guid?
            // so that Contains can compare them with the nullable ConsultationId.
            var patientConsultations = await _repo.Database.Table<Consultation>().Where(o => o.PatientId == SelectedPatientId).ToListAsync();
            var patientConsultationIds = patientConsultations.Select(o => new Guid?(o.Id)).ToList();
            var userGroupAnswers = await _repo.Database.Table<QuestionnaireGroupAnswer>().Where(o => (SelectedPatientId != null && o.PartyId == SelectedPatientId) || (o.ConsultationId != null && patientConsultationIds.Contains(o.ConsultationId))).ToListAsync();
            var groupAnswerIds = userGroupAnswers.Select(o => o.Id).ToList();
            // Narrowed to answers that belong to those group answers and to property items that
            // carry banner settings.
            var bannerPropertyItemAnswers = await _repo
                .Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(o => groupAnswerIds.Contains(o.QuestionnaireGroupAnswerId) && bannerPropertyItemIds.Contains(o.QuestionnaireItemPropertyItemId))
                .ToListAsync();

            //Now match. currently this only supports matching boolean property value

            foreach (var banner in propertySettings.GroupBy(o => o.QuestionnaireItemPropertyItemId))
            {
                // Each group holds every setting for one property item, and the setting names
                // below pick out its parts. A group with no answer leaves both flags false and
                // produces no banner.
                bool isTrue = false;
                bool isFalse = false;

                var ifValue = banner.FirstOrDefault(o => o.Name == "alertBannerIfValue");
                var trueType = banner.FirstOrDefault(o => o.Name == "alertBannerTrueType");
                var falseType = banner.FirstOrDefault(o => o.Name == "alertBannerFalseType");
                var trueText = banner.FirstOrDefault(o => o.Name == "alertBannerTrueText");
                var falseText = banner.FirstOrDefault(o => o.Name == "alertBannerFalseText");
                var onlyLatestConsultation = banner.FirstOrDefault(o => o.Name == "alertBannerOnlyLatestConsultation");

                QuestionnaireItemPropertyItemAnswer itemAnswer = null;

                // The mere presence of the OnlyLatestConsultation setting, whatever its value,
                // limits matching to answers from the consultation with the latest Datestamp. If
                // there is no consultation or it has no group answers, itemAnswer stays null and
                // the banner is skipped.
                if (onlyLatestConsultation != null)
                {
                    var lastCons = patientConsultations.OrderByDescending(a => a.Datestamp).FirstOrDefault();
                    if (lastCons != null)
                    {
                        var lastConsGroupAnswers = await _repo.Database.Table<QuestionnaireGroupAnswer>().Where(a => a.ConsultationId == lastCons.Id).ToListAsync();
                        var lastConsGroupAnswerIds = lastConsGroupAnswers.Select(a => a.Id).ToList();
                        if (lastConsGroupAnswerIds != null && lastConsGroupAnswerIds.Count > 0)
                        {
                            itemAnswer = bannerPropertyItemAnswers.FirstOrDefault(a => lastConsGroupAnswerIds.Contains(a.QuestionnaireGroupAnswerId) && a.QuestionnaireItemPropertyItemId == banner.FirstOrDefault().QuestionnaireItemPropertyItemId);
                        }
                    }
                }
                else
                {
                    itemAnswer = bannerPropertyItemAnswers.FirstOrDefault(o => o.QuestionnaireItemPropertyItemId == banner.Key);
                }
                // Only boolean answers are matched; an answer with no BitValue produces no banner.
                if (itemAnswer == null || !itemAnswer.BitValue.HasValue)
                {
                    continue;
                }
                if (itemAnswer.BitValue.HasValue)
                {
                    // The bit is written as "1" or "0" and compared with the IfValue string. For
                    // example, with IfValue "1", a true answer sets isTrue and a false answer sets
                    // isFalse, so exactly one of the two flags holds.
                    isTrue = ifValue.Value == (itemAnswer.BitValue.Value ? "1" : "0");
                    isFalse = ifValue.Value != (itemAnswer.BitValue.Value ? "1" : "0");
                }
                string resultType = null;
                string resultText = null;
                // A branch only applies when its Type setting exists; its Text setting may be
                // missing, which leaves resultText null.
                if (isTrue && trueType != null)
                {
                    resultType = trueType?.Value;
                    resultText = trueText?.Value;
                }
                if (isFalse && falseType != null)
                {
                    resultText = falseText?.Value;
                    resultType = falseType?.Value;
                }

                // A banner is added only when both a type and a text were found. A type not listed
                // in the switch still yields a banner, with its icon and colour left at their
                // defaults.
                if (resultType != null && resultText != null)
                {
                    var alertBanner = new Banner();
                    string type = resultType;
                    // Each known type sets an icon and a colour; info and success read their
                    // colours from the application resources, so those keys must exist.
                    switch (type)
                    {
                        case "warning":
                            alertBanner.Icon = "\uf06a";
                            alertBanner.Color = System.Drawing.Color.Orange;
                            break;
                        case "info":
                            alertBanner.Icon = "\uf05a";
                            alertBanner.Color = (System.Drawing.Color)(Color)Application.Current.Resources["PrimaryBlue"];
                            break;
                        case "success":
                            alertBanner.Icon = "\uf058";
                            alertBanner.Color = (System.Drawing.Color)(Color)Application.Current.Resources["GreenColor"];
                            break;
                        case "error":
                            alertBanner.Icon = "\uf06a";
                            alertBanner.Color = (System.Drawing.Color)Color.FromHex("#1f78b1");
                            break;
                    }
                    if (resultText != null)
                    {
                        alertBanner.Text = resultText;
                    }
                    banners.Add(alertBanner);
                }
            }
            return banners;
        }
        /// <summary>
        /// Raising this event does not compute anything; subscribers are expected to call
        /// GetBanners themselves.
        /// </summary>
        public event EventHandler OnBannersUpdated;
        public void UpdateBannerNotification()
        {
            OnBannersUpdated?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Looks up the signed-in user by the credential's UserId. With no user or no project, it
        /// returns the default word. Otherwise the project setting is split on '|', with the first
        /// part used for the singular and the last for the plural. For example, "Client|Clients"
        /// gives "Client" or "Clients", and a value with no '|' gives the same word for both. An
        /// empty setting is returned as the empty string, because ?? only replaces null.
        /// </summary>
        public async Task<string> GetPatientDisplayName(bool multiple = false)
        {
            var user = await _repo.Database.Table<DBUser>().FirstOrDefaultAsync(z => z.Id == _cred.UserId);
            if (user == null || user.ProjectId == null || user.ProjectId == Guid.Empty)
            {
                return multiple ? "Patients" : "Patient";
            }
            string displayName = ProjectSpecificSettings.PatientDisplayName;
            if (!string.IsNullOrEmpty(displayName))
            {
                var names = displayName.Split('|');

                if (multiple)
                {
                    displayName = names.Last();
                }
                else
                {
                    displayName = names.First();
                }
            }

            return multiple
                ? displayName ?? "Patients"
                : displayName ?? "Patient";
        }

        public OrgUser OrgUser { get; set; }

        public OrgUserPractice OrgUserPractice { get; set; }

        /// <summary>
        /// Null until a practice has been loaded.
        /// </summary>
        public Guid? OrgUserPracticeId => OrgUserPractice?.Id;

        /// <summary>
        /// Selects the patient when hasPatient is set, takes the organisation user from the signed-in
        /// user and loads the practice link orgUserPracticeId. Null arguments keep what is selected.
        /// </summary>
        public async Task Initialise(Torretec.Interfaces.IRepoService<SQLiteAsyncConnection> repo, Torretec.Interfaces.ICredentialService cred, bool hasPatient, Guid? patientId, Guid? consultationId, Guid? appointmentId, Guid? orgUserPracticeId)
        {
            // When hasPatient is true, a null patientId clears the selection, which through the
            // setter also drops any pending consultation.
            if (hasPatient)
                SelectedPatientId = patientId;
            if (consultationId != null)
                ConsultationId = consultationId;
            if (appointmentId != null)
                SelectedAppointmentId = appointmentId;
            // OrgUser is always replaced by a new object that carries only the credential's
            // UserId.
            OrgUser = new OrgUser { Id = cred.UserId };
            // If FindAsync finds no row, the previously loaded practice is kept.
            if (orgUserPracticeId != null)
                OrgUserPractice = await repo.Database.FindAsync<OrgUserPractice>(orgUserPracticeId.Value) ?? OrgUserPractice;
        }

        public bool HasDeveloperMode { get; set; }

        public Guid? SelectedAppointmentId { get; set; }

        public bool? IsDoctor { get; set; }

        public string CurrentUiContext { get; set; }

        public ConsultationType ConsultationType { get; set; }

        /// <summary>
        /// Starts empty rather than null, so callers can enumerate it before anything is assigned.
        /// </summary>
        public List<ReferenceLookup> ReferenceLookup { get; set; } = new List<ReferenceLookup>();

        public string BaseUrl { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised only from the SelectedPatientId setter in this class.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
