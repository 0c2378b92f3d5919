/*
 * Lets a picker control expose its selected ControlLookup for both reading and writing.
 */
using Torretec.Common.FormBuilder.Models;

namespace Torretec.Common.Formbuiler.Controls
{
    public interface IDynamicBindablePicker
    {
        ControlLookup SelectedControlLookup { get; set; }
    }
}
