/*
 * Plain data carrier for IUserDebugRequest. It holds user, project and device identifiers, the app
 * version, a SQL query with its parameters, an optional affected record Id, a table type and an
 * untyped Datas payload.
 */
using Torretec.Interfaces;
using System;

namespace Torretec.Common.Models
{
    public class UserDebugRequest : IUserDebugRequest
    {
        public UserDebugRequest()
        {

        }

        public Guid Id { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid UserId { get; set; }
        public int ProjectId { get; set; }
        public string DeviceId { get; set; }
        public string MobileAppVersion { get; set; }
        public string SqlQuery { get; set; }
        public string SqlParams { get; set; }
        public Guid? AffectedId { get; set; }
        public DateTime RequestDate { get; set; }
        public string TableType { get; set; }
        public object Datas { get; set; }
    }

}
