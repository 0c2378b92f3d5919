/*
 * Holds a file's Data string and FilePath with an Id and a server-created flag that starts false.
 */
using System;
using Torretec.Interfaces;

namespace Torretec.Common.Models
{
    public class TorretecFileCabinetDocument : ITorretecFileCabinetDocument
    {
        public Guid Id { get; set; }
        public String Data { get; set; }
        public bool ServerCreated { get; set; } = false;
        public string FilePath { get; set; }
    }
}
