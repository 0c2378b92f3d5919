/*
 * Turns the loosely typed Items list of a DependentCalc into one of three typed shapes. In every
 * case only string entries are used, and any other entries are skipped.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Torretec.Common.FormBuilder.Models
{
    public class DependentCalc
    {
        /// <summary>
        /// Items may mix types; each Get method reads only the string entries.
        /// </summary>
        public List<object> Items{ get; set; }

        public decimal? Points { get; set; }

        public object Value { get; set; }

        public decimal? Count { get; set; }

        /// <summary>
        /// Returns null when Items is null, whereas the other two methods return an empty result.
        /// Otherwise each string entry is copied into Ids, and Type is left unset.
        /// </summary>
        public BasedOnPoints GetBasedOnPoints()
        {
            BasedOnPoints po = new BasedOnPoints()
            {
                Points = this.Points,
                Ids = new List<string>()
            };

            if (this.Items==null)
            {
                return null;
            }

            foreach (var i in this.Items)
            {

                if (i is string)
                {
                    po.Ids.Add((string) i);
                }
            }

            return po;

        }

        /// <summary>
        /// Each string entry must be a JSON PointCalc; for example, {"Id":"a","Point":2} yields Id
        /// "a" and Point 2. Malformed JSON throws from JsonConvert.
        /// </summary>
        public List<PointCalc> GetPointCalc()
        {
            var calcs = new List<PointCalc>();

            if (this.Items == null)
            {
                return calcs;
            }

            foreach (var i in this.Items)
            {

                if (i is string)
                {
                    calcs.Add(JsonConvert.DeserializeObject<PointCalc>((string) i));
                }
            }

            return calcs;
        }

        /// <summary>
        /// When Items is null, the result still carries Value and Count, with an empty Ids list.
        /// </summary>
        public CountPositives GetCountPositives()
        {
            var positives = new CountPositives()
            {
                Value = this.Value,
                Count = this.Count,
                Ids =  new List<string>()
            };

            if (this.Items == null)
            {
                return positives;
            }

            foreach (var i in this.Items)
            {
                if (i is string)
                {
                    positives.Ids.Add((string)i);
                }
            }

            return positives;

        }
    }

    public class PointCalc
    {
        public string Id { get; set; }

        public decimal? Point { get; set; }
    }

    public class BasedOnPoints
    {
        public List<string> Ids { get; set; }

        public decimal? Points { get; set; }

        public string Type { get; set; }
    }

    public class CountPositives
    {
        public List<string> Ids { get; set; }

        public object Value { get; set; }

        public decimal? Count { get; set; }

        public string Type { get; set; }
    }

    /// <summary>
    /// Unlike CountPositives, this pairs each id with its own value.
    /// </summary>
    public class CountPositivesOnChange
    {
        public List<CountPositiveItem> Items { get; set; }

        public decimal? Count { get; set; }

        public string Type { get; set; }
    }

    public class CountPositiveItem
    {
        public string Id { get; set; }

        public object Value { get; set; }
    }
}
