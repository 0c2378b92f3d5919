using CYVOVAN.Core.Models.Mobile;
using System.Linq;

namespace Repository
{
    public static partial class ConsultationBatchExtensions
    {
        /// <summary>
        /// Get the first consultation for the Qualifying FormId
        /// </summary>
        public static ConsultationBatchPatientConsultation GetFirstConsultation(this ConsultationBatchPatient x,int formId)
        {
            // Returns null when no consultation matches formId. Throws if
            // ManualBatchPatientConsultations is null.
            return x.ManualBatchPatientConsultations.FirstOrDefault(c => c.FormIdentifierForBatching == formId);
        }
        /// <summary>
        /// Get the last consultation for the Qualifying FormId
        /// </summary>
        public static ConsultationBatchPatientConsultation GetLastConsultation(this ConsultationBatchPatient x, int formId)
        {
            // Returns null when nothing matches. The match is the last one in list order, not by
            // date.
            return x.ManualBatchPatientConsultations.LastOrDefault(c => c.FormIdentifierForBatching == formId);
        }
    }
}
