// Stand-in for the API server: the endpoints of the transfers pages.
using shared;
using shared.PFST;

namespace api
{
    public static class TransfersEndpoints
    {
        public static void MapTransfers(this WebApplication app, Store store, Account account)
        {
        }
    }
}
