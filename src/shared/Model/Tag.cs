namespace shared
{
    /// <summary>
    /// A label that can be attached to records of one type.
    /// </summary>
    public class Tag
    {
        public int ID { get; set; }
        public ObjectLinkTypes Type { get; set; }
        public string ShortContent { get; set; }
        public string Content { get; set; }
    }
}
