namespace shared
{
    public class ReferralView
    {
    }
}
