/*
 * Holds one failed API request: the call's type, URL, sent payload and returned result, with its
 * time, user, project and an optional sync action id.
 */
using System;

namespace Torretec.Common.Models {
    public class FailedAPICall { 
        public Guid Id { get; set; }
        public DateTime DateStamp { get; set; }
        public string Type { get; set; }
        public string Url { get; set; }
        public string Payload { get; set; }
        public string Result { get; set; }
        public Guid UserId { get; set; }
        public int ProjectId { get; set; }
        public Guid? SyncActionId { get; set; }
    }

}
