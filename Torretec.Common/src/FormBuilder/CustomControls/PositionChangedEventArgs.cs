using System;

namespace Torretec.Common.FormBuilder.CustomControls
{
    /// <summary>
    /// Arguments of PositionChangedEventHandler.
    /// </summary>
    public class PositionChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Arguments of PositionChangingEventHandler.
    /// </summary>
    public class PositionChangingEventArgs : EventArgs
    {
    }
}
