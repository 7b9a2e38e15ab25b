namespace shared
{
    /// <summary>An enum value with the name a list shows for it.</summary>
    public class EnumName<T>
    {
        public T Id { get; set; }
        public string Name { get; set; }

        public EnumName() { }
        public EnumName(T id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
