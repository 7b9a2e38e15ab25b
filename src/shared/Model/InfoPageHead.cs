namespace shared
{
    /// <summary>
    /// An information page of the site as listed: its menu item, without the content.
    /// </summary>
    public class InfoPageHead
    {
        /// <summary>
        /// The page's address name.
        /// </summary>
        public string ID { get; set; }
        public int Order { get; set; }
        public InfoPageTypes Type { get; set; }
        public int Context { get; set; }
        /// <summary>
        /// Text of the menu item.
        /// </summary>
        public string Title { get; set; }
        public bool Visible { get; set; }
    }
}
