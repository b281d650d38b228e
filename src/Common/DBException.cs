using System;

namespace Common
{
    /// <summary>
    /// A database operation cannot go on because data it needs is missing or inconsistent.
    /// </summary>
    public class DBException : Exception
    {
        public DBException(string message) : base(message)
        {
        }
    }
}
