namespace shared
{
    /// <summary>
    /// A payment system.
    /// </summary>
    public class PaySysInfo
    {
        public PaySystemIds ID { get; set; }
        public string Name { get; set; }
        public string SmallName { get; set; }
        public string LongName { get; set; }
        public string AdminName { get; set; }
        /// <summary>
        /// Payments are running (false: suspended).
        /// </summary>
        public bool Active { get; set; }
    }
}
