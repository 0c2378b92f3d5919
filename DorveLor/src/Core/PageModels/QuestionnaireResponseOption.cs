using System;

namespace DorveLor.Core.PageModels
{
    /// <summary>
    /// One answer option of a question: the option's property item and the text shown for it.
    /// </summary>
    public class QuestionnaireResponseOption
    {
        public Guid QuestionnaireItemPropertyItemId { get; set; }

        public string Label { get; set; }
    }
}
