namespace Torretec.Interfaces
{
    /// <summary>
    /// Status of a digital cabinet document; a document saved on the device and not yet uploaded
    /// is WaitingSync (stored in the byte Status column; 1 like a live record).
    /// </summary>
    public enum DigitalCabinetDocumentStatus : byte
    {
        WaitingSync = 1
    }
}
