/*
 * Records one wound-care progress report as a SQLite row, linked to its assessment by
 * WoundcareAssessmentId. Its per-wound entries are read through a read-only one-to-many link.
 * GetControls builds the report's form, choosing between a full layout bound to "CurrentItem" and
 * a shorter layout under any other path prefix. WoundIds and the DTO list live only in memory, and
 * the static WoundsControlId gives the wounds selector one id for the whole run.
 */
using CYVOVAN.Core.Models.Mobile;
using Torretec.Interfaces;
using System;
using System.Collections.Generic;
using SQLiteNetExtensions.Attributes;
using SQLite;
using System.ComponentModel;
using Torretec.Common.FormBuilder.Models;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace CYVOVAN.Core.Models.Mobile
{
    [AddInotifyPropertyChangedInterface]
    public class WoundcareProgres : IGuidPrimaryKey, ISyncTable
    {
        public WoundcareProgres()
        {
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        /// <summary>
        /// WoundcareAssessment.WoundcareProgress uses this key to load every report whose value
        /// here equals the assessment's Id.
        /// </summary>
        public Guid WoundcareAssessmentId { get; set; }
        public string GeneralHealth { get; set; }
        public string HomeEnvironment { get; set; }
        public string Mobility { get; set; }
        public string NutritionalStatus { get; set; }
        public string TreatmentPlanDescription { get; set; }
        public string Medication { get; set; }
        public string ProgressMade { get; set; }
        public DateTime AssessmentDate { get; set; }
        public string AssessmentDoneBy { get; set; }
        public bool ServerCreated { get; set; }

        /// <summary>
        /// Matches WoundcareWoundProgres rows on their WoundcareProgressId. Because the link is
        /// read-only, saving this report with children leaves those rows untouched.
        /// </summary>
        [OneToMany("WoundcareProgressId", ReadOnly = true)]
        public List<WoundcareWoundProgres> WoundcareWoundProgress { get; set; }

        /// <summary>
        /// This is static, so it is generated once when the type is first used and then shared by
        /// every report and every GetControls call.
        /// </summary>
        [Ignore]
        public static Guid WoundsControlId { get; set; } = Guid.NewGuid();
        /// <summary>
        /// This is the target of the wounds MultiSelect path ".WoundIds". Being an observable
        /// collection, it raises change events when ids are added or removed.
        /// </summary>
        [Ignore]
        public ObservableCollection<Guid> WoundIds { get; set; }
        [Ignore]
        public List<WoundcareWoundProgres> WoundcareWoundProgressDTOs { get; set; }

        /// <summary>
        /// With the default "CurrentItem" it returns ten controls: done-by and date first with no
        /// group, then seven Assessment text areas, then the wounds selector. Any other prefix,
        /// such as "Report", gives only the six text areas, bound as "Report.GeneralHealth" through
        /// "Report.Medication".
        /// </summary>
        public static async Task<List<TorretecControl>> GetControls(Torretec.Interfaces.IRepoService<SQLite.SQLiteAsyncConnection> _repo,
            List<ExcludedObjectModel> excludedObjects, Guid projectId, string propertyName = "CurrentItem")
        {
            List<TorretecControl> controls = new List<TorretecControl>();

            // This is an exact, case-sensitive comparison, so "currentitem" gets the short layout.
            if (propertyName == "CurrentItem")
            {
                controls.Add(new TorretecControl() { ControlType = TorretecControlType.Entry, Text = "Assessment Done by", PropertyName = propertyName + ".AssessmentDoneBy", IsRequired = true });
                controls.Add(new TorretecControl() { ControlType = TorretecControlType.DateTime, Text = "Assessment Date", PropertyName = propertyName + ".AssessmentDate", IsRequired = true, DateSetup = new DateSetup() { MinValue = new DateTime(1900, 1, 1), DefaultDate = DateTime.Now } });
            }
            controls.Add(new TorretecControl() { ControlType = TorretecControlType.TextArea, Text = "General Health", PropertyName = propertyName + ".GeneralHealth", IsRequired = true, GroupName = "Assessment" });
            controls.Add(new TorretecControl() { ControlType = TorretecControlType.TextArea, Text = "Home Environment", PropertyName = propertyName + ".HomeEnvironment", IsRequired = true, GroupName = "Assessment" });
            controls.Add(new TorretecControl() { ControlType = TorretecControlType.TextArea, Text = "Mobility", PropertyName = propertyName + ".Mobility", IsRequired = true, GroupName = "Assessment" });
            controls.Add(new TorretecControl() { ControlType = TorretecControlType.TextArea, Text = "Nutritional Status", PropertyName = propertyName + ".NutritionalStatus", IsRequired = true, GroupName = "Assessment" });
            controls.Add(new TorretecControl() { ControlType = TorretecControlType.TextArea, Text = "Treatment Plan Description", PropertyName = propertyName + ".TreatmentPlanDescription", IsRequired = true, GroupName = "Assessment" });
            controls.Add(new TorretecControl() { ControlType = TorretecControlType.TextArea, Text = "Medication", PropertyName = propertyName + ".Medication", IsRequired = true, GroupName = "Assessment" });
            if (propertyName == "CurrentItem")
            {
                controls.Add(new TorretecControl() { ControlType = TorretecControlType.TextArea, Text = "Progress Made", PropertyName = propertyName + ".ProgressMade", IsRequired = true, GroupName = "Assessment" });
                // The wound choices start empty. WoundsControlId gives this control the same id on
                // every call within a run.
                controls.Add(new TorretecControl() { ControlType = TorretecControlType.MultiSelect, ControlId = WoundsControlId, ControlLookups = new List<ControlLookup>(), Text = "Wounds included in this progress report", PropertyName = propertyName + ".WoundIds", IsRequired = true, GroupName = "Assessment" });
            }

            return controls;
        }

        /// <summary>
        /// The wound and location the progress is tracked under, its notes and summary, and the
        /// context it was captured in ("DischargeNotes", "FollowUpCall").
        /// </summary>
        public Guid WoundcareWoundId { get; set; }
        public Guid WoundcareLocationId { get; set; }
        /// <summary>
        /// These are nullable, so a yes/no answer can stay unset, which is distinct from false.
        /// </summary>
        public bool? TreatmentComplete { get; set; }
        public string Notes { get; set; }
        public string Summary { get; set; }
        public string AppContext { get; set; }
        public bool? PatientChangeInDressingAvailability { get; set; }
        public bool? PatientAvailable { get; set; }
        public bool? Cemented { get; set; }
        public bool? CementLeftBehind { get; set; }
    }
}
