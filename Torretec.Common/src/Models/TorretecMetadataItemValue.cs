/*
 * Holds one value for a metadata template item. The value sits in nullable typed fields for bit,
 * string, guid, integer, float and date. The record also keeps a group id, sequence and instance,
 * an optional file cabinet link by id and by object, and the usual id, status, change time and
 * author fields.
 */
using System;
using Torretec.Interfaces;

namespace Torretec.Common.Models
{
    public class TorretecMetadataItemValue : ITorretecMetadataItemValue
    {
        public Guid Id { get; set; }

        public byte Status { get; set; }

        public DateTime Datestamp { get; set; }

        public Guid ChangedById { get; set; }

        public Guid MetadataTemplateItemId { get; set; }

        public Boolean? BitValue { get; set; }

        public String StringValue { get; set; }

        public Guid? GuidValue { get; set; }

        public int? IntegerValue { get; set; }

        public Double? FloatValue { get; set; }

        public DateTime? DateValue { get; set; }

        public Guid? MetadataItemValueGroupId { get; set; }

        public int? Sequence { get; set; }

        public Guid? FileCabinetId { get; set; }

        public bool ServerCreated { get; set; } = false;

        public int? Instance { get; set; } = null;

        public ITorretecFileCabinet FileCabinet { get; set; }
    }
}
