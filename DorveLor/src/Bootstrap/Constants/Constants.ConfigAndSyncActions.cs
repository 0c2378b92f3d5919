/*
 * Holds app-wide configuration values and string keys in nested static members of the partial
 * Constants class. Most values are fixed getters. SignalRService reads an environment variable on
 * every access. CurrentAppConfigEnvironment is a settable static that stays null until something
 * assigns it. The group-session lists are built once during static initialization, with the Guid
 * list projected from the tuple list. CustomSyncActions turns each property name into its own key
 * through nameof, so the key text follows the identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorveLor.Bootstrap.Constants
{
    public static partial class Constants
    {
        /// <summary>
        /// Shared state held in a settable static field. Until code assigns it, the value is null,
        /// so reading any of its flags before then throws a NullReferenceException.
        /// </summary>
        public static AppConfigEnvironment CurrentAppConfigEnvironment;

        public static class Config
        {
            /// <summary>
            /// These getters return the same literal on every call; nothing here varies with
            /// BuildConfig or with CurrentAppConfigEnvironment.
            /// </summary>
            public static string AppName
            {
                get => "covid_prod";
            }

            public static int ProjectId
            {
                get => 60;
            }

            /// <summary>
            /// Get from Mobile Google Firebase Console, Project Settings / Cloud Messaging / Server Key
            /// </summary>
            public static string FirebaseServerKey
            {
                get
                {
                    return "<FIREBASE_SERVER_KEY>";
                }
            }
        }

        /// <summary>
        /// Address of the comms service that the app's messenger connects to; DORVELOR_SERVER
        /// points it at another host, as in SetupContainer.
        /// </summary>
        public static string SignalRService
        {
            get => Environment.GetEnvironmentVariable("DORVELOR_SERVER") is string server ? server + "/comms/" : "https://comms-service.example/";
        }

        /// <summary>
        /// Workflow a new consultation starts in (Consultation.WorkFlowId): 23 when its category
        /// collects in-depth information, 0 otherwise.
        /// </summary>
        public enum QuestionnaireWorkFlow
        {
            /// <summary>
            /// The numbers are explicit because the workflow id is kept as a number on the
            /// consultation; changing them changes what new consultations record.
            /// </summary>
            DoctorSearch = 0,
            InDepthInformationCollection = 23
        }

        /// <summary>
        /// Font Awesome glyphs used as icons.
        /// </summary>
        public static class FaIcons
        {
            public const string Syringe = "\uf48e";
        }

        /// <summary>
        /// Property items of the group-session questionnaire: per session (Item1, in order) the
        /// field holding the batch id (Item2) and the field holding the participant's signature
        /// (Item3). The server's group-session questionnaire must use these ids.
        /// </summary>
        public static class SYROVANGroupSessions
        {
            /// <summary>
            /// Each tuple is (session number, batch-id field, signature field). The field is
            /// readonly, but the list it refers to can still be changed at run time.
            /// </summary>
            public static readonly List<Tuple<int, Guid, Guid>> sessionIds = new List<Tuple<int, Guid, Guid>>
            {
                Tuple.Create(1, new Guid("e20de557-e1f6-4822-900b-2f0a74ba8ebb"), new Guid("2bc01f97-04ed-4934-8e4e-02fa6f990285")),
                Tuple.Create(2, new Guid("0cdbb2ac-0d64-49a5-ba78-036cb73e320f"), new Guid("80269310-080e-4d3d-9be2-3a094666d8d4")),
                Tuple.Create(3, new Guid("61efdd7b-e4e8-4700-a6dc-acb71e3c98ce"), new Guid("6698fb2e-6528-4a77-8d90-32cfc3a96048")),
            };

            /// <summary>
            /// Built once from sessionIds during type initialization, so it holds the three
            /// batch-id Guids in session order 1, 2, 3 and does not follow later edits to
            /// sessionIds. Static initializers run in declaration order, so this line must stay
            /// below sessionIds. If it were moved above, sessionIds would still be null when Select
            /// runs, and the type's initialization would fail.
            /// </summary>
            public static readonly List<Guid> GroupSessionQIPI_Ids = sessionIds.Select(o => o.Item2).ToList();
        }

        /// <summary>
        /// Members take the default values 0 to 4 in declaration order (Debug = 0, Demo = 4), so
        /// inserting a member shifts the numbers of those after it.
        /// </summary>
        public enum BuildConfig
        {
            Debug,
            Dev,
            Test,
            Prod,
            Demo
        }

        /// <summary>
        /// A plain mutable settings bag. Every Is* flag starts false, and nothing here keeps them
        /// exclusive, so more than one of them can be true at once.
        /// </summary>
        public class AppConfigEnvironment
        {
            public bool IsServiceProvider { get; set; }

            public bool IsFendabex { get; set; }

            public bool IsCyvovan { get; set; }

            public bool IsLynx { get; set; }

            public bool IsBuoyancy { get; set; }

            public bool IsFord { get; set; }

            public bool IsCovid { get; set; }

            public bool IsPelvalio { get; set; }

            public bool IsZENSAVIO { get; set; }

            public bool IsMELVIRIO { get; set; }

            /// <summary>
            /// Defaults to Debug, the zero member, when never set.
            /// </summary>
            public BuildConfig BuildConfig { get; set; }

            public bool EnableMainMenuGrouping { get; set; }

            /// <summary>
            /// The only property initialized to true, so it stays on unless a caller sets it to
            /// false.
            /// </summary>
            public bool DownloadConsultations { get; set; } = true;
        }

        public static partial class CustomSyncActions
        {
            /// <summary>
            /// Each key is its own property name through nameof, so this one returns
            /// "FormBuilderMedicalItems". Renaming a property also changes the key it returns, and
            /// every place that compares against that key then sees the new text.
            /// </summary>
            public static string FormBuilderMedicalItems
            {
                get { return nameof(FormBuilderMedicalItems); }
            }

            public static string FormBuilderMedicalHistory
            {
                get { return nameof(FormBuilderMedicalHistory); }
            }


            public static string AllPatientConsultations
            {
                get { return nameof(AllPatientConsultations); }
            }

            public static string PatientMedicalHistory
            {
                get { return nameof(PatientMedicalHistory); }
            }

            public static string PersonPhoto
            {
                get { return nameof(PersonPhoto); }
            }


            public static string PersonMedicalHistoryItem
            {
                get { return nameof(PersonMedicalHistoryItem); }
            }

            public static string PatientMedicalHistoryItemUpdated
            {
                get { return nameof(PatientMedicalHistoryItemUpdated); }
            }

            public static string LatestUserAvailabilityHistory
            {
                get { return nameof(LatestUserAvailabilityHistory); }
            }

            public static string FamilyMembers
            {
                get { return nameof(FamilyMembers); }
            }

            public static string PrimaryFamilyMemberCardLoaded
            {
                get { return nameof(PrimaryFamilyMemberCardLoaded); }
            }

            public static string AllPatientConsultationsPatientsApp
            {
                get { return nameof(AllPatientConsultationsPatientsApp); }
            }

            public static string ExaminationGroupItems
            {
                get { return nameof(ExaminationGroupItems); }
            }

            public static string UpdateWorkFlowStatus
            {
                get { return nameof(UpdateWorkFlowStatus); }
            }

            public static string ConsultationExamination
            {
                get { return nameof(ConsultationExamination); }
            }

            public static string ConsultationVitals
            {
                get { return nameof(ConsultationVitals); }
            }

            public static string ConsultationRelated
            {
                get { return nameof(ConsultationRelated); }
            }

            public static string RequestConsultation
            {
                get { return nameof(RequestConsultation); }
            }

            public static string SPPerson
            {
                get { return nameof(SPPerson); }
            }

            public static string LastModifiedConsultations
            {
                get { return nameof(LastModifiedConsultations); }
            }

            public static string PatientWithConsultations
            {
                get { return nameof(PatientWithConsultations); }
            }

            public static string ScheduledConsultations
            {
                get { return nameof(ScheduledConsultations); }
            }

            public static string ScheduledBookingInitial
            {
                get { return nameof(ScheduledBookingInitial); }
            }

            public static string ScheduledBookingDetails
            {
                get { return nameof(ScheduledBookingDetails); }
            }

            public static string ProjectSettings
            {
                get { return nameof(ProjectSettings); }
            }

            public static string ProjectSettingDocuments
            {
                get { return nameof(ProjectSettingDocuments); }
            }

            public static string MedicineBatchingCount
            {
                get { return nameof(MedicineBatchingCount); }
            }

            public static string MedicineBatch
            {
                get { return nameof(MedicineBatch); }
            }

            public static string MedicineCategoryBatchingCount
            {
                get { return nameof(MedicineCategoryBatchingCount); }
            }

            public static string MedicineCategoryBatch
            {
                get { return nameof(MedicineCategoryBatch); }
            }

            public static string PatientBanner
            {
                get { return nameof(PatientBanner); }
            }

            public static string NewLookupValueCreated
            {
                get { return nameof(NewLookupValueCreated);}
            }

            /// <summary>
            /// These block-bodied getters behave like the ones above: each returns its own name.
            /// </summary>
            public static string GetConsultationBatches
            {
                get
                {
                    return nameof(GetConsultationBatches);
                }
            }

            public static string LinkPatientToGroupSession
            {
                get
                {
                    return nameof(LinkPatientToGroupSession);
                }
            }

            public static string UpdateConsultationBatchStatus
            {
                get
                {
                    return nameof(UpdateConsultationBatchStatus);
                }
            }

            public static string GetConsultationBatch
            {
                get
                {
                    return nameof(GetConsultationBatch);
                }
            }

            public static string CreateConsultationBatch
            {
                get
                {
                    // Unlike the keys above, this one appends a single space, giving
                    // "CreateConsultationBatch " (24 characters). A comparison against it must
                    // include that space; the bare name does not match.
                    return nameof(CreateConsultationBatch) + " ";
                }
            }

            public static string DeleteQuestionnaireGroupAnswer
            {
                get
                {
                    // Also carries a trailing space, so the key is "DeleteQuestionnaireGroupAnswer
                    // ".
                    return nameof(DeleteQuestionnaireGroupAnswer) + " ";
                }
            }

            /// <summary>
            /// A Guid rather than a string key, and a plain static field rather than a getter. It
            /// is created once at type initialization, and every read returns that value unless
            /// something reassigns it.
            /// </summary>
            public static Guid InitialSync = new Guid("f848c692-c585-46fc-83d0-f933690d1a9a");
        }
    }
}
