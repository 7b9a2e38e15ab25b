namespace shared
{
    /// <summary>
    /// A client's review of the service, shown on the site once it passes moderation.
    /// </summary>
    public class Review
    {
        public int ID { get; set; }
        public DateTime Stamp { get; set; }
        /// <summary>
        /// Null until a moderator has decided.
        /// </summary>
        public bool? PassModeration { get; set; }
        public int ClientID { get; set; }
        public Client Client { get; set; }
        public string ClientAddress { get; set; }
        public string Nick { get; set; }
        public string Post { get; set; }
        public int Stars { get; set; }
    }
}
