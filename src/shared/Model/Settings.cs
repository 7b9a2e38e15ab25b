namespace shared
{
    /// <summary>One named setting of the service; the value sits in the field of its kind.</summary>
    public class Settings
    {
        public string ID { get; set; }
        public decimal? DecimalValue { get; set; }
        public int? IntValue { get; set; }
        public string StringValue { get; set; }
        public DateTime? TimeValue { get; set; }
    }
}
