namespace shared
{
    /// <summary>
    /// A payment system.
    /// </summary>
    public class PaySysInfo : ReferenceNamedObject<PaySystemIds>
    {
        public string SmallName { get; set; }
        public string LongName { get; set; }
        public string AdminName { get; set; }
        /// <summary>
        /// Payments are running (false: suspended).
        /// </summary>
        public bool Active { get; set; }
    }
}
