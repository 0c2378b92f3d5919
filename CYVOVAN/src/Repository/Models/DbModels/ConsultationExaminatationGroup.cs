/*
 * Stored as a SQLite row keyed by Id that links one consultation to one examination group by their
 * ids.
 */
using System;

using Torretec.Interfaces;
using SQLite;

namespace Repository.Models.DbModels
{
    public class ConsultationExaminatationGroup : IGuidPrimaryKey, ISyncTable
    {
        #region Public Properties
        [PrimaryKey]
        public Guid Id { get; set; }

        public Guid ConsultationId { get; set; }

        public bool ServerCreated { get; set; }

        public Guid ExaminationGroupId { get; set; }
        #endregion
    }
}
