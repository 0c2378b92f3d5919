/*
 * SQLite-mapped chat message row keyed by its integer Id; Date may be null.
 */
using SQLite;
using System;

namespace Repository.Models
{
    public class ChatMessage
    {
        [PrimaryKey]
        public int Id { get; set; }
        public DateTime? Date { get; set; }
        public string Message { get; set; }
        public string From { get; set; }
    }
}
