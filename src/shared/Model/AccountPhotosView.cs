using System.Collections.Generic;

namespace shared
{
    /// <summary>
    /// The accounts of an exchange that wait for photo authorization.
    /// </summary>
    public class AccountPhotosView
    {
        public int Exchange { get; set; }
        public List<AccountPhotoView> Accounts { get; set; }
    }
}
