using System.Collections.Generic;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// A participant of a consultation batch with the consultations captured for it by hand.
    /// </summary>
    public class ConsultationBatchPatient
    {
        public List<ConsultationBatchPatientConsultation> ManualBatchPatientConsultations { get; set; }
    }
}
