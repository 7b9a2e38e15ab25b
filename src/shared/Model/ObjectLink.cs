namespace shared
{
    /// <summary>
    /// A reference to an object of the service: its kind and id. For a Manual link, LinkId holds
    /// the address itself.
    /// </summary>
    public class ObjectLink
    {
        string logView;

        public ObjectLinkTypes Type { get; set; }
        public string LinkId { get; set; }
        /// <summary>Text that names the object; "Type #id" unless set.</summary>
        public string LogView
        {
            get => logView ?? $"{Type} #{LinkId}";
            set => logView = value;
        }

        public ObjectLink() { }
        public ObjectLink(ObjectLinkTypes type, string linkId)
        {
            Type = type;
            LinkId = linkId;
        }
    }
}

