/*
 * Defines the numbered enumerations shared across the repository layer: consultation workflow
 * states, payment status and method, app block reasons, form field kinds, permission ids and
 * rights, printable documents, service connection results, record status and update actions. Most
 * members carry explicit numbers, so a value read back as an integer, or compared in SQL as
 * StatusOptions is, keeps its meaning. Several members are aliases (SyncActivity,
 * blocking_sync_items, Edit), so different names can compare equal. Only PermissionRights is a
 * flags enum meant for combining. The other enums hold one member at a time.
 */
using System;
namespace Repository
{
    /// <summary>
    /// Consultation workflow states. The numbers may be stored or exchanged, so keep existing
    /// values. 14 to 21 hold the workflows SetupContainer switches on.
    /// </summary>
    public enum WorkFlows
    {
        /// <summary>
        /// New is 0, so a WorkFlows value that was never set, such as default(WorkFlows), reads as
        /// New.
        /// </summary>
        New = 0,
        RequestedVideo = 1,
        AcceptedVideo = 2,
        StartedVideo = 3,
        VideoRoomJoined = 4,
        EndedVideo = 5,
        CompletedVideo = 6,
        RejectedVideo = 7,
        Completed = 8,
        Cancelled = 9,
        RequestedVC = 10,
        AcceptedVC = 11,
        StartedVC = 12,
        CompletedChat = 13,
        TestResultsNonCardiac = 14,
        DispensingRx = 15,
        Educational = 16,
        RecheckElectrocardiography = 17,
        GpSelfServe = 18,
        ChronicResso = 19,
        AcuteMentalHealth = 20,
        About = 21,

        /// <summary>
        /// Review and Screening come after About at 22 and 23, so a range test on 14 to 21 does not
        /// include them.
        /// </summary>
        Review = 22,
        Screening = 23,
        /// <summary>
        /// RequestVC and RequestVCNoPractitioners sit far above the normal states so they never
        /// collide with them.
        /// </summary>
        RequestVC = 999,
        RequestVCNoPractitioners = 1000,
    }

    /// <summary>
    /// Payment statuses. Keep the numbers stable for stored records.
    /// </summary>
    public enum PeachPaymentStatusOptions
    {
        /// <summary>
        /// Default is 0, so a payment status that was never set reads as Default, not Pending.
        /// </summary>
        Default = 0,
        Pending = 1,
        Reserved = 2,
        Successful = 3,
        Refunded = 4
    }

    public enum PaymentMethodOptions
    {
        /// <summary>
        /// None is 0, so an unset payment method reads as None.
        /// </summary>
        None = 0,
        PeachPayments = 1,
        Vouchers = 2
    }

    /// <summary>
    /// Reason the app is blocked. None means usable. SyncActivity (the shell's name) and
    /// blocking_sync_items (the outstanding downloads page's) are OutstandingInitialSync.
    /// </summary>
    public enum AppBlockType
    {
        /// <summary>
        /// None is 0, so an AppBlockType that was never set means the app is usable.
        /// </summary>
        None = 0,
        NoPaymentMethod = 1,
        NoPractitionerLinked = 2,
        NewMobileRegistrationNoPractitionerLinked = 3,
        OutstandingInitialSync = 4,
        Payment = 5,
        /// <summary>
        /// The aliases share the value 4 with OutstandingInitialSync. ToString on 4 may give any of
        /// the three names, and a switch cannot have both OutstandingInitialSync and an alias as
        /// separate case labels.
        /// </summary>
        SyncActivity = OutstandingInitialSync,
        /// <summary>
        /// No member has the value 6, so 6 cast to AppBlockType matches no name.
        /// </summary>
        NewlyRegistered = 7,
        ServiceProvider = 8,
        Waiting = 9,
        Linking = 10,
        blocking_sync_items = OutstandingInitialSync
    }

    /// <summary>
    /// Form field kinds. The gaps in the numbering are deliberate, so keep the values unchanged.
    /// BookingControl (206) maps to the booking control.
    /// </summary>
    public enum FieldType
    {
        String = 0,
        Int = 1,
        Bool = 2,
        DateTime = 3,
        Enum = 4,
        Password = 5,
        Float = 6,
        Text = 7,
        YesNo = 8,
        Byte = 9,
        Time = 10,
        NormalOrFindings = 11,
        File = 12,
        Guid = 13,
        Button = 14,
        noIdea = 15,
        NegativePositive = 16,
        MultiInstance = 17,
        RadioButton = 18,
        MedicalHistoryLookupGroup = 99,
        ListMedicine = 100,
        ICD10Codes = 101,
        Denominations = 102,
        DayWeekMonth = 103,
        BloodPressure = 111,
        /// <summary>
        /// Popup (110) is listed after BloodPressure (111). Only the numbers matter, not the order
        /// in the source.
        /// </summary>
        Popup = 110,
        Signature = 201,
        StringOrBarcode = 202,
        CustomImagePoint = 205,
        BookingControl = 206,
        DropdownButtonValueService = 207,
        Textbox = 208,
        MultilineTextbox = 209,
        Date = 210
    }

    /// <summary>
    /// Permission ids. The numbers are used as identifiers, so only append new ones.
    /// </summary>
    public enum PermissionList
    {
        /// <summary>
        /// App is 0, so a PermissionList value that was never set reads as App rather than as no
        /// permission.
        /// </summary>
        App = 0,
        AppOrganisation = 1,
        AppQuestionnaireCategories = 2,
        AppQuestionnaireGroups = 3,
        CanAcceptChatConsultation = 4,
        CanAcceptVirtualConsultation = 5,
        CanCancelConsultation = 6,
        CanCompleteChatConsultation = 7,
        CanCompleteConsultation = 8,
        CanCompleteVirtualConsultation = 9,
        CanEndAndCompleteConsultation = 10,
        CanEndVirtualConsultation = 11,
        CanRejectVirtualConsultation = 12,
        CanRequestChatConsultation = 13,
        CanRequestVirtualConsultation = 14,
        CanStartChatConsultation = 15,
        CanStartProcessingConsultation = 16,
        CanStartVirtualConsultation = 17,
        Client = 18,
        ClientCorsOrigins = 19,
        ClientGrantTypes = 20,
        ClientPostLogoutRedirectURIs = 21,
        ClientRedirectURIs = 22,
        ClientScopes = 23,
        ClientSecrets = 24,
        ClinicNurses = 25,
        ClinicPractitioners = 26,
        ClinicRoles = 27,
        Clinics = 28,
        ConsultationDiagnosis = 29,
        ConsultationDigitalCabinet = 30,
        ConsultationFollowUp = 31,
        ConsultationReferrals = 32,
        ConsultationSickLeave = 33,
        ConsultationSpecialExam = 34,
        ConsultationSymptoms = 35,
        ConsultationTreatments = 36,
        ConsultationVitals = 37,
        EmployeeEmployers = 38,
        Employees = 39,
        EmployeeUser = 40,
        EmployerEmployees = 41,
        EmployerRoles = 42,
        Employers = 43,
        /// <summary>
        /// This ICD10Codes is 44 and is a separate member from FieldType.ICD10Codes (101). The
        /// names match, but the types and numbers differ.
        /// </summary>
        ICD10Codes = 44,
        isPractitioner = 45,
        isSystemAdministrator = 46,
        MedicinePacks = 47,
        MobileScheduledConsultations = 48,
        NewPatientAutoVerify = 49,
        NurseClinics = 50,
        Nurses = 51,
        NurseUser = 52,
        Organisation = 53,
        OrganisationRoles = 54,
        OrganisationUsers = 55,
        Patient = 56,
        PatientActivateAccount = 57,
        PatientAddress = 58,
        PatientConsultations = 59,
        PatientContactDetails = 60,
        PatientDashboard = 61,
        PatientDetails = 62,
        PatientDigitalCabinet = 63,
        PatientFamily = 64,
        PatientFollowUp = 65,
        PatientMedicalAidSchemes = 66,
        PatientMedicalHistory = 67,
        PatientNextOfKin = 68,
        PatientProfile = 69,
        PatientQuestionnaires = 70,
        PatientQuestionnaireMELVIRIO = 71,
        PatientReferrals = 72,
        PatientSendInvitation = 73,
        Permission = 74,
        Practice = 75,
        PracticeConsultationFees = 76,
        PracticeMedicinePacks = 77,
        PracticePatients = 78,
        PracticePractitioners = 79,
        PracticeRoles = 80,
        PracticeUsers = 81,
        PractitionerClinics = 82,
        PractitionerPatients = 83,
        Practitioners = 84,
        PractitionerUser = 85,
        Questionnaires = 86,
        RoleQuestionnaireCategories = 87,
        RoleQuestionnaireGroups = 88,
        User = 89,
        UserAdvanced = 90,
        UserPermissions = 91,
        UserRoles = 92,
        Bookings = 93,
        Dashboard = 94,
        SuperAdmin = 95,
        FollowUps = 96,
        ConsultationWoundcare = 97,
        SignatureTutorial = 98,
        ChronicConditions = 99,
        Lookups = 100,
        SystemMenu = 101,
        PowerBIReports = 102,
        Randomisation = 103,
        BlockMobileAccess = 104,
        LabSpecimans = 105,
        ConsultationBatch = 106,
        ConsultationBatchPatients = 107,
        ConsultationBatchPatientConsultations = 108,
        VMMCAdministrator = 109,
        QAProcessInvoices = 110,
        ConsultationComments = 111,
        UserApps = 112,
        Scheduler = 113,
        MobileScheduler = 114,
        DisablePatients = 115,
        PatientMerging = 116,
        Configurations = 117,
        SchedulerUploadBookings = 118,
        DashboardReports = 119,
        CanUpdatePendingDCXRResult = 120,
        ClinicUsers = 121,
        GroupSession = 122,
        ReassignPatientOrganisation = 123,
        ReassignFacilities = 124,
        ViewOwnHistory = 125,
        ConfigureWounds = 126,
        CreateNewConsultation = 127,
        CreateBookingForClient = 128,
        ConfigureQuestionnaires = 129,
        ConsultationQuestionnaireProjectMaintenance = 130,
        CurrentConsultations = 131,
        CurrentBookings = 132,
        ConsultationBatchMaintenance = 133,
        ConsultationWoundcareProjectMaintenance = 134,
        ConsultationClinicalDocsMaintenance = 135,
        Woundcare_WoundCare = 136,
        WoundcareWoundProgress = 137,
        /// <summary>
        /// ConsultationAdd at 138 is the highest id, so the next appended permission takes 139.
        /// </summary>
        ConsultationAdd = 138
    }

    /// <summary>
    /// Bit flags that combine with |. All (31) is Create|Read|Update|Delete|List, so a new right
    /// needs a new bit and an updated All.
    /// </summary>
    [Flags]
    public enum PermissionRights
    {
        /// <summary>
        /// Rights are tested with a bitwise and. For example, Create|Read is 3, and 3 &amp; Update
        /// is 0, so update is not granted. HasFlag(None) is always true because None is 0.
        /// </summary>
        None = 0,
        Create = 1,
        Read = 2,
        Update = 4,
        Delete = 8,
        List = 16,
        All = 31,
        /// <summary>
        /// Edit is an alias of Update (4). Granting either name grants the same bit, and the two
        /// cannot be told apart.
        /// </summary>
        Edit = Update
    }

    public enum Print
    {
        Prescription = 0,
        SickLetter = 1,
        Referral = 2
    }

    public enum ServiceConnectionStatus
    {
        /// <summary>
        /// Success is 0, so a status left at its default reads as Success.
        /// </summary>
        Success = 0,
        ConnectionFailure = 1,
        InvalidLogin = 2,
        ResponseUnknown = 3,
        ResponseError = 4,
        MethodNotFound = 5,
        Timeout = 6
    }

    /// <summary>
    /// Clinics are filtered with Active = 1 in SQL, so this value must not change.
    /// </summary>
    public enum StatusOptions
    {
        /// <summary>
        /// BookingControl lists clinics with Active = 1 only, so both Unassigned and Disabled
        /// clinics are left out of its picker.
        /// </summary>
        Unassigned = 0,
        Active = 1,
        Disabled = 2
    }

    public enum UpdateAction
    {
        /// <summary>
        /// None is 0, the default. Insert, Update and Delete follow as 1 to 3.
        /// </summary>
        None = 0,
        Insert = 1,
        Update = 2,
        Delete = 3
    }
}
