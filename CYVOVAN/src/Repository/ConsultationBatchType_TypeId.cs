/*
 * Batch type ids with fixed numbers: 1 for VMMC and 2 for questionnaires.
 */
namespace Repository
{
    public enum ConsultationBatchType_TypeId
    {
        VMMC = 1,
        Questionnaire = 2
    }
}
