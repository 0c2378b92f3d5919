using Newtonsoft.Json;

namespace Torretec.Common.Sync
{
    /// <summary>
    /// Byte-backed with explicit values, so numbers stay fixed if members are reordered.
    /// </summary>
    public enum MessageActionType : byte
    {
        Update = 0,
        Insert = 1,
        Delete = 2,
        // The name the local sync queue uses for Insert.
        Create = Insert
    }
}
