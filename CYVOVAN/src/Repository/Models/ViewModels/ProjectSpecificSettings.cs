/*
 * Applies per-app configuration to a set of process-wide static settings: display flags, text and
 * URL values, colour strings, data-retention day counts and options for creating modality
 * patients. LoadSettings reads the single app-settings answer group for a given app from the local
 * SQLite database and overwrites only the settings that group actually contains. Each setting is
 * checked with HasSetting before it is read, so a setting with no answer keeps whatever value it
 * already had, whether that is a default or an earlier load. ResetDefaults puts a subset of the
 * values back to their starting state between loads.
 */
using CYVOVAN.Core.Models.Mobile;
using Torretec.Interfaces;
using Repository;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Repository.Models.ViewModels
{
    /// <summary>
    /// Every member is static, so one set of values is shared by the whole process and stays in
    /// force until ResetDefaults or another LoadSettings call overwrites it.
    /// </summary>
    public class ProjectSpecificSettings
    {
        /// <summary>
        /// Null until a loaded answer supplies text; it stays null if that answer carries no string
        /// value.
        /// </summary>
        public static string PatientDisplayName { get; set; } = null;
        /// <summary>
        /// Each Hide/flag setting here starts false and becomes true only when a loaded answer has
        /// a BitValue of true; a null BitValue is read as false.
        /// </summary>
        public static bool HidePaymentOptionsMainMenu { get; set; } = false;
        public static bool HideQRCodeHomePage { get; set; } = false;
        public static bool HideQRCodeSPHomePage { get; set; } = false;
        public static bool HidePaymentMethods { get; set; } = false;
        public static bool HideTutorial { get; set; } = false;
        public static bool HidePrivacyPolicyHomePage { get; set; } = false;
        public static bool HidePrivacyPolicy { get; set; } = false;
        public static bool HideHistory { get; set; } = false;
        public static bool DownloadNappiCodes { get; set; } = false;
        public static bool HideSettingsHomePage { get; set; } = false;
        /// <summary>
        /// Null unless an app-settings answer supplies it; ResetDefaults clears it back to null.
        /// </summary>
        public static string EducationArticlesUrl { get; set; } = null;
        /// <summary>
        /// ResetDefaults restores this same default text, but a loaded answer replaces it as-is, so
        /// an answer without a string value leaves the title null.
        /// </summary>
        public static string EducationArticlesTitle { get; set; } = "Educational Articles";
        public static string EmergencyNumber { get; set; } = null;
        public static string ProfileOptionsGroupName { get; set; } = "Profile Options";

        /// <summary>
        /// ResetDefaults writes this same address back, so both places must change together to keep
        /// the default consistent.
        /// </summary>
        public static string PrivacyPolicyUrl { get; set; } = "https://api.vendor.example/legal/privacy-policy.html";

        /// <summary>
        /// Colour values are hex strings; a loaded answer replaces them with its text unchanged and
        /// unvalidated, and ResetDefaults does not restore them, so they keep the last loaded
        /// values.
        /// </summary>
        public static string PrimaryBlue { get; set; } = "#434343";
        public static string SecondaryBlue { get; set; } = "#2a2929";
        public static string TertiaryBlue { get; set; } = "#2a2929";
        public static string BackgroundColor { get; set; } = "#F4F6FA";
        public static string PrimaryColor { get; set; } = "#1f78b1";
        public static string AccentColor { get; set; } = "#1f78b1";
        public static string LabelLinkColor { get; set; } = "#3c4146";
        public static string GroupHeaderColor { get; set; } = "#1f78b1";
        public static string SubGroupColor { get; set; } = "#a9d3fc";

        /// <summary>
        /// Null unless loaded; ResetDefaults sets it back to null.
        /// </summary>
        public static string TermsOfUseUrl { get; set; } = null;

        /// <summary>
        /// Set only by LoadSettings and not touched by ResetDefaults.
        /// </summary>
        public static string IconUrl { get; set; } = null;

        /// <summary>
        /// When a load sets this to true, LoadSettings also stores a persistent device preference.
        /// </summary>
        public static bool UseLocalModalityApi { get; set; } = false;

        /// <summary>
        /// When the stored answer exists but has no float value, LoadSettings falls back to this
        /// same 43, so the initial value and the fallback agree; ResetDefaults does not restore it.
        /// </summary>
        public static double ClearDataOlderThanDays { get; set; } = 43;
        /// <summary>
        /// Loaded the same way as the day count above, with 3 as the fallback for an answer lacking
        /// a float value.
        /// </summary>
        public static double ClearCompletedDataOlderThanDays { get; set; } = 3;
        /// <summary>
        /// No initializer, so it starts false, yet ResetDefaults sets it to true; a loaded answer
        /// with a null BitValue makes it false.
        /// </summary>
        public static bool ScanQRCode { get; set; }
        public static bool ScanBarcode { get; set; } = false;
        /// <summary>
        /// These three are nullable and, unlike the other flags, are assigned without a false
        /// fallback: null means either no answer was loaded or the answer had no bit value.
        /// </summary>
        public static bool? CreateModalityPatientTT { get; set; }
        public static bool? DisableNAtickbox { get; set; }
        public static bool? CreateModalityPatientNdoh { get; set; }

        /// <summary>
        /// Patient info based on App config
        /// </summary>
        public static bool PatientFacilityEnabled { get; set; } = false;
        /// <summary>
        /// Starts false and is set from a loaded bit answer, where null is read as false;
        /// ResetDefaults sets it back to false.
        /// </summary>
        public static bool AllowSaveWithoutAllCompulsory { get; set; } = false;

        /// <summary>
        /// Restores the flags, text and URL values to their initial values before another app's
        /// settings are loaded. Colours, the icon URL, the day counts, the local-API flag and the
        /// three nullable modality flags are left as they are.
        /// </summary>
        public static void ResetDefaults()
        {
            PatientDisplayName = null;
            ScanBarcode = false;
            PatientFacilityEnabled = false;
            AllowSaveWithoutAllCompulsory = false;
            HidePaymentOptionsMainMenu = false;
            HideQRCodeHomePage = false;
            HideQRCodeSPHomePage = false;
            HidePaymentMethods = false;
            HideTutorial = false;
            HidePrivacyPolicyHomePage = false;
            HidePrivacyPolicy = false;
            HideHistory = false;
            DownloadNappiCodes = false;
            HideSettingsHomePage = false;
            EducationArticlesUrl = null;
            EducationArticlesTitle = "Educational Articles"; ;
            EmergencyNumber = null;
            ProfileOptionsGroupName = "Profile Options";
            PrivacyPolicyUrl = "https://api.vendor.example/legal/privacy-policy.html";
            TermsOfUseUrl = null;
            // After a reset QR scanning is on, even though the property starts out false; it stays
            // true unless a later load finds a ScanQRCode answer.
            ScanQRCode = true;
        }

        /// <summary>
        /// Loads one app's settings and applies them in place. The answer rows for the setting
        /// items must come back with the group, which is why the query uses the with-children read.
        /// If no group matches, the call returns without changing anything. Settings the group does
        /// not mention are also left untouched, so calling ResetDefaults first gives a clean
        /// baseline.
        /// </summary>
        public static async Task LoadSettings(IRepoService<SQLiteAsyncConnection> _repo, Guid? appId)
        {
            // Filters on both the app-settings questionnaire group and the app id; if several
            // groups match, only the first one returned is used.
            var settings = (await _repo.Database.GetAllWithChildrenAsync<QuestionnaireGroupAnswer>(d => d.QuestionnaireGroupId == Constants.Questionnaires.AppSettings && d.AppId == appId)).FirstOrDefault();

            // A missing group is not an error: every static keeps its current value.
            if (settings != null)
            {
                // Each block follows the same pattern: HasSetting confirms an answer for the item
                // exists, then the first matching answer is read. For example, a ScanBarcode
                // answer with BitValue null passes the check, the null-conditional yields null,
                // and ?? false stores false. If the item is absent, the assignment is skipped
                // entirely. When the same item appears more than once, the first match wins.
                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.NappiCodeDownloadEnabled))
                    DownloadNappiCodes = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.NappiCodeDownloadEnabled).FirstOrDefault()?.BitValue ?? false;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.ScanBarcode))
                    ScanBarcode = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.ScanBarcode).FirstOrDefault()?.BitValue ?? false;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.PatientFacilityEnabled))
                    PatientFacilityEnabled = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.PatientFacilityEnabled).FirstOrDefault()?.BitValue ?? false;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.AllowSaveWithoutAllCompulsory))
                    AllowSaveWithoutAllCompulsory = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.AllowSaveWithoutAllCompulsory).FirstOrDefault()?.BitValue ?? false;

                // String settings take StringValue directly with no fallback, so an answer that
                // exists but has no text sets the property to null.
                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.PatientDisplayName))
                    PatientDisplayName = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.PatientDisplayName).FirstOrDefault()?.StringValue;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.HidePaymentOptionsMainMenu))
                    HidePaymentOptionsMainMenu = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.HidePaymentOptionsMainMenu).FirstOrDefault()?.BitValue ?? false;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.HideQRCodeHomePage))
                    HideQRCodeHomePage = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.HideQRCodeHomePage).FirstOrDefault()?.BitValue ?? false;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.HideQRCodeSPHomePage))
                    HideQRCodeSPHomePage = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.HideQRCodeSPHomePage).FirstOrDefault()?.BitValue ?? false;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.HidePaymentMethods))
                    HidePaymentMethods = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.HidePaymentMethods).FirstOrDefault()?.BitValue ?? false;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.HideTutorial))
                    HideTutorial = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.HideTutorial).FirstOrDefault()?.BitValue ?? false;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.HidePrivacyPolicy))
                    HidePrivacyPolicy = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.HidePrivacyPolicy).FirstOrDefault()?.BitValue ?? false;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.HideSettingsHomePage))
                    HideSettingsHomePage = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.HideSettingsHomePage).FirstOrDefault()?.BitValue ?? false;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.HidePrivacyPolicyHomePage))
                    HidePrivacyPolicyHomePage = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.HidePrivacyPolicyHomePage).FirstOrDefault()?.BitValue ?? false;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.EmergencyNumber))
                    EmergencyNumber = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.EmergencyNumber).FirstOrDefault()?.StringValue;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.HideHistory))
                    HideHistory = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.HideHistory).FirstOrDefault()?.BitValue ?? false;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.EducationArticlesUrl))
                    EducationArticlesUrl = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.EducationArticlesUrl).FirstOrDefault()?.StringValue;

                // Unlike the default, the title can end up null here when the answer has no string
                // value.
                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.EducationArticlesTitle))
                EducationArticlesTitle = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.EducationArticlesTitle).FirstOrDefault()?.StringValue;

                // Each colour is replaced only when the group has an answer for it; the hex
                // default remains otherwise.
                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.PrimaryBlue))
                    PrimaryBlue = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.PrimaryBlue).FirstOrDefault()?.StringValue;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.SecondaryBlue))
                    SecondaryBlue = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.SecondaryBlue).FirstOrDefault()?.StringValue;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.TertiaryBlue))
                    TertiaryBlue = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.TertiaryBlue).FirstOrDefault()?.StringValue;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.BackgroundColor))
                    BackgroundColor = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.BackgroundColor).FirstOrDefault()?.StringValue;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.PrimaryColor))
                    PrimaryColor = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.PrimaryColor).FirstOrDefault()?.StringValue;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.AccentColor))
                    AccentColor = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.AccentColor).FirstOrDefault()?.StringValue;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.LabelLinkColor))
                    LabelLinkColor = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.LabelLinkColor).FirstOrDefault()?.StringValue;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.GroupHeaderColor))
                    GroupHeaderColor = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.GroupHeaderColor).FirstOrDefault()?.StringValue;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.SubGroupColor))
                    SubGroupColor = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.SubGroupColor).FirstOrDefault()?.StringValue;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.IconUrl))
                    IconUrl = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.IconUrl).FirstOrDefault()?.StringValue;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.PrivacyPolicyUrl))
                    PrivacyPolicyUrl = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.PrivacyPolicyUrl).FirstOrDefault()?.StringValue;

                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.TermsOfUseUrl))
                    TermsOfUseUrl = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.TermsOfUseUrl).FirstOrDefault()?.StringValue;

                // A ScanQRCode answer with a null BitValue gives false here, even though
                // ResetDefaults would have left it true.
                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.ScanQRCode))
                    ScanQRCode = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.ScanQRCode).FirstOrDefault()?.BitValue ?? false;

                // Example: an answer present with FloatValue 10 sets 10 days; present with
                // FloatValue null sets 43; absent keeps the current value.
                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.ClearDataOlderThanDays))
                    ClearDataOlderThanDays = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.ClearDataOlderThanDays).FirstOrDefault()?.FloatValue ?? 43;

                // No ?? fallback here, so a null BitValue is stored as null rather than false.
                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.CreateModalityPatientTT))
                    CreateModalityPatientTT = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.CreateModalityPatientTT).FirstOrDefault()?.BitValue;

                // Same pattern as the other day count, with 3 as the fallback when FloatValue is
                // null.
                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.ClearCompletedDataOlderThanDays))
                    ClearCompletedDataOlderThanDays = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.ClearCompletedDataOlderThanDays).FirstOrDefault()?.FloatValue ?? 3d;

                // Nullable like the other modality flags, so a missing bit value is kept as null.
                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.DisableNAtickbox))
                    DisableNAtickbox = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.DisableNAtickbox).FirstOrDefault()?.BitValue;

                // Assigned before the preference check below, so that check sees the value just
                // loaded.
                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.UseLocalModalityApi))
                    UseLocalModalityApi = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.UseLocalModalityApi).FirstOrDefault()?.BitValue ?? false;

                // The preference is written only when the flag is true; a false value leaves
                // whatever preference was stored earlier in place.
                if (UseLocalModalityApi)
                    Preferences.Set("EnableLocalApi", true);

                // Nullable; a null BitValue is kept as null, as with CreateModalityPatientTT.
                if (HasSetting(settings.QuestionnaireItemPropertyItemAnswers, Constants.ProjectAppSettings.CreateModalityPatientNDOH))
                    CreateModalityPatientNdoh = settings.QuestionnaireItemPropertyItemAnswers.Where(a => a.QuestionnaireItemPropertyItemId == Constants.ProjectAppSettings.CreateModalityPatientNDOH).FirstOrDefault()?.BitValue;
            }
        }

        /// <summary>
        /// Returns true when at least one answer in the list belongs to the given setting item, so
        /// an empty list gives false for every setting. The list itself must not be null, because
        /// Any throws on a null source.
        /// </summary>
        public static bool HasSetting(List<QuestionnaireItemPropertyItemAnswer> questionnaireItemPropertyItemAnswers, Guid settingId)
        {
            return questionnaireItemPropertyItemAnswers.Any(a => a.QuestionnaireItemPropertyItemId == settingId);
        }
    }
}
