using Xamarin.Forms;

namespace Torretec.Common.FormBuilder.Controls
{
    /// <summary>
    /// A horizontal strip of pictures with one selected item.
    /// </summary>
    public class ImageGallery : CollectionView
    {
        public ImageGallery()
        {
            ItemsLayout = LinearItemsLayout.Horizontal;
            SelectionMode = SelectionMode.Single;
        }
    }
}
