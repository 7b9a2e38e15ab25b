namespace shared
{
    public class AccountPhotoView
    {
    }
}
