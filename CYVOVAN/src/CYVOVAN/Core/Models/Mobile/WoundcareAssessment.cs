/*
 * Records a wound-care assessment as a SQLite row and builds the form that edits it. The
 * assessment shares its Id with a Consultation and reads its progress reports and wounds through
 * read-only one-to-many links. Ignored DTO lists hold in-memory copies. GetControls queries lookup
 * values for the project and returns an ordered list of form controls. Their PropertyName paths
 * start with "CurrentItem.", so they bind to an object that exposes this assessment under that
 * name.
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
using System.Linq;

namespace CYVOVAN.Core.Models.Mobile
{
    [AddInotifyPropertyChangedInterface]
    public class WoundcareAssessment : IGuidPrimaryKey, ISyncTable
    {
        public WoundcareAssessment()
        {
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public DateTime DischargeDate { get; set; }
        /// <summary>
        /// The foreign key is this row's own Id, so the consultation loaded is the one whose
        /// primary key equals the assessment's Id. ReadOnly keeps child-aware saves from writing
        /// it.
        /// </summary>
        [OneToOne("Id", ReadOnly = true)]
        public Consultation Consultation { get; set; }

        public Guid SalesTerritoryId { get; set; }
        public string TerritoryManager { get; set; }
        public string ReferringDr { get; set; }
        public int PrNo { get; set; }
        public bool PatientImplemented { get; set; }
        public string Location { get; set; }
        public Guid? Hospital { get; set; }
        public string Ward { get; set; }

        /// <summary>
        /// Both lists take the rows whose WoundcareAssessmentId equals this Id. Being read-only,
        /// they are loaded with children but never saved or deleted through this row.
        /// </summary>
        [OneToMany("WoundcareAssessmentId", ReadOnly = true)]
        public List<WoundcareProgres> WoundcareProgress { get; set; }
        [Ignore]
        public WoundcareProgres FirstWoundcareProgress { get; set; }
        [OneToMany("WoundcareAssessmentId", ReadOnly = true)]
        public List<WoundcareWound> WoundcareWounds { get; set; }
        public DateTime AssessmentDate { get; set; }
        public string AssessmentDoneBy { get; set; }
        public bool ServerCreated { get; set; }

        [Ignore]
        public List<WoundcareWound> WoundcareWoundDTOs { get; set; }
        [Ignore]
        public List<WoundcareProgres> WoundcareProgressDTOs { get; set; }

        /// <summary>
        /// Builds eleven fresh controls on each call: five in the Details group and six in
        /// Location, all marked required. The two pickers each await one query while the list is
        /// being built, so they reflect the table at call time.
        /// </summary>
        public static async Task<List<TorretecControl>> GetControls(Torretec.Interfaces.IRepoService<SQLite.SQLiteAsyncConnection> _repo,
            List<ExcludedObjectModel> excludedObjects, Guid projectId)
        {
            var medicalAidIdControlId = Guid.NewGuid();

            // Controls appear on the form in this order. Dates are bounded below by 1 January 1900
            // and default to the local time when GetControls runs. Each picker filters LookupValue
            // by projectId and its group constant, then sorts the rows by Sequence in memory and
            // offers each one keyed by LookupId text and shown by Name. Rows with Sequence 2 then
            // 1 appear as 1, 2, and a project with no rows gives an empty picker. Patient
            // Implemented offers "No" and "Yes" as keys for a bool property.
            List<TorretecControl> controls = new List<TorretecControl>()
            {
                new TorretecControl() { ControlType = TorretecControlType.DateTime, Text= "Assessment Date", PropertyName = "CurrentItem.AssessmentDate", IsRequired=true, GroupName="Details", DateSetup = new DateSetup(){ MinValue=new DateTime(1900, 1, 1), DefaultDate = DateTime.Now } },
                new TorretecControl() { ControlType = TorretecControlType.DateTime, Text= "Discharge Date", PropertyName = "CurrentItem.DischargeDate", IsRequired=true, GroupName="Details", DateSetup = new DateSetup(){ MinValue=new DateTime(1900, 1, 1), DefaultDate = DateTime.Now } },
                new TorretecControl() { ControlType = TorretecControlType.Entry, ValueType= TorretecValueType.Int, Text="Pr No", PropertyName = "CurrentItem.PrNo", IsRequired=true, GroupName="Details" },
                new TorretecControl() { ControlType = TorretecControlType.Entry, Text= "Referring Dr", PropertyName = "CurrentItem.ReferringDr", IsRequired=true, GroupName="Details" },
                new TorretecControl() { ControlType = TorretecControlType.Entry, Text="Assessment Done by", PropertyName = "CurrentItem.AssessmentDoneBy", IsRequired=true, GroupName="Details" },
                new TorretecControl()
                {
                    ControlType = TorretecControlType.Picker,
                    Text= "Sales Territory", ValueType=TorretecValueType.Guid,
                    PropertyName = "CurrentItem.SalesTerritoryId",
                    IsRequired=true,
                    GroupName="Location" ,
                    ControlLookups= (await _repo.Database.Table<LookupValue>().Where(z => z.ProjectId == projectId && z.LookupValueGroupId == Repository.Constants.LookupValueGroupTypes.SALES_TERRITORIES)
                    .ToListAsync()).OrderBy(o => o.Sequence).Select(o => new ControlLookup(o.LookupId.ToString(), o.Name)).ToList()
                },
                new TorretecControl() { ControlType = TorretecControlType.Entry, Text= "Territory Manager", PropertyName = "CurrentItem.TerritoryManager", IsRequired=true, GroupName="Location" },
                new TorretecControl() { ControlType = TorretecControlType.RadioButtons, ControlLookups= new List<ControlLookup>() {new ControlLookup("No", "No"), new ControlLookup("Yes", "Yes") }, Text= "Patient Implemented", PropertyName = "CurrentItem.PatientImplemented", IsRequired=true, GroupName="Location" },
                new TorretecControl() { ControlType = TorretecControlType.Entry,  Text= "Location", PropertyName = "CurrentItem.Location", IsRequired=true, GroupName="Location" },
                new TorretecControl()
                {
                    ControlType = TorretecControlType.Picker,
                    Text= "Hospital", ValueType=TorretecValueType.Guid,
                    PropertyName = "CurrentItem.Hospital",
                    IsRequired=true,
                    GroupName="Location" ,
                    ControlLookups= (await _repo.Database.Table<LookupValue>().Where(z => z.ProjectId == projectId && z.LookupValueGroupId == Repository.Constants.LookupValueGroupTypes.HOSPITALS)
                    .ToListAsync()).OrderBy(o => o.Sequence).Select(o => new ControlLookup(o.LookupId.ToString(), o.Name)).ToList()
                },
                new TorretecControl() { ControlType = TorretecControlType.Entry,  Text= "Ward", PropertyName = "CurrentItem.Ward", IsRequired=true, GroupName="Location" }
            };

            // The list is new on each call, so a caller can change it without affecting later
            // calls.
            return controls;
        }
    }
}
