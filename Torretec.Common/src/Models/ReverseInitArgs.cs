/*
 * Event arguments that carry one untyped object, ReturnedData, to a handler.
 */
using System;

namespace Torretec.Common.Models {
    public class ReverseInitArgs : EventArgs {
        public Object ReturnedData { get; set; }
    }
}
