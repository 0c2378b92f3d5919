using System.Windows.Input;

namespace Repository.Models.ViewModels
{
    /// <summary>
    /// An entry of an action sheet; ImageSource is an icon glyph.
    /// </summary>
    public class ActionItem
    {
        public string Text { get; set; }
        public string ImageSource { get; set; }
        public ICommand Command { get; set; }
    }
}
