using System.Windows.Input;

namespace Torretec.Interfaces
{
    /// <summary>
    /// One entry of the side menu or the bottom button bar.
    /// </summary>
    public interface INavigationItemModel
    {
        string PageHeader { get; set; }
        string PageSubHeader { get; set; }
        string ImageSource { get; set; }
        ICommand NavigationCommand { get; set; }
        NavigationItemTypes[] NavTypes { get; set; }
        string ButtonBarImageSource { get; set; }
    }
}
