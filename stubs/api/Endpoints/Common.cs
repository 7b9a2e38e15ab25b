// Stand-in for the API server: the reference lists many pages share (pay systems, currencies, own clients).
using shared;

namespace api
{
    public static class CommonEndpoints
    {
        public static void MapCommon(this WebApplication app, Store store)
        {
            app.MapGet("api/support/paysystems", () => Answer.Ok(store.List<PaySysInfo>()));
            app.MapGet("api/currency/get", () => Answer.Bare(store.List<Currency>()));
            app.MapGet("api/support/currencies/{systemId}", (PaySystemIds systemId) =>
                Answer.Ok(store.List<Currency>().Where(c => c.PaySystemID == systemId).ToList()));
            app.MapGet("api/currency/list", (bool? alltypes) =>
                Answer.Bare(store.List<Currency>().Where(c => alltypes == true || c.InActive || c.OutActive).ToDictionary(c => c.ID, c => c.AdminName)));
            app.MapGet("api/clients/owns", () => Answer.Bare(store.List<Client>().Where(c => c.Own).ToList()));
        }
    }
}
