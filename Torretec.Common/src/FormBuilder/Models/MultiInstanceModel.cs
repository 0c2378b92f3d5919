/*
 * Holds the data of one instance of a repeated form section, with its position and status.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Torretec.Common.FormBuilder.Models
{
    public class MultiInstanceModel
    {
        public Guid? ItemId { get; set; }

        public int InstanceNum { get; set; }

        public int SortOrder { get; set; }

        public int Status { get; set; }

        public Dictionary<string, object> Data { get; set; }

        /// <summary>
        /// Excluded from JSON so the UI label does not travel with Data.
        /// </summary>
        [JsonIgnore]
        public Label HeaderLabelInstance { get; set; }
    }
}
