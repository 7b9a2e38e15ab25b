using System;
using System.Text;

namespace templates
{
    /// <summary>Helpers for exceptions shown or logged by the pages.</summary>
    public static class XException
    {
        /// <summary>
        /// The message of the exception and of each inner one, then the stack trace of the
        /// outermost, for the console log.
        /// </summary>
        public static string MessageTrace(this Exception exception)
        {
            var text = new StringBuilder();
            for (var e = exception; e != null; e = e.InnerException)
                text.AppendLine(e.GetType().Name + ": " + e.Message);
            text.Append(exception?.StackTrace);
            return text.ToString();
        }
    }
}
