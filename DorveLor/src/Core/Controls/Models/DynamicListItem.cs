using System;
using System.Collections.Generic;
using System.Linq;

namespace DorveLor.Core.Controls.Models
{
    /// <summary>
    /// One consultation batch in a list: a heading and up to four label/value lines.
    /// </summary>
    public class DynamicListItem
    {
        public Guid BatchId { get; set; }

        public string Header { get; set; }

        /// <summary>
        /// Label, value and position (from 1) of each summary answer.
        /// </summary>
        public List<Tuple<string, string, int>> ItemAnswers { get; set; } = new List<Tuple<string, string, int>>();

        public Tuple<string, string, int> Line1 => Line(1);
        public Tuple<string, string, int> Line2 => Line(2);
        public Tuple<string, string, int> Line3 => Line(3);
        public Tuple<string, string, int> Line4 => Line(4);

        private Tuple<string, string, int> Line(int position)
        {
            return ItemAnswers?.FirstOrDefault(o => o.Item3 == position);
        }
    }
}
