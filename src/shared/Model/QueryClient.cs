namespace shared
{
    /// <summary>
    /// One row of the clients grid (api/Clients/Query): the client with its user and referral
    /// flattened into columns.
    /// </summary>
    public class QueryClient
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public DateTime Created { get; set; }
        public string ReferralName { get; set; }
    }
}
