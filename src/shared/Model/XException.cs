using System;

namespace templates
{
    /// <summary>Helpers for reporting exceptions.</summary>
    public static class XException
    {
        /// <summary>
        /// The messages of the exception and of its inner exceptions, one a line, followed by the
        /// stack trace of the outer one.
        /// </summary>
        public static string MessageTrace(this Exception e)
        {
            if (e == null)
                return "";
            var text = e.Message;
            for (var inner = e.InnerException; inner != null; inner = inner.InnerException)
                text += Environment.NewLine + inner.Message;
            return text + Environment.NewLine + e.StackTrace;
        }
    }
}
