namespace CYVOVAN.Core.Models.Mobile.Enums
{
    /// <summary>
    /// Permission ids of the consultation screens.
    /// </summary>
    public enum ConsultationSection
    {
        ConsultationDigitalCabinet = 30
    }
}
