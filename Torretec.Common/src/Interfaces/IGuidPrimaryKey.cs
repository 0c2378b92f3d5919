using System;

namespace Torretec.Interfaces
{
    /// <summary>
    /// A stored record keyed by a Guid.
    /// </summary>
    public interface IGuidPrimaryKey
    {
        Guid Id { get; set; }
    }
}
