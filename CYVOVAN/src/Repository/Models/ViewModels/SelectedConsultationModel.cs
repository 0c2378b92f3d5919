/*
 * Carries the selection passed between screens when opening a consultation. This covers the
 * person, the consultation and its type, optional questionnaire group and answer ids, an optional
 * loaded Consultation and an optional workflow to run first. Only person and consultation ids are
 * required by the constructor.
 */
using System;
using CYVOVAN.Core.Models.Mobile;

namespace Repository.Models.ViewModels
{
    public class SelectedConsultationModel
    {
        public Guid? PersonId { get; set; }
        public Guid? ConsultationId { get; set; }
        public Guid? ConsultationTypeId { get; set; }
        public Guid? QuestionnaireGroupId { get; set; }
        public Guid? QuestionnaireGroupAnswerId { get; set; }
        public Consultation Consultation { get; set; }
        /// <summary>
        /// The constructor never sets this, so it stays null until a caller assigns it.
        /// </summary>
        public WorkFlows? PrependWorkflow { get; set; }

        /// <summary>
        /// Every other argument defaults to null, so callers can pass just the two ids, which may
        /// themselves be null.
        /// </summary>
        public SelectedConsultationModel(Guid? personId, Guid? consultationId, Guid? consultationTypeId = null,
            Consultation consultation = null, Guid? questionnaireGroupId= null, Guid? questionnaireGroupAnswerId = null)
        {
            PersonId = personId;
            ConsultationId = consultationId;
            ConsultationTypeId = consultationTypeId;
            Consultation = consultation;
            QuestionnaireGroupId = questionnaireGroupId;
            QuestionnaireGroupAnswerId = questionnaireGroupAnswerId;
        }

    }
}
