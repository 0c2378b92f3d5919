using Telerik.XamarinForms.Primitives;

namespace Torretec.Common.Controls
{
    /// <summary>
    /// The round border around the record button of a voice note.
    /// </summary>
    public class CustomRadBorder : RadBorder
    {
    }
}
