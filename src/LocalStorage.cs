/*
 * Holds client-side state for the manager UI in one object: cached tables, the current user,
 * settings, scratch dictionaries, and a stack of visited locations. The stack is fed by the
 * NavigationManager LocationChanged event and drives GoBack. Settings start empty and are replaced
 * from the repository only after ReadUser finds a logged-in user, or when UpdateSettings is
 * called. Settings reads go through this local copy, and writes update it before the repository is
 * called. The DisplaySum, ShowSum and DisplayAsBase helpers convert amounts held in the base
 * currency into the display currency, using the price kept in Settings.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using shared;
using shared.PFST;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using templates;

namespace manager
{
    public class LocalStorage
    {
        protected IManagerRepository repository;
        protected NavigationManager navigation;
        public PFSTTable<CourseCalcManager> Courses { get; set; }
        public PFSTTable<Transfer> Transfers { get; set; }
        public PFSTTable<Exchange> Exchanges { get; set; }
        public PFSTTable<BalanceAdjustment> BalanceAdjustments { get; set; }
        public PFSTTable<CostBalance> CostBalances { get; set; }
        public PFSTTable<BlackList> BlackList { get; set; }

        public List<CurInfo> Currencies { get; set; }
        public ManagerSettings Settings { get; set; }
        public UserView User { get; set; }
        public List<Exchange> ActiveExchanges { get; set; }
        public PFSTTable<PaySysManagedAccount> ManagedAccounts { get; set; }
        public PFSTTable<QueryClient> Clients { get; set; }
        public PFSTTable<PaySysAccount> Accounts { get; set; }
        public IEnumerable<Notification> Notifications { get; set; }
        public DateTime LastNotifiStamp { get; set; }
        public Dictionary<string, object> Lists { get; set; }
        public Dictionary<string, object> Objects { get; set; }
        public Report Report { get; set; }
        public string PIN { get; set; }
        public DateTime PINStamp { get; set; }
        public Transfer ManualTransfer { get; set; }
        public string RecipientRole { get; set; }


        /// <summary>
        /// Each location the app navigates to is pushed here, so the top of the stack is always the
        /// current page.
        /// </summary>
        protected Stack<string> pagehistory = new Stack<string>();

        public LocalStorage(IManagerRepository repository, NavigationManager navigation)
        {
            Lists = new Dictionary<string, object>();
            Objects = new Dictionary<string, object>();
            this.repository = repository;
            this.navigation = navigation;
            this.navigation.LocationChanged += Navigation_LocationChanged;
            // Logged = null means the user has not been read yet; ReadUser treats null as the
            // trigger to query the repository.
            User = new UserView() { Logged = null };
            Settings = new ManagerSettings();

        }
        private void Navigation_LocationChanged(object sender, LocationChangedEventArgs e)
        {
            pagehistory.Push(e.Location);
        }

        public async Task UpdateSettings()
        {
            var response = await repository.GetSettings();
            // Settings are replaced only when the response Code is 0; on any other code the
            // previous settings stay in place.
            if (response.Code == 0)
                Settings = response.Value;
        }
        /// <summary>
        /// Pops the current page, then pops the previous one and navigates to it without a forced
        /// reload or history replacement. Navigating fires LocationChanged, which pushes the
        /// previous page back, so it becomes the new top. With one entry or none it does nothing.
        /// </summary>
        internal void GoBack()
        {
            if (pagehistory.Count > 1)
            {
                pagehistory.Pop();
                string newLocation = pagehistory.Pop();
                navigation.NavigateTo(newLocation, false, false);
            }
        }

        public async Task<Result<Settings>> SetSetting(Settings setting)
        {
            // The local cache is updated before the repository call, so the new value is visible
            // even if the server call then fails.
            Settings.Settings[setting.ID] = setting;
            return await repository.SetSetting(setting);
        }
        public async Task<string> SetString(string id, string val)
        {
            return (await SetSetting(new Settings() { ID = id, StringValue = val })).Value.StringValue;
        }
        /// <summary>
        /// Returns the cached value when the key exists. Otherwise it stores def through SetString
        /// and returns the StringValue from the repository's reply, so a missing key is created on
        /// first read.
        /// </summary>
        public async Task<String> GetString(string id, string def)
        {
            if (Settings?.Settings?.ContainsKey(id) ?? false)
                return Settings.Settings[id].StringValue;
            return await SetString(id, def);
        }

        public async Task ReadUser(bool force = false)
        {
            // force clears Logged so the block below runs again even after a user has already been
            // loaded.
            if (force)
                User.Logged = null;
            if (User.Logged == null)
            {
                // run only once, при старте
                try
                {
                    var userview = await repository.GetUser();
                    // A null userview leaves the current User in place, so Logged stays null and
                    // the next call tries again.
                    if (userview != null)
                        User = userview;
                    if (User.Logged == true)
                        await UpdateSettings();
                }
                catch (Exception ex)
                {
                    // Failures are only written to the console; the caller gets no exception, and
                    // User keeps whatever state it had.
                    System.Console.WriteLine("UserView update error " + ex.Message);
                }
            }
        }

        public Money DisplaySum(Money sum)
        {
            if (sum == null)
                return new Money(decimal.Zero, Settings?.DisplayBaseCurrency ?? new Currency());
            return DisplaySum(sum.Sum, sum.Currency);
        }
        /// <summary>
        /// Converts only when all of these hold: a base currency is set, the amount is in that
        /// currency, the display currency differs from it, and the display price is positive. For
        /// example, 1000 in base with DisplayBaseCurrencyPrice 50 becomes 20 in
        /// DisplayBaseCurrency. In every other case the amount is returned unchanged, with an empty
        /// Currency substituted for a null one.
        /// </summary>
        public Money DisplaySum(decimal sum, Currency currency)
        {
            if (Settings?.BaseCurrency != null && currency?.ID == Settings.BaseCurrency.ID
                && Settings?.DisplayBaseCurrency?.ID != Settings?.BaseCurrency?.ID
                && Settings?.DisplayBaseCurrencyPrice > 0)
            {
                return new Money(sum / Settings.DisplayBaseCurrencyPrice.Value, Settings.DisplayBaseCurrency);
            }
            return new Money(sum, currency??new Currency());
        }
        public Money DisplaySum(decimal sum)
        {
            return DisplaySum(sum, Settings?.BaseCurrency);
        }
        /// <summary>
        /// A null sum renders as "---". A null currency falls back to the base currency, which
        /// DisplaySum may then convert to the display currency before formatting.
        /// </summary>
        public MarkupString ShowSum(decimal? sum, Currency currency = null, MoneyFormatVariants format = MoneyFormatVariants.Pay, bool showCur = true)
        {
            if (sum == null)
                return new MarkupString("---");
            if (currency == null)
                currency = Settings?.BaseCurrency;
            return DisplaySum(sum.Value, currency).Html(format, showCur);
        }
        /// <summary>
        /// Multiplies by the currency's price to reach base units, then divides by the display
        /// price. For example, sum 10 at Price 3 gives 30 base, and with a display price of 2 the
        /// result is 15 in DisplayBaseCurrency. A null Price counts as 0. Without the needed
        /// settings the sum is returned with an empty Currency.
        /// </summary>
        public Money DisplayAsBase(decimal sum, CurInfo info)
        {
            if (Settings?.BaseCurrency != null && info.Currency != null && Settings?.DisplayBaseCurrencyPrice > 0)
            {
                return new Money(sum * info.Price.GetValueOrDefault() / Settings.DisplayBaseCurrencyPrice.Value, Settings.DisplayBaseCurrency);
            }
            return new Money(sum, new Currency());
        }
    }
}
