/*
 * Empty IVisual implementation; a view's Visual property can name it as a marker type.
 */
using Xamarin.Forms;

namespace Torretec.Common.FormBuilder.CustomControls.Material
{
    public class CustomVisual : IVisual
    {
        public CustomVisual()
        {
        }
    }
}
