/*
 * Plain data for a generic card: an id, title, detail, a date kept as text, a default flag and a
 * status.
 */
using System;

namespace DorveLor.Core.Controls.Models
{
    public class GenericCardModel
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }
        public string Date { get; set; }
        public bool IsDefault { get; set; }
        public string Status { get; set; }
    }
}
