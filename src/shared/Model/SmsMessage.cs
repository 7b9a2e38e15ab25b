namespace shared
{
    /// <summary>
    /// A text message received on one of the service's phone numbers.
    /// </summary>
    public class SmsMessage
    {
        /// <summary>
        /// The service's number that received it.
        /// </summary>
        public string PhoneNumber { get; set; }
        public string Sender { get; set; }
        /// <summary>
        /// When the service received it; Stamp is the message's own time.
        /// </summary>
        public DateTime ReceiveStamp { get; set; }
        public DateTime Stamp { get; set; }
        public string Content { get; set; }
    }
}
