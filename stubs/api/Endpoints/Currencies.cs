// Stand-in for the API server: the endpoints of the currencies pages.
using shared;
using shared.PFST;

namespace api
{
    public static class CurrenciesEndpoints
    {
        public static void MapCurrencies(this WebApplication app, Store store, Account account)
        {
        }
    }
}
