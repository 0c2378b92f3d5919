/*
 * Holds string constants grouped in nested classes of the partial Constants class: a custom-data
 * key, colour values, custom sync action names and sync section names. Because they are const,
 * each value is copied into the code that uses it when that code is compiled, so a changed value
 * reaches other assemblies only once they are rebuilt.
 */
using CYVOVAN.Core.Models.Mobile;

namespace DorveLor.Bootstrap.Constants
{
    public partial class Constants
    {
        /// <summary>
        /// Holds a single key whose value is the same text as its field name.
        /// </summary>
        public class CustomData
        {
            public const string DynamicAnsweredPropsList = "DynamicAnsweredPropsList";
        }

        /// <summary>
        /// Colours are kept as text, a '#' followed by hex digits, not as colour objects. Several
        /// pairs share a value: Secondary and Success, Primary and TabBarIconColor, TabBarColor and
        /// NavBarColor, ButtonFrameColor and EntryFrameColor, GrayText and LightPullRefresh,
        /// SelectedTextColor and SelectedEntryTextColor. Each is still its own constant, so
        /// changing one leaves its twin as it was.
        /// </summary>
        public class Colors
        {
            public const string Primary = "#0270C8";
            public const string Secondary = "#7EC242";
            public const string TertiaryBlue = "#00A6D4";
            public const string Warning = "#8DC63F"; 
            public const string Validation = "#c1300c";
            public const string Success = "#7EC242";
            public const string TabBarColor = "#1382BA";
            public const string TabBarIconColor = "#0270C8";

            public const string GrayText = "#aeaeb2";

            public const string SelectedBackColor = "#5730C42";

            public const string SelectedTextColor = "#730C42";

            public const string RedErrorTextColor = "#ac3638";

            public const string NavBarColor = "#1382BA";

            public const string SelectedEntryTextColor = "#730C42";

            public const string QuestionnaireFrameColor = "#f1f1f5";
            public const string ButtonFrameColor = "#f7f7fb";
            public const string EntryFrameColor = "#f7f7fb";
            public const string ConversationBackgroundColor = "#015B92";
            public const string DisabledButton = "#c6d4da";
            public const string TileFrameColor = "#e1e1e8";

            public const string LightPullRefresh = "#aeaeb2";

            public const string TelerikReportsGrey = "#cccccc";

            public const string FingerprintBackground = "#285787";
            public const string FingerprintText = "#8b9ed5";

            public const string InformationClickSubmit = "#0e749e";

            public const string TelerikNoData = "#b6c8cb";

            public const string GenderColor = "#f3f9fd";
            public const string AddressColor = "#f8fbca";
            public const string ContactDetailsColor = "#dbeac0";
            public const string AddNewPersons = "#d9eefa";
        }

        public partial class CustomSyncActions
        {
            /// <summary>
            /// The string values, not the field names, are the keys. The download steps register
            /// their handlers under them and write them into the CustomSyncType of queued
            /// SyncAction rows. Renaming a field keeps the key, while changing a value changes the
            /// key everywhere it is used.
            /// </summary>
            public const string IntegrationTargetSystem = "IntegrationTargetSystem";
            public const string ExternalSystemSource = "ExternalSystemSource";
            /// <summary>
            /// These values use a hyphen where the field names use an underscore, e.g.
            /// LookupValues_Cdl holds LookupValues-Cdl.
            /// </summary>
            public const string LookupValues_Cdl = "LookupValues-Cdl";
            public const string LookupValues_Ari = "LookupValues-Ari";
            public const string LookupValues_home = "LookupValues-home";
            public const string FullConsultation = "FullConsultation";
            public const string EditPatientProfile = "EditPatientProfile";
            public const string OfficePractitionerRooms = "OfficePractitionerRooms";
            public const string AppUsers = "AppUsers";
            public const string AppUsersOffices = "AppUsersOffices";
            public const string Practitioner = "Practitioner";
            public const string Fax = "Fax";
            public const string SignIn = "SignIn";
            public const string PatientConsultations = "PatientConsultations";
            public const string Ipa = "Ipa";
            public const string Patient = "Patient";
            public const string FacilityHcp = "FacilityHcp";
            public const string FacilityProjects = "FacilityProjects";
            public const string LookupValues_Latest = "LookupValues-Latest";
            public const string LookupValues_First = "LookupValues-First";
            public const string ConsultationType = "ConsultationType";
            public const string ScheduledBooking = "ScheduledBooking";
            public const string ScheduledBookingsForUser = "ScheduledBookingsForUser";
            public const string Sla = "Sla";
            public const string Facilities = "Facilities";
            public const string Provider = "Provider";
            public const string LookupValues = "LookupValues";
            public const string Office = "Office";
            public const string OfficeQueues = "OfficeQueues";
            public const string CheckForUpdates = "CheckForUpdates";
            public const string ProfileUpdated = "ProfileUpdated";
        }

        /// <summary>
        /// Some values repeat text found in CustomSyncActions (ExternalSystemSource, LookupValues,
        /// OfficePractitionerRooms). The two classes are separate, so changing a value in one does
        /// not change the other.
        /// </summary>
        public class CustomSyncSections
        {
            public const string ExternalSystemSource = "ExternalSystemSource";
            public const string ProfileSync = "ProfileSync";
            public const string LookupValues = "LookupValues";
            public const string PatientInformation = "PatientInformation";
            public const string OfficePractitionerRooms = "OfficePractitionerRooms";
            public const string UserSetup = "UserSetup";
            public const string GeneralSetup = "GeneralSetup";


        }

    }
}
