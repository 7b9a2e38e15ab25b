namespace shared
{
    public class SiteSettings
    {
    }
}
