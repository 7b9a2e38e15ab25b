// Stand-in for the API server: the endpoints of the accounts pages.
using shared;
using shared.PFST;

namespace api
{
    public static class AccountsEndpoints
    {
        public static void MapAccounts(this WebApplication app, Store store, Account account)
        {
        }
    }
}
