// Stand-in for the Parse .NET SDK's ParseException: an error answered by the server, carrying the
// server's message.
using System;

namespace Parse
{
    public class ParseException : Exception
    {
        public ParseException(string message) : base(message)
        {
        }
    }
}
