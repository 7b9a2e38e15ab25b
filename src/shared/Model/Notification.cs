namespace shared
{
    /// <summary>A system notification for the managers, with the object it is about.</summary>
    public class Notification
    {
        public int ID { get; set; }
        public DateTime Created { get; set; }
        public int Level { get; set; }
        public int Type { get; set; }
        public string Message { get; set; }
        public ObjectLink Tag { get; set; }
    }
}
