// Stand-in for the API server: the endpoints of the exchanges pages.
using shared;
using shared.PFST;

namespace api
{
    public static class ExchangesEndpoints
    {
        public static void MapExchanges(this WebApplication app, Store store, Account account)
        {
        }
    }
}
