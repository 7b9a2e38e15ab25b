namespace shared
{
    /// <summary>
    /// A record that links and tags can point at: table rows are selected by StringID, and tags
    /// are attached by TypeId and StringID.
    /// </summary>
    public interface ILinkedObject
    {
        string StringID { get; }
        ObjectLinkTypes TypeId { get; }
        List<TagObject> Tags { get; set; }
    }
}
