using Xamarin.Forms;

namespace Torretec.Common.Controls
{
    /// <summary>
    /// The text entry of the material form controls.
    /// </summary>
    public class CustomMaterialEntry : Entry
    {
    }
}
