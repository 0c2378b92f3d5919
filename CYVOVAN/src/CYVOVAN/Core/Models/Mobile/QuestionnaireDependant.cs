/*
 * Records one questionnaire dependency as a SQLite row keyed by a Guid, pairing a set of
 * Questionnaire ids with a set of Dependant ids, with DependantType, DependantValue and
 * QuestionValue held as text.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class QuestionnaireDependant : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        /// <summary>
        /// Every id on both sides is a nullable Guid, so a row may point at a category, a group, an
        /// item property item or any mix of them, with the unused ones left null.
        /// </summary>
        public Guid? QuestionnaireCategoryId { get; set; }
        public Guid? QuestionnaireGroupId { get; set; }
        public Guid? QuestionnaireItemPropertyItemId { get; set; }
        public byte? DependantGroupNumber { get; set; }
        public Guid? DependantCategoryId { get; set; }
        public Guid? DependantGroupId { get; set; }
        public Guid? DependantItemPropertyItemId { get; set; }
        public string DependantType { get; set; }
        public string DependantValue { get; set; }
        /// <summary>
        /// A plain int, kept apart from the byte DependantGroupNumber and the int DependentGroup,
        /// which are separate columns.
        /// </summary>
        public int QuestionnaireDependantType { get; set; }
        public string QuestionValue { get; set; }
        /// <summary>
        /// A nullable double, so fractional positions such as 1.5 fit between 1 and 2, and a row
        /// may have no position at all.
        /// </summary>
        public double? Sequence { get; set; }
        public bool ServerCreated { get; set; }
        public int DependentGroup { get; set; }
        public Guid? QuestionnaireGroupActionId { get; set; }
    }
}
