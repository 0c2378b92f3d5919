using System;
using System.Collections.Generic;

namespace DorveLor.Core.PageModels
{
    /// <summary>
    /// A multi instance group with an id (i.e household member screening questions group that has a name question for each instance)
    /// </summary>
    public class MultiInstanceGroupWithIdentifier
    {
        /// <summary>
        /// ID
        /// </summary>
        public Guid Id { get; }
        /// <summary>
        /// Questionnaire group ID
        /// </summary>
        public Guid QuestionnaireGroupId { get; }
        /// <summary>
        /// Questionnaire lookup group ID
        /// </summary>
        public Guid? QuestionnaireLookupGroupId { get; }
        /// <summary>
        /// Questionnaire item property item id
        /// </summary>
        public Guid QuestionnaireItemPropertyItemId { get; }
        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Value
        /// </summary>
        public string Value { get; }
        /// <summary>
        /// The identifier question's answer options; the answer's Value may name one of them by its property item id.
        /// </summary>
        public List<QuestionnaireResponseOption> QuestionnaireResponseOptions { get; } = new List<QuestionnaireResponseOption>();

        /// <summary>
        /// a multi instance group with an id (i.e household member screening questions group that has a name question for each instance)
        /// </summary>
        /// <param name="id"></param>
        /// <param name="questionnaireGroupId"></param>
        /// <param name="questionnaireLookupGroupId"></param>
        /// <param name="questionnaireItemPropertyItemId"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public MultiInstanceGroupWithIdentifier(Guid id, Guid questionnaireGroupId, Guid? questionnaireLookupGroupId, Guid questionnaireItemPropertyItemId, string name, string value)
        {
            Id = id;
            QuestionnaireGroupId = questionnaireGroupId;
            QuestionnaireLookupGroupId = questionnaireLookupGroupId;
            QuestionnaireItemPropertyItemId = questionnaireItemPropertyItemId;
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Two groups are equal only when all six fields match, so the same group with a different
        /// Name or Value counts as a separate entry in a set or dictionary.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is MultiInstanceGroupWithIdentifier multiInstanceGroupWithIdentifier))
            {
                return false;
            }

            // EqualityComparer<Guid?> treats two null lookup group ids as equal and null versus a
            // set id as unequal.
            return Id.Equals(multiInstanceGroupWithIdentifier.Id) &&
                QuestionnaireGroupId.Equals(multiInstanceGroupWithIdentifier.QuestionnaireGroupId) &&
                EqualityComparer<Guid?>.Default.Equals(QuestionnaireLookupGroupId, multiInstanceGroupWithIdentifier.QuestionnaireLookupGroupId) &&
                QuestionnaireItemPropertyItemId.Equals(multiInstanceGroupWithIdentifier.QuestionnaireItemPropertyItemId) &&
                Name == multiInstanceGroupWithIdentifier.Name &&
                Value == multiInstanceGroupWithIdentifier.Value;
        }
        /// <summary>
        /// Hashes the same six fields that Equals compares; add or remove a field in both places
        /// together. HashCode.Combine accepts null Name, Value or lookup id.
        /// </summary>
        public override int GetHashCode()
        {
            // The result differs between process runs, so never store it or send it elsewhere.
            return HashCode.Combine(Id, QuestionnaireGroupId, QuestionnaireLookupGroupId, QuestionnaireItemPropertyItemId, Name, Value);
        }
    }
}
