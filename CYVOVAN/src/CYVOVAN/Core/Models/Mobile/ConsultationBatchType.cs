/*
 * Describes a kind of consultation batch as a SQLite row and owns five child collections:
 * questionnaire categories, questionnaire groups, roles, apps and QA processes. Each child row
 * stores this type's Id in its own ConsultationBatchTypeId property, which the OneToMany
 * attributes name as the join key.
 */
using CYVOVAN.Core.Models.Mobile;
using Torretec.Interfaces;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationBatchType : IGuidPrimaryKey, ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }

        public DateTime Datestamp { get; set; }

        public string ChangedBy { get; set; }

        public string Name { get; set; }

        public string Abbreviation { get; set; }

        public byte? TypeId { get; set; }

        public bool DeleteNote { get; set; }

        public bool ServerCreated { get; set; }

        /// <summary>
        /// CascadeOperation.All makes the extension library's WithChildren calls read, insert and
        /// delete these children along with the parent. Plain SQLite-net calls leave every list
        /// untouched, and it is null until filled.
        /// </summary>
        [OneToMany("ConsultationBatchTypeId", CascadeOperations = CascadeOperation.All)]
        public List<ConsultationBatchTypeQuestionnaireCategory> ConsultationBatchTypeQuestionnaireCategories { get; set; }

        [OneToMany("ConsultationBatchTypeId", CascadeOperations = CascadeOperation.All)]
        public List<ConsultationBatchTypeQuestionnaireGroup> ConsultationBatchTypeQuestionnaireGroups { get; set; }

        [OneToMany("ConsultationBatchTypeId", CascadeOperations = CascadeOperation.All)]
        public List<RoleConsultationBatchType> RoleConsultationBatchTypes { get; set; }

        [OneToMany("ConsultationBatchTypeId", CascadeOperations = CascadeOperation.All)]
        public List<AppConsultationBatchType> AppConsultationBatchTypes { get; set; }

        [OneToMany("ConsultationBatchTypeId", CascadeOperations = CascadeOperation.All)]
        public List<ConsultationBatchTypeQAProcess> ConsultationBatchTypeQAProcesses { get; set; }

    }
}
