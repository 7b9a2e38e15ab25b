// Stand-in for the API server: the endpoints of the clients pages.
using shared;
using shared.PFST;

namespace api
{
    public static class ClientsEndpoints
    {
        public static void MapClients(this WebApplication app, Store store, Account account)
        {
        }
    }
}
