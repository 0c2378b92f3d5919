namespace Torretec.Common.Formbuiler.Controls
{
    /// <summary>
    /// The caption of a control shown read-only.
    /// </summary>
    public class ReadonlyControlLabel : ControlLabel
    {
    }
}
