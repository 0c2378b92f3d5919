namespace DorveLor.Core.PageModels
{
    /// <summary>
    /// The contact entry at the head of a list.
    /// </summary>
    public class ContactEntity
    {
    }
}
