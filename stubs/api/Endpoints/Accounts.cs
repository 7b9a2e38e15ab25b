// Stand-in for the API server: the endpoints of the accounts pages (client and managed accounts,
// balance adjustments and history, limits, payment-system logins, photo authorization, tags).
// Records are kept by their ids; the linked records (pay system, currency, client, login, limits,
// tags) are joined in from the store when a record is answered.
using System.Net;
using System.Text;
using shared;
using shared.PFST;
using templates;

namespace api
{
    /// <summary>A managed account's balance change (the stand-in's record of BalanceDelta with its account).</summary>
    public class AccountBalanceDelta : BalanceDelta
    {
        public int ID { get; set; }
        public int AccountID { get; set; }
    }

    /// <summary>A client account of an exchange waiting for photo authorization, with its photos.</summary>
    public class AccountPhoto
    {
        public int ID { get; set; }
        public int ExchangeID { get; set; }
        public int AccountID { get; set; }
        public List<string> Images { get; set; }
        public CardCheckInfo CardCheck { get; set; }
        public string Message { get; set; }
        /// <summary>Set when the authorization was refused; the account then leaves the waiting list.</summary>
        public bool Refused { get; set; }
        /// <summary>Until when the client may still send photos.</summary>
        public DateTime Deadline { get; set; }
    }

    /// <summary>An image served under api/support/image/{Name}.</summary>
    public class StoredImage
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public string Data { get; set; }
    }

    public static class AccountsEndpoints
    {
        const int PageOfHistory = 20;

        public static void MapAccounts(this WebApplication app, Store store, Account account)
        {
            // Client accounts (payment-system accounts of anyone).
            app.MapPost("api/clientaccount", async (HttpRequest request) =>
            {
                var settings = await Answer.Body<PFSTSettings>(request);
                return Answer.Ok(settings.Apply(store.List<PaySysAccount>().Select(a => join(store, a)).ToList()));
            });
            app.MapGet("api/clientaccount/{id:int}", (int id) => Answer.Found(join(store, store.Find<PaySysAccount>(id))));
            app.MapPost("api/clientaccount/set", async (HttpRequest request) =>
            {
                var posted = await Answer.Body<PaySysAccount>(request);
                if (string.IsNullOrWhiteSpace(posted.Record))
                    return Answer.Fail<PaySysAccount>(400, "Не указан номер счета");
                posted.PaySystem = null;
                posted.Currency = null;
                posted.Client = null;
                posted.Tags = null;
                return Answer.Ok(join(store, store.Save(posted)));
            });

            // Managed accounts (our own accounts).
            app.MapGet("api/accounts", () => Answer.Ok(store.List<PaySysManagedAccount>().Select(m => join(store, m)).ToList()));
            app.MapPost("api/accounts", async (HttpRequest request) =>
            {
                var settings = await Answer.Body<PFSTSettings>(request);
                return Answer.Ok(settings.Apply(store.List<PaySysManagedAccount>().Select(m => join(store, m)).ToList()));
            });
            app.MapGet("api/accounts/{id:int}", (int id) =>
            {
                var managed = store.Find<PaySysManagedAccount>(id);
                return managed == null ? Results.NotFound() : Answer.Bare(join(store, managed));
            });
            app.MapPost("api/accounts/setmanagedaccount", async (HttpRequest request) =>
            {
                var posted = await Answer.Body<PaySysManagedAccount>(request);
                var stored = store.Find<PaySysManagedAccount>(posted.ID);
                if (stored == null)
                    return Answer.Fail<PaySysManagedAccount>(404, "Счет не найден");
                // The form sends its own fields; the balances and the provider stay as the server has them.
                posted.OperativeValue = stored.OperativeValue;
                posted.BlockedValue = stored.BlockedValue;
                posted.ReadedValue = stored.ReadedValue;
                posted.Provider = stored.Provider;
                return Answer.Ok(join(store, store.Save(strip(posted))));
            });
            app.MapPost("api/accounts/createmanagedaccount", async (HttpRequest request) =>
            {
                var posted = await Answer.Body<PaySysManagedAccount>(request);
                if (posted.Account == null || string.IsNullOrWhiteSpace(posted.Account.Record))
                    return Answer.Fail<PaySysManagedAccount>(400, "Не указан реквизит счета");
                if (posted.Account.CurrencyID == null || posted.Account.CurrencyID == CurrencyIds.None
                    || store.Find<Currency>((long)posted.Account.CurrencyID) == null)
                    return Answer.Fail<PaySysManagedAccount>(400, "Не выбрана валюта");
                if (posted.CredsID != 0 && store.Find<PaySysCreds>(posted.CredsID) == null)
                    return Answer.Fail<PaySysManagedAccount>(400, "Нет такой учетной записи");
                var payAccount = posted.Account;
                payAccount.ID = 0;
                payAccount.PaySystem = null;
                payAccount.Currency = null;
                payAccount.Client = null;
                payAccount.Tags = null;
                store.Save(payAccount);
                // A managed account is one of the pay accounts: it shares its ID.
                posted.ID = payAccount.ID;
                posted.LastUsing = DateTime.UtcNow;
                return Answer.Ok(join(store, store.Save(strip(posted))));
            });
            app.MapGet("api/accounts/balance/{id:int}", (int id) =>
            {
                var managed = store.Find<PaySysManagedAccount>(id);
                if (managed == null)
                    return Answer.Fail<Balance>(404, "Счет не найден");
                join(store, managed);
                return Answer.Ok(new Balance { Currency = managed.Currency, ReadedValue = managed.ReadedValue });
            });
            app.MapGet("api/accounts/balancehistory/{id:int}", (int id, int? page) =>
            {
                var managed = store.Find<PaySysManagedAccount>(id);
                if (managed == null)
                    return Answer.Fail<BalanceHistoryResponse>(404, "Счет не найден");
                var history = store.List<AccountBalanceDelta>().Where(d => d.AccountID == id).OrderByDescending(d => d.Stamp)
                    .Skip(Math.Max(page ?? 0, 0) * PageOfHistory).Take(PageOfHistory)
                    .Select(d => (BalanceDelta)joinTask(store, d)).ToList();
                return Answer.Ok(new BalanceHistoryResponse { Item1 = join(store, managed), Item2 = history });
            });
            app.MapGet("api/accounts/historyhtml/{id:int}", (int id) => Results.Text(historyHtml(store, id), "text/html", Encoding.UTF8));
            app.MapGet("api/accounts/sendcreds/{id:int}", (int id, string pin) =>
            {
                var check = account.CheckPin(pin);
                if (check.Fail)
                    return Answer.Fail<PaySysCreds>(check.Code, check.Description);
                var managed = store.Find<PaySysManagedAccount>(id);
                if (managed == null)
                    return Answer.Fail<PaySysCreds>(404, "Счет не найден");
                var creds = store.Find<PaySysCreds>(managed.CredsID);
                if (creds == null)
                    return Answer.Fail<PaySysCreds>(404, "У счета нет учетной записи");
                // The password goes to the manager by the service's own channel, not in the answer.
                return Answer.Ok(head(creds));
            });

            // Balance adjustments.
            app.MapPost("api/balanceadjustment", async (HttpRequest request) =>
            {
                var settings = await Answer.Body<PFSTSettings>(request);
                return Answer.Ok(settings.Apply(store.List<BalanceAdjustment>().Select(b => join(store, b)).ToList()));
            });
            app.MapGet("api/balanceadjustment/{id:int}", (int id) => Answer.Found(join(store, store.Find<BalanceAdjustment>(id))));
            app.MapPost("api/balanceadjustment/create", async (HttpRequest request, string pin) =>
            {
                var check = account.CheckPin(pin);
                if (check.Fail)
                    return Answer.Fail<BalanceAdjustment>(check.Code, check.Description);
                var adj = await Answer.Body<BalanceAdjustment>(request);
                var managed = store.Find<PaySysManagedAccount>(adj.AccountID);
                if (managed == null)
                    return Answer.Fail<BalanceAdjustment>(400, "Не выбран счет");
                if (adj.DeltaValue == 0)
                    return Answer.Fail<BalanceAdjustment>(400, "Не указана сумма изменения");
                join(store, managed);
                adj.ID = 0;
                adj.Stamp = DateTime.UtcNow;
                adj.CurrencyID = managed.Currency?.ID ?? adj.CurrencyID;
                adj.PaySystemID = managed.Account.PaySystemID;
                adj.OwnerID = managed.Account.ClientID;
                // Made by the signed-in manager when the form did not know them yet.
                adj.ManagerID ??= store.One<ManagerSettings>().Manager?.ID;
                store.Save(strip(adj));
                lock (managed)
                {
                    managed.OperativeValue += adj.DeltaValue;
                    store.Save(new AccountBalanceDelta
                    {
                        AccountID = managed.ID,
                        Stamp = adj.Stamp,
                        OperativeValue = managed.OperativeValue,
                        OperativeDelta = adj.DeltaValue,
                        BlockedValue = managed.BlockedValue,
                        BlockedDelta = 0,
                        ReadedValue = managed.ReadedValue,
                        ReadedDelta = 0
                    });
                }
                return Answer.Ok(join(store, adj));
            });
            app.MapGet("api/currency/actualprice/{id}", (CurrencyIds id) =>
            {
                var currency = store.Find<Currency>((long)id);
                if (currency == null)
                    return Answer.Fail<Money>(404, "Валюта не найдена");
                var baseCurrency = store.One<ManagerSettings>().BaseCurrency;
                if (baseCurrency != null && baseCurrency.ID == id)
                    return Answer.Ok(new Money(1, baseCurrency));
                var info = store.List<CurInfo>().FirstOrDefault(c => c.Currency?.ID == id && c.Price > 0);
                return info == null
                    ? Answer.Fail<Money>(404, "Нет цены валюты " + currency.AdminName)
                    : Answer.Ok(new Money(info.Price.Value, info.PriceCurrency ?? baseCurrency));
            });

            // Account limits and their kinds.
            app.MapGet("api/accounts/limitsettings", () => Answer.Ok(store.List<AccountLimitSetting>().Where(s => !s.Deleted).ToList()));
            app.MapPost("api/accounts/limitsettings", async (HttpRequest request) =>
            {
                var settings = await Answer.Body<PFSTSettings>(request);
                return Answer.Ok(settings.Apply(store.List<AccountLimitSetting>().Where(s => !s.Deleted).ToList()));
            });
            app.MapPost("api/accounts/limitsetting", async (HttpRequest request) =>
            {
                var setting = await Answer.Body<AccountLimitSetting>(request);
                if (string.IsNullOrWhiteSpace(setting.Name))
                    return Answer.Fail<AccountLimitSetting>(400, "Не указано наименование");
                return Answer.Ok(store.Save(setting));
            });
            app.MapPost("api/accounts/limitcreateupdate", async (HttpRequest request) =>
            {
                var limit = await Answer.Body<AccountLimit>(request);
                if (store.Find<PaySysManagedAccount>(limit.AccountID) == null)
                    return Answer.Fail<AccountLimit>(404, "Счет не найден");
                var setting = store.Find<AccountLimitSetting>(limit.SettingID);
                if (setting == null || setting.Deleted)
                    return Answer.Fail<AccountLimit>(400, "Нет такого вида лимита");
                limit.Setting = null;
                return Answer.Ok(join(store, store.Save(limit)));
            });
            app.MapGet("api/accounts/limitremove/{id:int}", (int id) =>
            {
                var limit = store.Find<AccountLimit>(id);
                if (limit == null || !store.Delete<AccountLimit>(id))
                    return Answer.Fail<AccountLimit>(404, "Лимит не найден");
                return Answer.Ok(limit);
            });

            // Logins of the payment systems.
            app.MapGet("api/accounts/creds", () =>
            {
                var creds = store.List<PaySysCreds>().Where(c => !c.Deleted).ToList();
                return Answer.Grid(creds);
            });
            app.MapGet("api/accounts/crednames", () =>
                Answer.Bare(store.List<PaySysCreds>().Where(c => !c.Deleted).Select(c => new PaySysCredsHead { ID = c.ID, Name = c.Name }).ToList()));
            app.MapPost("api/accounts/creds", async (HttpRequest request) =>
            {
                var creds = await Answer.Body<PaySysCreds>(request);
                if (creds.Deleted)
                {
                    if (!store.Delete<PaySysCreds>(creds.ID))
                        return Answer.Fail<PaySysCreds>(404, "Учетная запись не найдена");
                    return Answer.Ok(creds);
                }
                if (string.IsNullOrWhiteSpace(creds.Name))
                    return Answer.Fail<PaySysCreds>(400, "Не указано наименование");
                return Answer.Ok(store.Save(creds));
            });

            // Photo authorization of client accounts.
            app.MapGet("api/support/authphotos/{id:int}", (int id) => Answer.Bare(new AccountPhotosView
            {
                Exchange = id,
                Accounts = store.List<AccountPhoto>().Where(p => p.ExchangeID == id && !p.Refused).Select(p => photoView(store, p)).ToList()
            }));
            app.MapPost("api/support/authorize", async (HttpRequest request) =>
            {
                var view = await Answer.Body<AccountPhotoView>(request);
                // Confirming takes the PIN; a refusal is sent without one.
                if (view.State == AccountAuthStates.StatusPhotoAuthorizedConfirmed)
                {
                    var check = account.CheckPin(view.PIN);
                    if (check.Fail)
                        return Answer.Fail<AccountPhotoView>(check.Code, check.Description);
                }
                var payAccount = view.Account == null ? null : store.Find<PaySysAccount>(view.Account.ID);
                var photo = payAccount == null ? null : store.List<AccountPhoto>().FirstOrDefault(p => p.AccountID == payAccount.ID && !p.Refused);
                if (photo == null)
                    return Answer.Fail<AccountPhotoView>(404, "Счет не ожидает авторизации");
                payAccount.Authorized = view.State == AccountAuthStates.StatusPhotoAuthorizedConfirmed;
                photo.Refused = view.State == AccountAuthStates.StatusAuthorizeRefused;
                photo.Message = view.Message;
                var answer = photoView(store, photo);
                answer.State = view.State;
                return Answer.Ok(answer);
            });
            app.MapGet("api/support/authattemptextensiontime/{id:int}", (int id, int exchange) =>
            {
                var photo = store.List<AccountPhoto>().FirstOrDefault(p => p.AccountID == id && p.ExchangeID == exchange && !p.Refused);
                if (photo == null)
                    return Answer.Fail<bool>(404, "Счет не ожидает авторизации");
                photo.Deadline = (photo.Deadline > DateTime.UtcNow ? photo.Deadline : DateTime.UtcNow).AddMinutes(30);
                return Answer.Ok(true);
            });
            app.MapPost("api/support/updatecard", async (HttpRequest request) =>
            {
                var card = await Answer.Body<CardCheckInfo>(request);
                var photos = store.List<AccountPhoto>().Where(p => p.CardCheck?.ID == card.ID).ToList();
                if (string.IsNullOrWhiteSpace(card.ID) || photos.Count == 0)
                    return Answer.Fail<CardCheckInfo>(404, "Карта не найдена");
                foreach (var photo in photos)
                {
                    photo.CardCheck.CountryISO = card.CountryISO;
                    photo.CardCheck.BankName = card.BankName;
                }
                // The saved card's fields; Code 0 tells the save went through (the stored Code
                // is the card's check result).
                var saved = photos[0].CardCheck;
                return Answer.Ok(new CardCheckInfo { ID = saved.ID, CountryISO = saved.CountryISO, BankName = saved.BankName });
            });
            app.MapPost("api/support/uploadphoto/{id:int}", async (HttpRequest request, int id, int exchange) =>
            {
                var photo = store.List<AccountPhoto>().FirstOrDefault(p => p.AccountID == id && p.ExchangeID == exchange && !p.Refused);
                if (photo == null)
                    return Answer.Fail<string>(404, "Счет не ожидает авторизации");
                if (!request.HasFormContentType)
                    return Answer.Fail<string>(400, "Нет файла");
                var file = (await request.ReadFormAsync()).Files.GetFile("file");
                if (file == null || file.Length == 0)
                    return Answer.Fail<string>(400, "Нет файла");
                using var data = new MemoryStream();
                await file.CopyToAsync(data);
                var image = store.Save(new StoredImage
                {
                    ContentType = string.IsNullOrWhiteSpace(file.ContentType) ? "application/octet-stream" : file.ContentType,
                    Data = Convert.ToBase64String(data.ToArray())
                });
                image.Name = $"{id}-{image.ID}{Path.GetExtension(file.FileName)}";
                (photo.Images ??= new List<string>()).Add(image.Name);
                return Answer.Ok(image.Name);
            });
            app.MapGet("api/support/image/{name}", (string name) =>
            {
                var image = store.List<StoredImage>().FirstOrDefault(i => i.Name == name);
                return image == null ? Results.NotFound() : Results.File(Convert.FromBase64String(image.Data), image.ContentType);
            });

            // Tags and their links to records.
            app.MapGet("api/tags", (ObjectLinkTypes? type) =>
                Answer.Ok(store.List<Tag>().Where(t => type == null || t.Type == type).ToList()));
            app.MapPost("api/tags/save", async (HttpRequest request) =>
            {
                var tag = await Answer.Body<Tag>(request);
                if (string.IsNullOrWhiteSpace(tag.ShortContent))
                    return Answer.Fail<Tag>(400, "Не указана краткая надпись");
                return Answer.Ok(store.Save(tag));
            });
            app.MapGet("api/tags/delete/{id:int}", (int id) =>
            {
                var tag = store.Find<Tag>(id);
                if (tag == null)
                    return Answer.Fail<Tag>(404, "Тег не найден");
                store.Delete<Tag>(id);
                store.List<TagObject>().RemoveAll(l => l.TagID == id);
                return Answer.Ok(tag);
            });
            app.MapPost("api/tags/link", async (HttpRequest request) =>
            {
                var link = await Answer.Body<TagObject>(request);
                if (store.Find<Tag>(link.TagID) == null)
                    return Answer.Fail<TagObject>(404, "Тег не найден");
                var known = store.List<TagObject>().FirstOrDefault(l => l.ID == link.ID
                    || (l.TagID == link.TagID && l.LinkType == link.LinkType && l.LinkId == link.LinkId));
                if (known != null)
                {
                    known.Description = link.Description;
                    return Answer.Ok(join(store, known));
                }
                link.ID = 0;
                link.Tag = null;
                return Answer.Ok(join(store, store.Save(link)));
            });
            app.MapPost("api/tags/unlink", async (HttpRequest request) =>
            {
                var link = await Answer.Body<TagObject>(request);
                if (!store.Delete<TagObject>(link.ID))
                    return Answer.Fail<TagObject>(404, "Связь не найдена");
                return Answer.Ok(link);
            });
        }

        static PaySysAccount join(Store store, PaySysAccount account)
        {
            if (TransfersEndpoints.LinkAccount(store, account) == null)
                return null;
            account.Tags = tags(store, ObjectLinkTypes.Account, account.ID.ToString());
            return account;
        }

        static PaySysManagedAccount join(Store store, PaySysManagedAccount managed)
        {
            if (managed == null)
                return null;
            managed.Account = join(store, store.Find<PaySysAccount>(managed.ID));
            managed.PaySystem = managed.Account?.PaySystem;
            managed.PaySystemID = managed.Account?.PaySystemID ?? default;
            managed.Currency = managed.Account?.Currency;
            var creds = store.Find<PaySysCreds>(managed.CredsID);
            managed.Creds = creds == null ? null : head(creds);
            managed.Limits = store.List<AccountLimit>().Where(l => l.AccountID == managed.ID).Select(l => join(store, l)).ToList();
            managed.Tags = tags(store, ObjectLinkTypes.Account, managed.ID.ToString());
            return managed;
        }

        static BalanceAdjustment join(Store store, BalanceAdjustment adj)
        {
            if (adj == null)
                return null;
            adj.Account = join(store, store.Find<PaySysManagedAccount>(adj.AccountID));
            adj.Currency = store.Find<Currency>((long)adj.CurrencyID);
            adj.PaySystem = store.Find<PaySysInfo>((long)adj.PaySystemID);
            adj.Owner = adj.OwnerID == null ? null : store.Find<Client>(adj.OwnerID.Value);
            adj.Manager = adj.ManagerID == null ? null : store.Find<Client>(adj.ManagerID.Value);
            adj.Tags = tags(store, ObjectLinkTypes.BalanceAdjustment, adj.ID.ToString());
            return adj;
        }

        static AccountLimit join(Store store, AccountLimit limit)
        {
            limit.Setting = store.Find<AccountLimitSetting>(limit.SettingID);
            return limit;
        }

        static TagObject join(Store store, TagObject link)
        {
            link.Tag = store.Find<Tag>(link.TagID);
            return link;
        }

        static AccountBalanceDelta joinTask(Store store, AccountBalanceDelta delta)
        {
            delta.TransferTask = delta.TransferTaskID == null ? null : store.Find<TransferTask>(delta.TransferTaskID.Value);
            return delta;
        }

        static List<TagObject> tags(Store store, ObjectLinkTypes type, string id) =>
            store.List<TagObject>().Where(l => l.LinkType == type && l.LinkId == id).Select(l => join(store, l)).ToList();

        /// <summary>The login without its secrets.</summary>
        static PaySysCreds head(PaySysCreds creds) => new PaySysCreds
        {
            ID = creds.ID,
            Name = creds.Name,
            CredType = creds.CredType,
            PaySystemID = creds.PaySystemID,
            Login = creds.Login,
            Phone = creds.Phone,
            Email = creds.Email
        };

        /// <summary>A managed account as stored: the joined records are left out.</summary>
        static PaySysManagedAccount strip(PaySysManagedAccount managed)
        {
            managed.Account = null;
            managed.PaySystem = null;
            managed.Currency = null;
            managed.Creds = null;
            managed.Limits = null;
            managed.Tags = null;
            managed.Balances = null;
            return managed;
        }

        static BalanceAdjustment strip(BalanceAdjustment adj)
        {
            adj.Account = null;
            adj.Currency = null;
            adj.PaySystem = null;
            adj.Owner = null;
            adj.Manager = null;
            adj.Tags = null;
            return adj;
        }

        static AccountPhotoView photoView(Store store, AccountPhoto photo) => new AccountPhotoView
        {
            Account = join(store, store.Find<PaySysAccount>(photo.AccountID)),
            Images = photo.Images,
            CardCheck = photo.CardCheck,
            Message = photo.Message
        };

        /// <summary>The account's operations as the payment system's log shows them: an HTML table, newest first.</summary>
        static string historyHtml(Store store, int id)
        {
            var payAccount = join(store, store.Find<PaySysAccount>(id));
            if (payAccount == null)
                return "<p class=\"text-danger\">Счет " + id + " не найден</p>";
            var rows = store.List<AccountBalanceDelta>().Where(d => d.AccountID == id).OrderByDescending(d => d.Stamp).ToList();
            var html = new StringBuilder();
            html.Append("<h5>").Append(WebUtility.HtmlEncode($"{payAccount.PaySystem?.AdminName} {payAccount.Record} {payAccount.Currency?.SmallName}")).Append("</h5>");
            if (rows.Count == 0)
                return html.Append("<p>Операций нет</p>").ToString();
            html.Append("<table class=\"table table-sm\"><thead><tr><th>Время</th><th class=\"sum\">Сумма</th><th class=\"sum\">Баланс</th><th>Задача</th></tr></thead><tbody>");
            foreach (var row in rows)
                html.Append("<tr><td>").Append(row.Stamp.ToString("yyyy-MM-dd HH:mm:ss"))
                    .Append("</td><td class=\"sum\">").Append((row.OperativeDelta ?? 0).ToString("0.########", System.Globalization.CultureInfo.InvariantCulture))
                    .Append("</td><td class=\"sum\">").Append(row.OperativeValue.ToString("0.########", System.Globalization.CultureInfo.InvariantCulture))
                    .Append("</td><td>").Append(row.TransferTaskID?.ToString() ?? "").Append("</td></tr>");
            return html.Append("</tbody></table>").ToString();
        }
    }
}
