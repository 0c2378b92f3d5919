/*
 * Pairs a data value with a selection flag for lists whose items can be picked.
 */
namespace DorveLor.Core.Controls.Models
{
    public class SelectableItem<T>
    {
        public T Data { get; set; }
        public bool Selected { get; set; }
    }
}
