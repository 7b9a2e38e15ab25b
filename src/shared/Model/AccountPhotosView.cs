namespace shared
{
    public class AccountPhotosView
    {
    }
}
