using System;
using System.Collections.Generic;

namespace Repository.Models
{
    /// <summary>
    /// JSON setting that links a question to the questionnaire items it takes answers from.
    /// </summary>
    public class LinkedAnswersModel
    {
        public List<LinkedQuestionnaireItemPropertyItem> RelatedQuestionnaireItemPropertyItems { get; set; }
        public List<LinkedQuestionnaireItemPropertyItem> ReferencedQuestionnaireItemPropertyItems { get; set; }
    }

    public class LinkedQuestionnaireItemPropertyItem
    {
        public Guid Id { get; set; }
        public double Sequence { get; set; }
        public Guid LinkedId { get; set; }
    }
}
