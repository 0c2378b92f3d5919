namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationBatchPatientConsultation
    {
        /// <summary>
        /// The batch form this consultation was captured with.
        /// </summary>
        public int FormIdentifierForBatching { get; set; }
    }
}
