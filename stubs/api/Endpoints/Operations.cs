// Stand-in for the API server: the endpoints of the operations pages.
using shared;
using shared.PFST;

namespace api
{
    public static class OperationsEndpoints
    {
        public static void MapOperations(this WebApplication app, Store store, Account account)
        {
        }
    }
}
