namespace shared
{
    public class SmsMessage
    {
    }
}
