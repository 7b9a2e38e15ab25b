namespace shared
{
    /// <summary>
    /// State of a background process (robot) of the service.
    /// </summary>
    public class RobotInfo
    {
        public int ID { get; set; }
        public string Group { get; set; }
        public string Name { get; set; }
        public bool Alive { get; set; }
        public DateTime LastActive { get; set; }
        /// <summary>
        /// Short statistics of its work, shown as the link to its log.
        /// </summary>
        public string Stats { get; set; }
        /// <summary>
        /// Pause between two steps.
        /// </summary>
        public TimeSpan SleepTime { get; set; }
        /// <summary>
        /// How long a stop waits for the running step to end.
        /// </summary>
        public TimeSpan JoinTime { get; set; }
        /// <summary>
        /// Inactivity after which the process counts as dead.
        /// </summary>
        public TimeSpan DeadSpan { get; set; }
    }
}
