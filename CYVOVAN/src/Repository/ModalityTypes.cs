/*
 * Modality ids held in ApPatientmodality.ModalityId, numbered one to four.
 */
namespace Repository
{
    public enum ModalityTypes
    {
        TB = 1,
        Diabetes = 2,
        HypertensionHIV = 3,
        Other = 4
    }
}
