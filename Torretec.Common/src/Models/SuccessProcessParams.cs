/*
 * Pairs a type string with an ISyncAction, exposed through ISuccessProcessParams.
 */
using Torretec.Interfaces;
using System;

namespace Torretec.Common.Models {
    public class SuccessProcessParams : ISuccessProcessParams {
        public string Type { get; set; }
        public ISyncAction SyncAction { get; set; }
    }
}
