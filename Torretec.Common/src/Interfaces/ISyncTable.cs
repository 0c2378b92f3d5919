namespace Torretec.Interfaces
{
    /// <summary>
    /// A stored record that is synced with the server; ServerCreated tells whether the server
    /// already has it.
    /// </summary>
    public interface ISyncTable
    {
        bool ServerCreated { get; set; }
    }
}
