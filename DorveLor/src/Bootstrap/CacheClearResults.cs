/*
 * Plain holder of four integer counts: patients, consultations, consultation-related records and
 * documents.
 */
namespace DorveLor.Bootstrap
{
    public class CacheClearResults
    {
        public int PatientCount { get; set; }
        public int ConsultationCount { get; set; }
        public int ConsultationRelated { get; set; }
        public int DocumentCount { get; set; }
    }
}
