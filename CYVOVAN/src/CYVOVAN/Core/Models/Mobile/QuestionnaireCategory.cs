/*
 * Maps a questionnaire category row whose groups, dependants and app links sit in child tables
 * that point back through a QuestionnaireCategoryId column. SQLiteNetExtensions uses that foreign
 * key to fill the three lists.
 */
namespace CYVOVAN.Core.Models.Mobile
{
    using SQLiteNetExtensions.Attributes;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.XPath;
    using Torretec.Interfaces;
    using SQLite;

    public class QuestionnaireCategory : IGuidPrimaryKey, ISyncTable
    {
        /// <summary>
        /// CascadeOperation.All lets the extension's recursive read, write and delete calls reach
        /// these child rows; plain SQLite calls leave the lists untouched.
        /// </summary>
        [OneToMany("QuestionnaireCategoryId", CascadeOperations = CascadeOperation.All)]
        public List<QuestionnaireGroup> QuestionnaireGroups { get; set; }
        [OneToMany("QuestionnaireCategoryId", CascadeOperations = CascadeOperation.All)]
        public List<QuestionnaireDependant> QuestionnaireDependants { get; set; }
        [OneToMany("QuestionnaireCategoryId", CascadeOperations = CascadeOperation.All)]
        public List<AppQuestionnaireCategory> AppQuestionnaireCategories { get; set; }

        /// <summary>
        /// Not stored and not cascaded, so it stays null after a load unless code sets it.
        /// </summary>
        [Ignore]
        public List<ConsultationType> ConsultationTypes { get; set; }

        public QuestionnaireCategory()
        {
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public string Name { get; set; }
        public double Sequence { get; set; }
        public byte TypeId { get; set; }
        public string MobileGroupHeader { get; set; }
        /// <summary>
        /// Formatted (markup) title of the category.
        /// </summary>
        public string RichText { get; set; }
        public bool ServerCreated { get; set; }
    }
}
