namespace shared
{
    /// <summary>
    /// A tag attached to one record (LinkType, LinkId), with a note.
    /// </summary>
    public class TagObject
    {
        public int ID { get; set; }
        public int TagID { get; set; }
        public Tag Tag { get; set; }
        public ObjectLinkTypes LinkType { get; set; }
        public string LinkId { get; set; }
        public string Description { get; set; }
    }
}
