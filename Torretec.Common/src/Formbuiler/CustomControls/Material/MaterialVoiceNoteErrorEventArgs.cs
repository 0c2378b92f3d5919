/*
 * Event data that passes an exception to subscribers of an error event.
 */
using System;

namespace Torretec.Common.Formbuiler.CustomControls.Material
{
    public class MaterialVoiceNoteErrorEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
    }
}
