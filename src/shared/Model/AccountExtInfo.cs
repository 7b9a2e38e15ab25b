namespace shared
{
    /// <summary>
    /// An extra field of a payment account (e.g. a bank's name): its caption, the value shown,
    /// and the value as entered and stored.
    /// </summary>
    public class AccountExtInfo
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string Storage { get; set; }
    }
}
