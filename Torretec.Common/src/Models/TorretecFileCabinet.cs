/*
 * Describes one stored file: id, status byte, change time and author, name, description, file
 * type, a server-created flag that starts false, and its linked document.
 */
using System;
using Torretec.Interfaces;

namespace Torretec.Common.Models
{
    public class TorretecFileCabinet : ITorretecFileCabinet
    {
        public Guid Id { get; set; }

        public byte Status { get; set; }

        public DateTime Datestamp { get; set; }

        public Guid ChangedById { get; set; }

        public String FileName { get; set; }

        public String Description { get; set; }

        public String FileType { get; set; }

        public bool ServerCreated { get; set; } = false;

        public ITorretecFileCabinetDocument FileCabinetDocument { get; set; }
    }
}
