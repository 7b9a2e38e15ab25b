namespace shared
{
    /// <summary>
    /// A line of the service's log; repeats of one message are folded into one line with their
    /// Count and the time of the last (End).
    /// </summary>
    public class Logging
    {
        public int ID { get; set; }
        public DateTime Stamp { get; set; }
        public DateTime End { get; set; }
        public LogLevel Level { get; set; }
        public int Count { get; set; }
        public string Section { get; set; }
        public string Message { get; set; }
    }

    /// <summary>Severity of a log line, rising; the log page filters from a level up.</summary>
    public enum LogLevel
    {
        Debug = 1,
        Information = 2,
        Warning = 3,
        Error = 4,
        Critical = 5,
        Hacked = 6
    }
}
