namespace Torretec.Interfaces
{
    /// <summary>
    /// The menu a page belongs to. Pages are tagged with one or more of these and the shell shows
    /// the pages whose tags contain the value it switches to. Where the code switches under one
    /// name and tags pages under another for the same menu, the two names share a value.
    /// </summary>
    public enum NavigationItemTypes
    {
        // Home menu; ContinueConsultationsShellItem is what the Home command switches to.
        Home,
        ContinueConsultationsShellItem = Home,

        // Pages shown in the bottom button bar.
        Main,
        ButtonBar = Main,

        // A patient is selected.
        PatientSelected,
        SelectedPatientShellItem = PatientSelected,
        SelectedPatient = PatientSelected,
        MasterDetailPage = PatientSelected,
        Patient = PatientSelected,

        // A new patient: only the patient details page.
        PatientDetailsSelected,
        NavigationPage = PatientDetailsSelected,
        AllPatients = PatientDetailsSelected,

        // A consultation is selected (its details, status, questionnaires and woundcare lists).
        ConsultationSelected,
        ActiveConsultationShellItem = ConsultationSelected,
        DetailsSelected = ConsultationSelected,
        StatusSelected = ConsultationSelected,
        Detail = ConsultationSelected,
        Profile = ConsultationSelected,
        Wounds = ConsultationSelected,
        List = ConsultationSelected,
        // The same menu with the workflow actions of an open or a finished consultation.
        Work = ConsultationSelected,
        WorkCompleted = ConsultationSelected,

        // A consultation batch is selected.
        ParticipantsSelected,
        Project = ParticipantsSelected,

        // A wound or progress record is selected.
        BookingSelected,
        Wound = BookingSelected,
        Progress = BookingSelected,
        ProfileBuilder = BookingSelected,

        // A questionnaire not tied to a consultation: the questionnaire pages, of its category only.
        QuestionnaireCategory,

        ProjectCoordinatorDashboard
    }
}
