using CYVOVAN.Core.Models.Mobile;
using System;

namespace Repository.Models.ViewModels
{
    /// <summary>
    /// A questionnaire group shown on its own under a category header; ButtonText is the group's
    /// mobile header or name.
    /// </summary>
    public class SeperateQuestionnaireCategories
    {
        public SeperateQuestionnaireCategories(string mobileGroupHeader, string mobileGroupHeader2, double sequence, QuestionnaireGroup grp, QuestionnaireCategory cat, Guid? consultationTypeId)
        {
            MobileGroupHeader = mobileGroupHeader;
            ButtonText = mobileGroupHeader2;
            Sequence = sequence;
            Grp = grp;
            Cat = cat;
            ConsultationTypeId = consultationTypeId;
        }

        public string MobileGroupHeader { get; set; }
        public string ButtonText { get; set; }
        public double Sequence { get; set; }
        public QuestionnaireGroup Grp { get; set; }
        public QuestionnaireCategory Cat { get; set; }
        public Guid? ConsultationTypeId { get; set; }
    }
}
