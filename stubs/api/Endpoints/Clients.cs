// Stand-in for the API server: the endpoints of the clients pages (clients, users and roles,
// black list, reviews).
using shared;
using shared.PFST;
using templates;

namespace api
{
    public static class ClientsEndpoints
    {
        public static void MapClients(this WebApplication app, Store store, Account account)
        {
            // Clients: the card, its balance history and referral programs, and the clients grid.
            app.MapGet("api/clients/{id:int}", (int id) => Answer.Found(Fill(store, store.Find<Client>(id))));
            app.MapPost("api/clients/balancehistory", async (HttpRequest request) =>
                Answer.Ok((await Answer.Body<PFSTSettings>(request)).Apply(store.List<BalanceClientView>())));
            app.MapGet("api/clientaccount/referrals/{id:int}", (int id) =>
                Answer.Bare(store.List<ReferralView>().Where(r => r.Owner?.ID == id).Select(r => Fill(store, r)).ToList()));
            app.MapGet("api/Clients/Query", () => Answer.Grid(store.List<Client>().Select(c => Fill(store, c)).Select(c => new QueryClient
            {
                ID = c.ID,
                Name = c.Name,
                UserName = c.User?.UserName,
                Email = c.User?.Email,
                Created = c.Created,
                ReferralName = c.Referral?.Name
            })));

            // Users and roles (string ids, as the identity store keeps them).
            app.MapGet("api/UserRoles/Users", () => Answer.Grid(store.List<User>()));
            app.MapGet("api/UserRoles/Users/{id}", (string id) => Answer.Bare(store.List<User>().FirstOrDefault(u => u.Id == id)));
            app.MapGet("api/UserRoles/Roles", () => Answer.Bare(store.List<Role>()));
            app.MapGet("api/UserRoles/RoleUsers/{role}", (string role) =>
                Answer.Bare(store.List<User>().Where(u => u.Roles?.Contains(role) == true).ToList()));
            app.MapPost("api/UserRoles/UserUpdate", async (HttpRequest request) =>
            {
                var user = await Answer.Body<User>(request);
                if (string.IsNullOrWhiteSpace(user.UserName))
                    return Answer.Fail<User>(400, "Не задано имя пользователя");
                var unknownRole = user.Roles?.FirstOrDefault(r => !store.List<Role>().Any(x => x.Id == r));
                if (unknownRole != null)
                    return Answer.Fail<User>(400, $"Нет роли {unknownRole}");
                user.Id = string.IsNullOrEmpty(user.Id) ? Guid.NewGuid().ToString("N") : user.Id;
                user.NormalizedUserName = user.UserName.ToUpperInvariant();
                user.NormalizedEmail = user.Email?.ToUpperInvariant();
                user.Roles ??= new List<string>();
                return Answer.Ok(Put(store.List<User>(), user, u => u.Id == user.Id));
            });
            app.MapGet("api/UserRoles/UserDelete/{id}", (string id) =>
            {
                var user = store.List<User>().FirstOrDefault(u => u.Id == id);
                if (user != null)
                    lock (store.List<User>())
                        store.List<User>().Remove(user);
                return Answer.Bare(user);
            });
            app.MapPost("api/UserRoles/RoleUpdate", async (HttpRequest request) =>
            {
                var role = await Answer.Body<Role>(request);
                if (string.IsNullOrWhiteSpace(role.Name))
                    return Answer.Fail<Role>(400, "Не задано название роли");
                if (store.List<Role>().Any(r => r.Id != role.Id && string.Equals(r.Name, role.Name.Trim(), StringComparison.OrdinalIgnoreCase)))
                    return Answer.Fail<Role>(400, $"Роль {role.Name} уже есть");
                role.Id = string.IsNullOrEmpty(role.Id) ? Guid.NewGuid().ToString("N") : role.Id;
                role.Name = role.Name.Trim();
                role.NormalizedName = role.Name.ToUpperInvariant();
                return Answer.Ok(Put(store.List<Role>(), role, r => r.Id == role.Id));
            });
            app.MapGet("api/UserRoles/RoleDelete/{id}", (string id) =>
            {
                if (store.List<User>().Any(u => u.Roles?.Contains(id) == true))
                    return Answer.Bare(new Result(400, "У роли есть пользователи"));
                lock (store.List<Role>())
                    return Answer.Bare(store.List<Role>().RemoveAll(r => r.Id == id) > 0 ? new Result() : new Result(404, "Not found"));
            });

            // Black list.
            app.MapPost("api/blacklist/list", async (HttpRequest request) =>
                Answer.Ok((await Answer.Body<PFSTSettings>(request)).Apply(store.List<BlackList>().Select(b => Fill(store, b)))));
            app.MapGet("api/blacklist/{id:int}", (int id) => Answer.Found(Fill(store, store.Find<BlackList>(id))));
            app.MapPost("api/blacklist/save", async (HttpRequest request) =>
            {
                var record = await Answer.Body<BlackList>(request);
                if (record.ClientID == null && record.AccountID == null && record.SourceAccountID == null && record.ExchangeID == null
                    && string.IsNullOrWhiteSpace(record.IPAddr) && string.IsNullOrWhiteSpace(record.Contact))
                    return Answer.Fail<BlackList>(400, "Укажите клиента, счет, обмен, IP адрес или контакт");
                var known = store.Find<BlackList>(record.ID);
                if (record.ID != 0 && known == null)
                    return Answer.Fail<BlackList>(404, "Not found");
                record.Stamp = known?.Stamp ?? DateTime.UtcNow;
                record.Count = known?.Count ?? 0;
                record.ManagerID = known?.ManagerID ?? store.One<ManagerSettings>().Manager?.ID;
                return Answer.Ok(Fill(store, store.Save(record)));
            });
            app.MapGet("api/blacklist/delete/{id:int}", (int id) =>
            {
                var record = Fill(store, store.Find<BlackList>(id));
                return record != null && store.Delete<BlackList>(id) ? Answer.Ok(record) : Answer.Fail<BlackList>(404, "Not found");
            });

            // Reviews.
            app.MapPost("api/review", async (HttpRequest request) =>
                Answer.Ok((await Answer.Body<PFSTSettings>(request)).Apply(store.List<Review>().Select(r => Fill(store, r)))));
            app.MapPost("api/review/update", async (HttpRequest request) =>
            {
                var review = await Answer.Body<Review>(request);
                if (string.IsNullOrWhiteSpace(review.Post))
                    return Answer.Fail<Review>(400, "Пустой текст отзыва");
                var known = store.Find<Review>(review.ID);
                if (review.ID != 0 && known == null)
                    return Answer.Fail<Review>(404, "Not found");
                // A review written here (no client) is the service's own: it is the signed-in manager's.
                if (review.ClientID == 0)
                    review.ClientID = store.One<ManagerSettings>().Manager?.ID ?? 0;
                review.ClientAddress = known?.ClientAddress;
                review.Client = null;
                if (review.Stamp == default)
                    review.Stamp = DateTime.UtcNow;
                return Answer.Ok(Fill(store, store.Save(review)));
            });
            app.MapGet("api/review/delete/{id:int}", (int id) =>
            {
                var review = Fill(store, store.Find<Review>(id));
                return review != null && store.Delete<Review>(id) ? Answer.Ok(review) : Answer.Fail<Review>(404, "Not found");
            });
        }

        /// <summary>Adds the record to a list of records keyed by string ids, or replaces the one with its id.</summary>
        static T Put<T>(List<T> list, T record, Predicate<T> same)
        {
            lock (list)
            {
                var index = list.FindIndex(same);
                if (index < 0)
                    list.Add(record);
                else
                    list[index] = record;
            }
            return record;
        }

        /// <summary>A client as its id and name only, for links inside other records.</summary>
        static Client Short(Client client) => client == null ? null : new Client { ID = client.ID, Name = client.Name, Own = client.Own, Created = client.Created };

        static Client Fill(Store store, Client client)
        {
            if (client == null)
                return null;
            if (client.User?.Id != null)
                client.User = store.List<User>().FirstOrDefault(u => u.Id == client.User.Id) ?? client.User;
            if (client.Referral != null)
                client.Referral = Fill(store, store.Find<ReferralView>(client.Referral.ID)) ?? client.Referral;
            if (client.ProfitCurID != null)
                client.ProfitCur = store.Find<Currency>((long)client.ProfitCurID);
            return client;
        }

        static ReferralView Fill(Store store, ReferralView referral)
        {
            if (referral?.Owner != null)
                referral.Owner = Short(store.Find<Client>(referral.Owner.ID)) ?? referral.Owner;
            return referral;
        }

        static PaySysAccount Fill(Store store, PaySysAccount account)
        {
            if (account == null)
                return null;
            account.PaySystem ??= store.Find<PaySysInfo>((long)account.PaySystemID);
            if (account.CurrencyID != null)
                account.Currency ??= store.Find<Currency>((long)account.CurrencyID);
            return account;
        }

        static BlackList Fill(Store store, BlackList record)
        {
            if (record == null)
                return null;
            record.Client = record.ClientID == null ? null : Short(store.Find<Client>(record.ClientID.Value));
            record.Account = record.AccountID == null ? null : Fill(store, store.Find<PaySysAccount>(record.AccountID.Value));
            record.SourceAccount = record.SourceAccountID == null ? null : Fill(store, store.Find<PaySysAccount>(record.SourceAccountID.Value));
            record.Exchange = record.ExchangeID == null ? null : store.Find<Exchange>(record.ExchangeID.Value);
            record.Manager = record.ManagerID == null ? null : Short(store.Find<Client>(record.ManagerID.Value));
            return record;
        }

        static Review Fill(Store store, Review review)
        {
            if (review != null)
                review.Client = Short(store.Find<Client>(review.ClientID));
            return review;
        }
    }
}
