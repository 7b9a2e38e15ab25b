// Stand-in for the API server: the endpoints of the finance pages.
using shared;
using shared.PFST;

namespace api
{
    public static class FinanceEndpoints
    {
        public static void MapFinance(this WebApplication app, Store store, Account account)
        {
        }
    }
}
