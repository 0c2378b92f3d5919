/*
 * Holds a consultation type id and a byte TypeId as an immutable pair with value equality, so
 * instances built from the same values compare equal and hash alike.
 */
using System;

namespace DorveLor.Core.PageModels
{
    /// <summary>
    /// Questionnaire categories
    /// </summary>
    internal class QuestionnaireCategories
    {
        /// <summary>
        /// Consultation Type
        /// </summary>
        public Guid ConsultationTypeId { get; }
        /// <summary>
        /// Type in SG (3-ANC ) /(4-INF) / (5-PRE ) 
        /// </summary>
        public byte TypeId { get; }

        public QuestionnaireCategories(Guid consultationTypeId, byte typeId)
        {
            ConsultationTypeId = consultationTypeId;
            TypeId = typeId;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is QuestionnaireCategories questionnaireCategories))
            {
                return false;
            }

            // Both fields must match: the same ConsultationTypeId with TypeId 3 versus 4 is
            // unequal.
            return ConsultationTypeId.Equals(questionnaireCategories.ConsultationTypeId) &&
                TypeId == questionnaireCategories.TypeId;

        }
        public override int GetHashCode()
        {
            // Hashes exactly the fields Equals compares, so equal instances hash equally.
            return HashCode.Combine(ConsultationTypeId, TypeId);
        }
    }
}
