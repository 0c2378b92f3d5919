/*
 * Names three sync options: automatic sync, syncing all patient data, and Wi-Fi-only sync.
 */
namespace Torretec.Common.FormBuilder.Models
{
    public enum TorretecSettings
    {
        AutoSync,
        SyncAllPatientData,
        SyncWifiOnly
    }
}
