namespace shared
{
    /// <summary>A role users can be given.</summary>
    public class Role
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string NormalizedName { get; set; }
    }
}
