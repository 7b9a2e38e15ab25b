namespace shared
{
    /// <summary>
    /// A black list note imported from an outside source that matches an exchange.
    /// </summary>
    public class OuterBlackList
    {
        public DateTime Stamp { get; set; }
        public string Author { get; set; }
        public bool Active { get; set; }
        public bool Approved { get; set; }
        public string Note { get; set; }
        public string Content { get; set; }
    }
}
