using System;
using System.Collections.Generic;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Holds the category ids and group ids used to exclude items based on dependants.
    /// </summary>
    public class ExcludeBasedOnDependants
    {
        public List<Guid> CategoryIds { get; set; }
        public List<Guid> GroupIds { get; set; }

    }
    /// <summary>
    /// A synced action row for a question group. Its dependants are stored under it by
    /// QuestionnaireGroupActionId.
    /// </summary>
    public class QuestionnaireGroupAction : IGuidPrimaryKey, ISyncTable
    {
        public QuestionnaireGroupAction() { }
        [PrimaryKey]
        public Guid Id { get; set; }

        /// <summary>
        /// give the status of the row where 20 for inactive
        /// <seealso cref="CYVOVAN.Core.Processing.Table.STATUS.INACTIVE"/>
        /// </summary>
        public byte Status { get; set; }

        /// <summary>
        /// Date time stamp of anne update to the row. 
        /// </summary>
        public DateTime Datestamp { get; set; }

        /// <summary>
        /// who has made the updated to the actual row
        /// </summary>
        public string ChangedBy { get; set; }
        public Guid QuestionnaireGroupId { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// ActionType and ActionMethod are byte codes. Their meaning is set outside this class.
        /// </summary>
        public byte ActionType { get; set; }
        public byte ActionMethod { get; set; }
        /// <summary>
        /// Sequence is a double, so a new action can be slotted between two existing ones without
        /// renumbering them.
        /// </summary>
        public double Sequence { get; set; }

        /// <summary>
        /// This will become the method path needed to by reflection
        /// it should be the same as it is now when we process the question manually but can also be used to do custom actions
        /// </summary>
        public string MobileMethod { get; set; }

        public string Name { get; set; }
        /// <summary>
        /// This will be true if created before all the Ids where Guids
        /// In the past we did not make the ID's on the apps or server. In this case we make sure that the sync process
        /// knows that this object still has to be created after it is given a new ID with the official mode ie insert not merge.
        /// </summary>
        public bool ServerCreated { get; set; }

        /// <summary>
        /// CascadeOperation.All makes the with-children reads, inserts and deletes of an action
        /// also reach its dependants.
        /// </summary>
        [OneToMany("QuestionnaireGroupActionId", CascadeOperations = CascadeOperation.All)]
        public List<QuestionnaireDependant> Dependants { get; set; }

    }
}
