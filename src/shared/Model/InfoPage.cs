namespace shared
{
    /// <summary>
    /// An information page of the site with its content (HTML, edited in the rich-text editor).
    /// </summary>
    public class InfoPage : InfoPageHead
    {
        public string Language { get; set; }
        /// <summary>
        /// Description of the page.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Menu icon name.
        /// </summary>
        public string Icon { get; set; }
        public string Text { get; set; }
    }
}
