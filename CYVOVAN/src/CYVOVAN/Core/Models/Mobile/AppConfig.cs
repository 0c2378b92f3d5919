/*
 * Local SQLite row tying an app to a deployment and an environment, with its own base address and
 * skin code.
 */
using Torretec.Interfaces;
using SQLite;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class AppConfig : IGuidPrimaryKey, ISyncTable
    {
        public AppConfig()
        {
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        /// <summary>
        /// AppId, DeploymentId and EnvironmentId are plain Guid columns with no index or
        /// relationship attribute, so nothing here loads the related rows.
        /// </summary>
        public Guid AppId { get; set; }
        public Guid DeploymentId { get; set; }
        public Guid EnvironmentId { get; set; }
        public string BaseAddress { get; set; }
        public string SkinCode { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid ChangedBy { get; set; }
        public DateTime Datestamp { get; set; }
        public byte Status { get; set; }
        public bool ServerCreated { get; set; }
    }
}
