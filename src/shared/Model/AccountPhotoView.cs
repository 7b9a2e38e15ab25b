using System.Collections.Generic;

namespace shared
{
    /// <summary>
    /// A client account waiting for photo authorization, with its photos and card check. Posted
    /// back with State and PIN to decide it.
    /// </summary>
    public class AccountPhotoView
    {
        public PaySysAccount Account { get; set; }
        /// <summary>
        /// Image names, served under api/support/image/.
        /// </summary>
        public List<string> Images { get; set; }
        public CardCheckInfo CardCheck { get; set; }
        /// <summary>
        /// Message to the client.
        /// </summary>
        public string Message { get; set; }
        public string PIN { get; set; }
        public AccountAuthStates State { get; set; }
    }

    public enum AccountAuthStates
    {
        StatusPhotoAuthorizedConfirmed = 0,
        StatusAuthorizeRefused = 1
    }
}
