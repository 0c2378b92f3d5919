namespace Repository.Models
{
    /// <summary>
    /// Sort of a server search; empty means the server's default order.
    /// </summary>
    public class PropertySort
    {
    }
}
