/*
 * A Blazor page for creating a balance adjustment or showing a saved one. A timer reloads the pay
 * systems and managed accounts every five seconds. Picking an account copies its currency, pay
 * system and owner onto the adjustment and fetches that account's balance. Changing the delta
 * recomputes a price from the currency's current rate. Saving needs a PIN when the server answers
 * 401.
 */
using Microsoft.AspNetCore.Components;
using manager.client.Shared;
using manager.client.Templates;
using shared;
using templates;

namespace manager.client.Pages
{
    public partial class BalanceAdjustmentPage : IDisposable
    {
        [Parameter]
        public string id { get; set; }
        [Inject]
        LocalStorage storage { get; set; }
        [Inject]
        IManagerRepository repository { get; set; }
        /// <summary>
        /// PIN dialog that `save` opens when the server rejects the submitted PIN with code 401.
        /// </summary>
        DialogPIN saveAdjPIN;
        String PIN { get; set; }

        List<PaySysManagedAccount> accounts { get; set; }
        List<PaySysInfo> paySys { get; set; }
        /// <summary>
        /// Choosing an account fills the adjustment's linked fields. `Single` throws unless exactly
        /// one loaded account has that ID.
        /// </summary>
        int AccountID
        {
            get { return adj?.AccountID ?? 0; }
            set
            {
                if (adj != null)
                {
                    adj.AccountID = value;
                    adj.Account = accounts.Single(a => a.ID == value);
                    adj.Currency = adj.Account.Currency;
                    adj.CurrencyID = adj.Currency.ID;
                    adj.PaySystem = adj.Account.PaySystem;
                    adj.PaySystemID = adj.PaySystem.ID;
                    adj.Owner = adj.Account.Account.Client;
                    adj.OwnerID = adj.Owner.ID;
                    getBalance();
                }
            }
        }

        Money Price { get; set; }
        /// <summary>
        /// Each write to the delta also starts a price recalculation through `priceUpdate`.
        /// </summary>
        decimal Delta
        {
            get { return adj?.DeltaValue ?? 0; }
            set
            {
                if (adj != null)
                {
                    adj.DeltaValue = value;
                    priceUpdate();
                }
            }
        }
        /// <summary>
        /// Shows and edits the base-currency price in the display currency when the two differ and
        /// a positive rate is set. Otherwise the raw price is used.
        /// </summary>
        private decimal EditPrice
        {
            get
            {
                if (adj != null && storage?.Settings != null && storage.Settings.BaseCurrency.ID != storage.Settings.DisplayBaseCurrency.ID
                    && storage.Settings.DisplayBaseCurrencyPrice != null && storage.Settings.DisplayBaseCurrencyPrice > 0)
                {
                    // Example: a price of 100 at a display rate of 2 shows as 50, rounded to the
                    // display currency's decimals.
                    return Math.Round(adj.Price / storage.Settings.DisplayBaseCurrencyPrice.Value,
                        storage.Settings.DisplayBaseCurrency.PayRoundDecimal);
                }
                return adj?.Price ?? 0;
            }
            set
            {
                if (adj != null)
                {
                    if (adj != null && storage?.Settings != null && storage.Settings.BaseCurrency.ID != storage.Settings.DisplayBaseCurrency.ID
                        && storage.Settings.DisplayBaseCurrencyPrice != null && storage.Settings.DisplayBaseCurrencyPrice > 0)
                    {
                        // Reverse of the getter: entering 50 at rate 2 stores 100, rounded to the
                        // base currency's decimals.
                        adj.Price = Math.Round(value * storage.Settings.DisplayBaseCurrencyPrice.Value,
                            storage.Settings.BaseCurrency.PayRoundDecimal);
                    }
                    else adj.Price = value;
                }
            }
        }

        Result<BalanceAdjustment> answer { get; set; }
        Balance balance { get; set; }

        PageRefresh refresher;

        /// <summary>
        /// Stays true until a successful save assigns `id`.
        /// </summary>
        bool isNew => string.IsNullOrWhiteSpace(id);

        public void Dispose()
        {
            refresher?.Dispose();
        }

        protected override void OnInitialized()
        {
            // Starts the 5000 ms reload timer; `Dispose` stops it.
            refresher = PageRefresh.Run(refresh, 5000);
            Price = new Money(0, storage.Settings.BaseCurrency);
        }

        protected async override Task OnInitializedAsync()
        {
            // A new adjustment is built locally and nothing is fetched. Account and pay system
            // lists then come only from the timer.
            if (string.IsNullOrWhiteSpace(id))
            {
                adj = new BalanceAdjustment()
                {
                    Type = BalanceAdjustmentTypes.Manual,
                    Manager = storage.Settings.Manager,
                };
            }
            else
            {
                await refresh();
                await loadadj();
            }
        }

        private async Task loadadj()
        {
            if (isNew)
            {
                // "Сброс" of a new adjustment: the blank one again, without the last account's
                // balance and price.
                balance = null;
                Price = new Money(0, storage.Settings.BaseCurrency);
                await OnInitializedAsync();
                return;
            }
            // `id` must parse as an integer here; `int.Parse` throws otherwise.
            adj = await repository.GetBalanceAdjustment(int.Parse(id));
            StateHasChanged();
            await getBalance();
        }

        protected override void OnParametersSet()
        {
        }

        protected async Task refresh()
        {
            // Only `.Value` is read, without checking the result code.
            paySys = (await repository.GetPaySystems()).Value;
            accounts = await repository.GetManagedAccounts();
            StateHasChanged();
        }

        BalanceAdjustment adj;

        async Task save()
        {
            // Tries the PIN held so far. Only a 401 reply opens the dialog; other failures stay in
            // `answer` for display.
            if ((await submitSaveAdj(PIN)).Code == 401) await saveAdjPIN.Open();
        }

        async Task<Result> submitSaveAdj(string PIN)
        {
            answer = null;
            // Clearing `answer` first hides the previous reply while the request runs. A copy of
            // the data is sent.
            answer = await repository.CreateBalanceAdjustment(PIN, adj.CloneData());
            if (answer.Success)
            {
                adj = answer.Value;
                // The server's returned adjustment replaces the local one, and the page switches
                // to its saved ID.
                id = adj.ID.ToString();
            }
            StateHasChanged();
            return answer;
        }

        private async Task getBalance()
        {
            // The balance is cleared so the provider balance of a previous account is not shown. A
            // reply for an account no longer chosen is dropped.
            var accountId = AccountID;
            balance = null;
            var b = await repository.GetAccountBalance(accountId);
            if (accountId == AccountID)
                balance = b;
            StateHasChanged();
        }

        private async Task priceUpdate()
        {
            Price = new Money(0, storage.Settings.BaseCurrency);
            // Price is reset to zero first, so a failed rate lookup leaves zero rather than an old
            // value.
            var cur = await repository.GetActualCurrencyPrice(adj.CurrencyID);
            if (cur.Code == 0)
            {
                // Example: a rate of 1.5 and a delta of 20 give a price of 30, in the rate's
                // currency.
                Price = new Money(cur.Value.Sum * Delta, cur.Value.Currency);
                StateHasChanged();
            }
        }

        void setDiff()
        {
            // Sets the delta to the read value minus the operative value, with a missing read
            // value counted as 0. For example, 120 − 100 gives 20, which then triggers a price
            // update.
            Delta = (adj.Account.ReadedValue ?? 0) - adj.Account.OperativeValue;
        }
    }
}
