using System;

namespace Repository.Query
{
    public static class SqliteExtensions
    {
        /// <summary>
        /// The value as an SQL string literal, single quotes doubled.
        /// </summary>
        public static string SQLiteParameter(string name, object value)
        {
            return value == null ? "NULL" : "'" + value.ToString().Replace("'", "''") + "'";
        }
    }
}
