/*
 * Describes a consultation type as a SQLite row with its display settings. It owns seven child
 * collections, each joined by the child's ConsultationTypeId and read, inserted and deleted with
 * the parent by the extension library's cascade calls. Three further members, two lookup groups
 * and the element settings, live only in memory. ConsultationTypeId on this class is its own
 * nullable column; the OneToMany attributes refer to the property of that name on the child
 * classes.
 */
using Torretec.Interfaces;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationType : IGuidPrimaryKey, ISyncTable
    {
        public ConsultationType()
        {
        }

        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Sequence is a byte, so ordering values run from 0 to 255, and SequenceOT below has the
        /// same range.
        /// </summary>
        public byte Sequence { get; set; }
        public bool? Selected { get; set; }
        public string MobileNavIcon { get; set; }
        public string GroupLabel { get; set; }
        public bool ServerCreated { get; set; }
        public int? StatusTypeId { get; set; }
        public Guid? ProjectId { get; set; }
        public Guid? ConsultationTypeId { get; set; }

        /// <summary>
        /// Lookup group whose values cascade from consultation types; not stored.
        /// </summary>
        [SQLite.Ignore]
        public QuestionnaireLookupGroup QuestionnaireGroupLookupType { get; set; }

        /// <summary>
        /// Order of the type in the OT view.
        /// </summary>
        public byte SequenceOT { get; set; }

        /// <summary>
        /// As downloaded from api/ConsultationType/Id: its lookup category with values and its element
        /// settings, stored in their own tables.
        /// </summary>
        [SQLite.Ignore]
        public QuestionnaireLookupGroup QuestionnaireCategory { get; set; }
        /// <summary>
        /// Ignored like the category above, so element settings written to their own table have to
        /// be saved there separately, and they are null here after a read.
        /// </summary>
        [SQLite.Ignore]
        public List<ElementSetting> ElementSettings { get; set; }

        /// <summary>
        /// Like every child list below, this is null until the row is read with children. Plain
        /// SQLite-net reads leave it unfilled, and only cascade inserts write it.
        /// </summary>
        [OneToMany("ConsultationTypeId", CascadeOperations = CascadeOperation.All)]
        public List<AppConsultationType> AppConsultationTypes { get; set; }

        [OneToMany("ConsultationTypeId", CascadeOperations = CascadeOperation.All)]
        public List<ConsultationTypeQuestionnaireCategory> ConsultationTypeQuestionnaireCategories { get; set; }

        [OneToMany("ConsultationTypeId", CascadeOperations = CascadeOperation.All)]
        public List<ConsultationTypeQuestionnaireGroup> ConsultationTypeQuestionnaireGroups { get; set; }

        [OneToMany("ConsultationTypeId", CascadeOperations = CascadeOperation.All)]
        public List<ConsultationTypeWorkflow> ConsultationTypeWorkflows { get; set; }

        [OneToMany("ConsultationTypeId", CascadeOperations = CascadeOperation.All)]
        public List<RoleConsultationType> RoleConsultationTypes { get; set; }
         
        [OneToMany("ConsultationTypeId", CascadeOperations = CascadeOperation.All)]
        public List<ConsultationTypePaymentMethod> ConsultationTypePaymentMethods { get; set; }

        [OneToMany("ConsultationTypeId", CascadeOperations = CascadeOperation.All)]
        public List<ConsultationTypeGeoLocation> ConsultationTypeGeoLocations { get; set; }

    }
}
