namespace shared
{
    /// <summary>
    /// What the client loads after sign-in: the signed-in manager and roles, the base currency
    /// and the currency sums are shown in (with its price in the base currency), and all settings
    /// by ID.
    /// </summary>
    public class ManagerSettings
    {
        public Client Manager { get; set; }
        public List<string> Roles { get; set; } = new List<string>();
        public Currency BaseCurrency { get; set; }
        public Currency DisplayBaseCurrency { get; set; }
        public decimal? DisplayBaseCurrencyPrice { get; set; }
        /// <summary>The course domain of the service itself among the outer course sources.</summary>
        public int OwnDomain { get; set; }
        /// <summary>Role whose members receive dividends.</summary>
        public string RecipientRole { get; set; }
        public Dictionary<string, Settings> Settings { get; set; } = new Dictionary<string, Settings>();
    }
}
