namespace templates
{
    /// <summary>
    /// One line of a background process's log.
    /// </summary>
    public class RobotDebugLine
    {
        public DateTime Stamp { get; set; }
        public int Step { get; set; }
        public string Text { get; set; }
    }
}
