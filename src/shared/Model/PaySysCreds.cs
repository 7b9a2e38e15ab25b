/*
 * A plain property bag with no logic; PaySysManagedAccount refers to one through its CredsID and
 * Creds properties.
 */
namespace shared
{
    /// <summary>
    /// Access data of a payment-system login.
    /// </summary>
    public class PaySysCreds
    {
        /// <summary>
        /// The value that a managed account's CredsID holds.
        /// </summary>
        public int ID { get; set; }
        public string Name { get; set; }
        public CredTypes CredType { get; set; }
        public PaySystemIds PaySystemID { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public bool Deleted { get; set; }
    }
}
