/*
 * Holds one navigation entry for INavigationItemModel: header and subheader text, image sources,
 * an ICommand and the NavigationItemTypes it belongs to.
 */
using System.Windows.Input;
using Torretec.Interfaces;

namespace Torretec.Common.Models
{
    public class NavigationItemModel : INavigationItemModel
    {
        public NavigationItemModel()
        {
            NavigationCommand = null;
        }

        public string PageHeader { get; set; }

        public string PageSubHeader { get; set; }

        public string ImageSource { get; set; }

        public ICommand NavigationCommand { get; set; }

        public NavigationItemTypes[] NavTypes { get; set; }

        public string ButtonBarImageSource { get; set; }
    }
}
