using System;

namespace shared
{
    /// <summary>
    /// A limit applied to a managed account: what remains of the setting's amount until Expired.
    /// </summary>
    public class AccountLimit
    {
        public int ID { get; set; }
        public int AccountID { get; set; }
        public int SettingID { get; set; }
        public AccountLimitSetting Setting { get; set; }
        public decimal Remain { get; set; }
        public DateTime Expired { get; set; }
    }
}
