using CYVOVAN.Core.Models.Mobile;
using DorveLor.Core.Providers;
using Torretec.Interfaces;
using Repository.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorveLor.Providers.Interfaces
{
    /// <summary>
    /// Holds the current patient and consultation context shared across screens. Nullable ids mean
    /// nothing is selected.
    /// </summary>
    public interface ISelectedUser
    {
        Guid? SelectedPatientId { get; set; }
        Guid SelectedPersonId { get; }
        Guid? LatestPatientChecked { get; set; }
        Guid? ConsultationId { get; set; }
        Guid? QuestionnaireGroupAnswerId { get; set; }
        Guid ProjectId { get; set; }
        Guid? WoundcareProgressId { get; set; }
        Guid? WoundcareWoundId { get; set; }
        bool ConsultationReadOnly { get; set; }
        bool IsPatientApp { get; set; }
        Guid? ConsultationTypeId { get; set; }

        CYVOVAN.Core.Models.Mobile.Consultation Consultation { get; set; }
        ConsultationBatch ConsultationBatch { get; set; }
        /// <summary>
        /// Builds the patient banners from the given repository connection.
        /// </summary>
        Task<List<Banner>> GetBanners(IRepoService<SQLite.SQLiteAsyncConnection> _repo);

        Repository.WorkFlows? PrependWorkflow { get; set; }
        Task<string> GetPatientDisplayName(bool multiple = false);
        /// <summary>
        /// A consultation queued to open later. Null means none is pending.
        /// </summary>
        SelectedConsultationModel? PendingConsultationToOpen { get; set; }
        Guid? ConsultationBatchTypeId { get; set; }
        Guid? ConsultationBatchId { get; set; }
        /// <summary>
        /// The questionnaire group instance number as a double. GetQuestionnaireGroupInstance shows
        /// null as 0.
        /// </summary>
        double? QuestionnaireGroupInstance { get; set;}

        List<Banner> CustomBanners { get; set; }
        /// <summary>
        /// Raised after the banners change so views can refresh.
        /// </summary>
        event EventHandler? OnBannersUpdated;

        void UpdateBannerNotification();

        /// <summary>
        /// The record the user is working on (for example the medicine being edited); null when none.
        /// </summary>
        object Data { get; set; }

        /// <summary>
        /// The signed-in user as an organisation user and its link to the selected practice
        /// (OrgUserPracticeId is that link's id); Initialise loads them.
        /// </summary>
        CYVOVAN.Core.Models.Mobile.OrgUser OrgUser { get; set; }
        OrgUserPractice OrgUserPractice { get; set; }
        Guid? OrgUserPracticeId { get; }
        /// <summary>
        /// Selects the given patient (when hasPatient) and loads the organisation user from the
        /// credentials and the practice link with the id orgUserPracticeId; a null argument keeps the
        /// current value.
        /// </summary>
        Task Initialise(IRepoService<SQLite.SQLiteAsyncConnection> repo, ICredentialService cred, bool hasPatient, Guid? patientId, Guid? consultationId, Guid? appointmentId, Guid? orgUserPracticeId);
        bool HasDeveloperMode { get; set; }
        Guid? SelectedAppointmentId { get; set; }
        /// <summary>
        /// Null when not known; only false keeps a save from opening a consultation.
        /// </summary>
        bool? IsDoctor { get; set; }
        string CurrentUiContext { get; set; }
        ConsultationType ConsultationType { get; set; }
        /// <summary>
        /// Reference values (for example titles) looked up by ReferenceId.
        /// </summary>
        List<ReferenceLookup> ReferenceLookup { get; set; }
        string BaseUrl { get; set; }
    }
}
