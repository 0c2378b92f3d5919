/*
 * Describes one queued sync job, stored as a row through the sqlite-net attributes, and implements
 * ISyncAction. Both constructors give the action a new Id and the current local time. The typed
 * one also records which type the action concerns and marks it as coming from the broker. Values
 * that don't fit a column travel in AdditionalData, which is stored only through its JSON form in
 * AdditionalDataJson.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torretec.Interfaces;
using SQLite;

namespace Torretec.Common.Sync
{
    public class SyncAction : ISyncAction
    {
        public SyncAction()
        {
            Id = Guid.NewGuid();
            DateAdded = DateTime.Now;
        }

        /// <summary>
        /// Type keeps the full assembly-qualified name, while MobileDbType keeps only the short
        /// name; for this class that is "SyncAction".
        /// </summary>
        public SyncAction(Type type, string customSyncType = null)
        {
            DateAdded = DateTime.Now;
            Type = type.AssemblyQualifiedName;
            FromBroker = true;
            Id = Guid.NewGuid();
            MobileDbType = type.Name;
            CustomSyncType = customSyncType;
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public byte MessageActionType { get; set; }
        public Guid? AffectedId { get; set; }
        public string Type { get; set; }
        public string Url { get; set; }
        [Indexed]
        public bool Processed { get; set; }
        public DateTime? DateAdded { get; set; }
        public int Priority { get; set; }
        public bool FromBroker { get; set; }
        public int? iAffectedId { get; set; }
        public string MobileDbType { get; set; }
        [Indexed]
        public Guid? GroupingId { get; set; }
        public int FailedCount { get; set; }
        public DateTime? LastFail { get; set; }
        public string CustomSyncType { get; set; }
        public bool? UseTypeMapping { get; set; }
        public bool? WithChildren { get; set; }
        /// <summary>
        /// Built from AffectedId on each read and not stored as a column; it is null when
        /// AffectedId is null.
        /// </summary>
        [Ignore]
        public string sAffectedId => AffectedId?.ToString();
        public string ExtraData { get; set; }
        /// <summary>
        /// Values a custom sync step hands to the step that runs the action; stored with it in
        /// AdditionalDataJson, each value with its type, so a later run reads them as they were set.
        /// </summary>
        [Ignore]
        public System.Collections.Generic.Dictionary<string, object> AdditionalData { get; set; }
        /// <summary>
        /// The stored column for AdditionalData: {"n": 5} is written as {"n":["System.Int32,
        /// ...",5]}, and reading converts 5 back to that type, giving an int instead of the long
        /// Json.NET picks for bare integers. A null value stores a null type name and reads back as
        /// null.
        /// </summary>
        public string AdditionalDataJson
        {
            get => AdditionalData == null ? null : JsonConvert.SerializeObject(AdditionalData.ToDictionary(o => o.Key, o => new object[] { o.Value?.GetType().AssemblyQualifiedName, o.Value }));
            set => AdditionalData = value == null ? null : JsonConvert.DeserializeObject<Dictionary<string, JArray>>(value).ToDictionary(o => o.Key, o => o.Value[0].Type == JTokenType.Null ? null : o.Value[1].ToObject(System.Type.GetType((string)o.Value[0])));
        }
        public bool? Background { get; set; }
        public int? CustomProgressCount { get; set; }
        public string ErrorResponse { get; set; }
        public Guid? ConcurrentGroupingId { get; set; }
        public string FriendlyName { get; set; }
        public Guid? ProjectId { get; set; }
        public Guid? OrganisationId { get; set; }
        public Guid? UserId { get; set; }
        public bool AllowOffline { get; set; }
        public bool AllowInfiniteRetries { get; set; }
        public bool IsBusy { get; set; }
    }
}
