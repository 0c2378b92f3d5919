namespace CYVOVAN.Core.Models.Mobile.Enums
{
    /// <summary>
    /// Permission ids of the patient screens.
    /// </summary>
    public enum PatientSection
    {
        DigitalCabinet = 63
    }
}
