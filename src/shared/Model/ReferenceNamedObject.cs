namespace shared
{
    /// <summary>
    /// Base of named records identified by a key of type T.
    /// </summary>
    public class ReferenceNamedObject<T> : ReferenceObject<T>
    {
        public string Name { get; set; }
    }
}
