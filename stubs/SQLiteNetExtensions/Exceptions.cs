// Stand-in for SQLiteNetExtensions' exception raised when a relationship attribute names no usable key.
using System;

namespace SQLiteNetExtensionsAsync.Extensions.Exceptions
{
    public class IncorrectRelationshipException : Exception
    {
        public IncorrectRelationshipException(string message) : base(message) { }
    }
}
