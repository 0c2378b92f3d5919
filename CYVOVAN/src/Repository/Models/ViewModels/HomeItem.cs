using System.Windows.Input;
using Xamarin.Forms;

namespace Repository.Models.ViewModels
{
    /// <summary>
    /// A tile of the home screen, grouped by Group.
    /// </summary>
    public class HomeItem
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string FAIcon { get; set; }
        public string Icon { get; set; }
        public string SecondaryIcon { get; set; }
        public Color BackgroundColor { get; set; }
        public ICommand Command { get; set; }
        public HomeItemGroup Group { get; set; }
    }
}
