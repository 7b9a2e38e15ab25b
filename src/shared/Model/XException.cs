using System;
using System.Text;

namespace templates
{
    /// <summary>
    /// Text of an exception for the log: its message and the messages of its inner exceptions,
    /// then the stack trace of the outermost one.
    /// </summary>
    public static class XException
    {
        public static string MessageTrace(Exception exception)
        {
            if (exception == null)
                return string.Empty;
            var text = new StringBuilder(exception.Message);
            for (var inner = exception.InnerException; inner != null; inner = inner.InnerException)
                text.Append(" -> ").Append(inner.Message);
            if (!string.IsNullOrEmpty(exception.StackTrace))
                text.AppendLine().Append(exception.StackTrace);
            return text.ToString();
        }
    }
}
