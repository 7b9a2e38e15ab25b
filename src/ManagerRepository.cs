/*
 * Gives a Blazor manager front end one object for reaching the back-end HTTP API, moving between
 * pages and driving a script-based editor. Almost every method builds a relative "api/..." route,
 * puts ids, enum names, flags or a pin into the path or query string, and hands it to one shared
 * HttpApiClient as a GET or as a POST whose body is the given object. Paged lists go out as POSTs
 * of PFSTSettings and come back as PFSTTable results wrapped in Result. The class also keeps its
 * own page history, filled from NavigationManager's LocationChanged event, so GoBack can return to
 * the previous route. A successful Login adds a DebugSession header to http.Http's defaults, which
 * then goes with every later request sent through that HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;
using shared;
using shared.PFST;
using templates;

namespace manager;

/// <summary>
/// Implements IManagerRepository with one thin method per server endpoint. Apart from the page
/// history and the header that Login adds, it holds no state, and no result is cached in this
/// class.
/// </summary>
public class ManagerRepository: IManagerRepository
{
    /// <summary>
    /// Shared API client. Every server call and the Serialize/Deserialize helpers go through it,
    /// and Login changes the default headers of its HttpClient.
    /// </summary>
    protected HttpApiClient http;
    
    /// <summary>
    /// Falls back to an empty string when the client or its BaseUrl is null, so callers can
    /// concatenate it without a null check.
    /// </summary>
    public string BaseUrl => http?.BaseUrl ?? "";

    /// <summary>
    /// Used only by the three Editor methods to call browser script.
    /// </summary>
    protected IJSRuntime js;
    /// <summary>
    /// Used for direct navigation and, through its LocationChanged event, to fill pagehistory.
    /// </summary>
    protected NavigationManager navigation;

    /// <summary>
    /// Visited locations with the newest on top. GoBack treats the top entry as the current page
    /// and the entry below it as the page to return to.
    /// </summary>
    protected Stack<string> pagehistory = new Stack<string>();
    
        /// <summary>
        /// The subscription is made here, so the history starts with the first location change
        /// after construction. The page shown when the object is created is never pushed.
        /// </summary>
        public ManagerRepository(HttpApiClient http, IJSRuntime js, NavigationManager navigation)
        {
            this.http = http;
            
            this.js = js;
            this.navigation = navigation;
            navigation.LocationChanged += navigationLocationChanged;
        }

        /// <summary>
        /// Pushes every location change, including the ones that GoBack and Go cause themselves.
        /// This is what keeps the current page on top of the stack.
        /// </summary>
        protected void navigationLocationChanged(object sender, LocationChangedEventArgs e)
        {
            pagehistory.Push(e.Location);
        }

        /// <summary>
        /// Needs at least two entries: the current page and one before it. With history [A, B, C]
        /// and C on top, C and B are popped and B is opened, and the resulting LocationChanged
        /// pushes B again, leaving [A, B]. With one entry or none, nothing happens.
        /// </summary>
        public void GoBack()
        {
            if (pagehistory.Count > 1)
            {
                // Discards the current page.
                pagehistory.Pop();
                // The target is popped as well, because navigating to it pushes it again through
                // the event handler. Leaving it on the stack would store it twice.
                var path = pagehistory.Pop();
                navigation.NavigateTo(path);
            }
        }

        /// <summary>
        /// Plain navigation. The event handler records the new location, so a page reached with Go
        /// can later be left with GoBack.
        /// </summary>
        public void Go(string path)
        {
            navigation.NavigateTo(path);
        }

        public Task<Result<PaySysAccount>> ClientAccountGet(int id)
        {
            return http.GetAsyncApi<PaySysAccount>($"api/clientaccount/{id}");
        }
        
        public Task<Result<PaySysAccount>> ClientAccountSet(PaySysAccount account)
        {
            return http.PostAsyncApi<PaySysAccount>("api/clientaccount/set", account);
        }

        /// <summary>
        /// Paged, filtered list. The PFSTSettings object is the POST body, and the reply is a
        /// PFSTTable page wrapped in a Result. The other PFSTSettings methods below follow the same
        /// pattern.
        /// </summary>
        public Task<Result<PFSTTable<PaySysAccount>>> ClientAccounts(PFSTSettings settings)
        {
            return http.PostAsyncApi<PFSTTable<PaySysAccount>>("api/clientaccount", settings);
        }

        /// <summary>
        /// Returns the bare object rather than a Result, so callers get no Code or Description to
        /// inspect. The same holds for the other methods that return unwrapped types through
        /// GetAsync or GetApi.
        /// </summary>
        public Task<List<Exchange>> GetActiveExchanges()
        {
            return http.GetAsync<List<Exchange>>("api/exchanges/active");
        }

        public Task<BalanceAdjustment> GetBalanceAdjustment(int id)
        {
            return http.GetApi<BalanceAdjustment>($"api/balanceadjustment/{id}");
        }

        public Task<Result<List<PaySysInfo>>> GetPaySystems()
        {
            return http.GetAsyncApi<List<PaySysInfo>>("api/support/paysystems");
        }
        
        public Task<List<PaySysManagedAccount>> GetManagedAccounts()
        {
            return http.GetApi<List<PaySysManagedAccount>>("api/accounts");
        }

        /// <summary>
        /// Overload taking settings. It POSTs to the same route that the parameterless version
        /// reads with GET, and it passes http.OptionsClient in place of the client's default
        /// options.
        /// </summary>
        public Task<Result<PFSTTable<PaySysManagedAccount>>> GetManagedAccounts(PFSTSettings settings)
        {
            return http.PostAsyncApi<PFSTTable<PaySysManagedAccount>>("api/accounts", settings, http.OptionsClient);
        }

        public Task<PaySysManagedAccount> GetManagedAccount(int id)
        {
            return http.GetAsync<PaySysManagedAccount>($"api/accounts/{id}");
        }


        /// <summary>
        /// Asks GetAsync for the Result wrapper type directly instead of using GetAsyncApi. For
        /// example, id 7 and page 2 give "api/accounts/balancehistory/7?page=2".
        /// </summary>
        public Task<Result<BalanceHistoryResponse>> GetAccountBalanceHistory(int id, int page)
        {
            return http.GetAsync<Result<BalanceHistoryResponse>>($"api/accounts/balancehistory/{id}?page={page}");
        }
        
        /// <summary>
        /// Passes http.OptionsClient, as CreateManagedAccount and the settings overload of
        /// GetManagedAccounts do.
        /// </summary>
        public Task<Result<PaySysManagedAccount>> SetManagedAccount(PaySysManagedAccount account)
        {
            return http.PostAsyncApi<PaySysManagedAccount>("api/accounts/setmanagedaccount", account, http.OptionsClient);
        }

        /// <summary>
        /// The pin goes into the query string exactly as given, with no escaping, while the
        /// adjustment itself is the POST body.
        /// </summary>
        public Task<Result<BalanceAdjustment>> CreateBalanceAdjustment(string pin, BalanceAdjustment adj)
        {
            return http.PostAsyncApi<BalanceAdjustment>("api/balanceadjustment/create?pin="+pin, adj);
        }

        public Task<Balance> GetAccountBalance(int id)
        {
            return http.GetApi<Balance>($"api/accounts/balance/{id}");
        }

        /// <summary>
        /// Enum arguments in interpolated routes are written with their ToString name, not their
        /// number, so the route carries the member name. GetObject is the one method here that
        /// casts an enum to int.
        /// </summary>
        public Task<Result<Money>> GetActualCurrencyPrice(CurrencyIds id)
        {
            return http.GetAsyncApi<Money>($"api/currency/actualprice/{id}");
        }

        public Task<Result<PFSTTable<BalanceAdjustment>>> GetBalanceAdjustments(PFSTSettings settings)
        {
            return http.PostAsyncApi<PFSTTable<BalanceAdjustment>>("api/balanceadjustment", settings);
        }

        public Task<Result<PFSTTable<QueryClient>>> GetClients(PFSTSettings settings)
        {
            return http.PostAsyncApi<PFSTTable<QueryClient>>("api/clients", settings);
        } 

        /// <summary>
        /// Passes http.Options explicitly, unlike most GET calls in this class.
        /// </summary>
        public Task<Result<Client>> GetClient(int id)
        {
            return http.GetAsyncApi<Client>($"api/clients/{id}", http.Options);
        }

        #region Currency 

        /// <summary>
        /// Reads the raw body as a string and deserializes it through the client rather than
        /// calling GetAsync. GetCurrencyBalanceHistory does the same.
        /// </summary>
        public async Task<List<Currency>> GetCurrencies()
        {
            var data = await http.GetStringAsync("api/currency/get");
            return http.Deserialize<List<Currency>>(data);
        }

        /// <summary>
        /// A null systemId interpolates as an empty string, which gives "api/support/currencies/"
        /// with nothing after the slash.
        /// </summary>
        public Task<Result<List<Currency>>> GetCurrencies(PaySystemIds? systemId)
        {
            return http.GetAsyncApi<List<Currency>>($"api/support/currencies/{systemId}");
        }

        #endregion

        /// <summary>
        /// UpdatePrice, RefreshChains and RefreshCourses are all GETs keyed by the currency's enum
        /// name; only the route segment and the result type differ.
        /// </summary>
        public Task<Result<CourseChainInfo>> UpdatePrice(CurrencyIds id)
        {
            return http.GetAsyncApi<CourseChainInfo>($"api/coursechain/updateprice/{id}");
        }

        public Task<Result<CourseChainInfo>> RefreshChains(CurrencyIds id)
        {
            return http.GetAsyncApi<CourseChainInfo>($"api/coursechain/{id}");
        }
        
        public Task<Result<IEnumerable<OuterCourse>>> RefreshCourses(CurrencyIds id)
        {
            return http.GetAsyncApi<IEnumerable<OuterCourse>>($"api/coursechain/outercourses/{id}");
        }
       

        /// <summary>
        /// Delete, create and edit all POST the whole CourseChain object. Delete returns the chain,
        /// while the other two return CourseChainInfo.
        /// </summary>
        public Task<Result<CourseChain>> DeleteChain(CourseChain chain)
        {
            return http.PostAsyncApi<CourseChain>("api/coursechain/delete", chain);
        }

        public Task<Result<CourseChainInfo>> CreateChain(CourseChain chain)
        {
            return http.PostAsyncApi<CourseChainInfo>("api/coursechain/create", chain);
        }

        public Task<Result<CourseChainInfo>> EditChain(CourseChain chain)
        {
            return http.PostAsyncApi<CourseChainInfo>("api/coursechain/edit", chain);
        }

        /// <summary>
        /// Returns the response body as a string without deserializing it, as GetTransferRawHistory
        /// also does.
        /// </summary>
        public Task<string> GetAccountRawHistory(int id)
        {
            return http.GetStringAsync($"api/accounts/historyhtml/{id}");
        }

        /// <summary>
        /// The bool interpolates as "True" or "False". For example, id 4 with update true gives
        /// "api/accounts/transferinfohtml/4?update=True".
        /// </summary>
        public Task<string> GetTransferRawHistory(int id, bool update)
        {
            return http.GetStringAsync($"api/accounts/transferinfohtml/{id}?update={update}");
        }

        public Task<Result<PFSTTable<CourseCalcManager>>> GetCourses(PFSTSettings settings)
        {
            return http.PostAsyncApi<PFSTTable<CourseCalcManager>>("api/courses/curs", settings);
        }

        /// <summary>
        /// days is sent as the period query value, and the string body is deserialized through the
        /// client.
        /// </summary>
        public async Task<CurHistoryView> GetCurrencyBalanceHistory(CurrencyIds id, int days)
        {
            var data = await http.GetStringAsync($"api/currency/curhistory/{id}?period={days}");
            return http.Deserialize<CurHistoryView>(data);
        }

        /// <summary>
        /// loadFlows defaults to false, so callers that omit it still send "loadFlows=False".
        /// </summary>
        public Task<CurInfo> GetCurrencyInfo(CurrencyIds id, bool loadFlows = false)
        {
            return http.GetAsync<CurInfo>($"api/currency/{id}?loadFlows={loadFlows}");
        }

        public Task<Result<CourseCalc>> GetCourse(int id)
        {
            return http.GetAsyncApi<CourseCalc>($"api/courses/coursecalc/{id}");
        }

        public Task<Result<CourseCalc>> GetDirection(CurrencyIds source, CurrencyIds dest)
        {
            // Both currencies go into the query string by enum name.
            return http.GetAsyncApi<CourseCalc>($"api/courses/direction?source={source}&dest={dest}");
        }

        public Task<Result<PFSTTable<Exchange>>> GetExchanges(PFSTSettings settings)
        {
            return http.PostAsyncApi<PFSTTable<Exchange>>("api/exchanges", settings);
        }

        public Task<Exchange> GetExchange(int id)
        {
            return http.GetApi<Exchange>($"api/exchanges/{id}");
        }

        public Task<Result<TransferTask>> GetTask(int id)
        {
            return http.GetAsyncApi<TransferTask>($"api/transfertask/{id}");
        }

        /// <summary>
        /// The pin rides in the query string and the replacement account is the POST body.
        /// TaskChangeDest follows the same pattern.
        /// </summary>
        public Task<Result<TransferTask>> TaskChangeSource(int id, string pin, PaySysAccount source)
        {
            return http.PostAsyncApi<TransferTask>($"api/transfertask/changesource/{id}?pin={pin}", source);
        }

        public Task<Result<TransferTask>> TaskChangeDest(int id, string pin, PaySysAccount dest)
        {
            return http.PostAsyncApi<TransferTask>($"api/transfertask/changedestination/{id}?pin={pin}", dest);
        }

        public Task<Result<PaySysAccount>> TaskFillDest(int id)
        {
            return http.GetAsyncApi<PaySysAccount>($"api/transfertask/filldest/{id}");
        }

        public Task<Result<PaySysAccount>> TaskFillSource(int id)
        {
            return http.GetAsyncApi<PaySysAccount>($"api/transfertask/fillsource/{id}");
        }

        /// <summary>
        /// Unlinking is a GET that carries the pin. LinkTransfer puts both the transfer id and the
        /// task id in the path.
        /// </summary>
        public Task<Result<TransferTask>> TaskUnlinkTransfer(int transferId, string pin)
        {
            return http.GetAsyncApi<TransferTask>($"api/transfertask/unlinktask/{transferId}?pin={pin}");
        }

        public Task<Result<PFSTTable<BalanceClientView>>> GetClientBalanceHistory(PFSTSettings settings)
        {
            return http.PostAsyncApi<PFSTTable<BalanceClientView>>("api/clients/balancehistory", settings);
        }


        /// <summary>
        /// Simple GET overload: the client id goes in the path, with page and count in the query,
        /// instead of a PFSTSettings body.
        /// </summary>
        public Task<Result<IEnumerable<BalanceClientView>>> GetClientBalanceHistory(int clientid, int page, int count)
        {
            return http.GetAsyncApi<IEnumerable<BalanceClientView>>($"api/clients/balancehistory/{clientid}?page={page}&count={count}");
        }

        public Task<IEnumerable<ReferralView>> GetClientReferrals(int id)
        {
            return http.GetAsync<IEnumerable<ReferralView>>($"api/clientaccount/referrals/{id}");
        }

        /// <summary>
        /// period defaults to 5 and count to 10. The average flag goes out as "True" or "False".
        /// </summary>
        public async Task<Result<List<ViewActualOuterCourses>>> GetCourseConcurrents(int id, bool average, DateTime stamp, int period=5, int count=10)
        {
            // DateTime.MinValue means no stamp: the stamp parameter is still sent, but empty, as
            // "stamp=". Any other stamp is written with the default ToString of the current
            // culture and is not escaped.
            var dt = stamp==DateTime.MinValue ? "" : stamp.ToString();
           return await http.GetAsyncApi<List<ViewActualOuterCourses>>($"api/courses/concurrent?courseid={id}&stamp={dt}&period={period}&count={count}&average={average}");
        }

        public Task<Result<Course>> CourseAdvanceUpdate(Course advance)
        {
            return http.PostAsyncApi<Course>("api/courses/advancecalccourse", advance);
        }

        public Task<Result<ManagerSettings>> GetSettings()
        {
            return http.GetAsyncApi<ManagerSettings>("api/space/getsettings");
        }
        
        public async Task<Result<Settings>> SetSetting(Settings setting)
        {
            return await http.PostAsyncApi<Settings>("api/space/setsetting", setting);
        }

        public async Task<UserView> GetUser()
        {
            return await http.GetAsync<UserView>("api/space/logged");
        }

        public async Task<List<Notification>> GetNotifications()
        {
            return await http.GetAsync<List<Notification>>("api/notifications");
        }

        /// <summary>
        /// The stamp is packed as two-digit day and month, a four-digit year, then 24-hour hours,
        /// minutes and seconds with no separators, so the path segment holds only digits.
        /// </summary>
        public async Task<List<Notification>> GetClientNotifications(DateTime stamp)
        {
            return await http.GetAsync<List<Notification>>("api/notifications/forclient/"+stamp.ToString("ddMMyyyyHHmmss"));
        }

        public async Task<List<CurInfo>> GetActualCurrencies()
        {
            return await http.GetAsync<List<CurInfo>>("api/currency/actual");
        }

        /// <summary>
        /// Casts the type to its integer value, so a member whose value is 3 gives
        /// "api/support/link/3/" followed by id. The id is appended without escaping.
        /// </summary>
        public async Task<string> GetObject(ObjectLinkTypes type, string id)
        {
            return await http.GetStringAsync("api/support/link/"+(int)type+"/" + id);
        }

        /// <summary>
        /// Sends the pin in the query string for the account given by id.
        /// </summary>
        public async Task<Result<PaySysCreds>> RequestCreds(int id, string pin)
        {
           return await http.GetAsyncApi<PaySysCreds>($"api/accounts/sendcreds/{id}?pin={pin}");
        }

        public async Task<ExchangeManage> GetExchangeManage(int id)
        {
            // Passes http.Options explicitly, as GetClient does.
            return await http.GetAsync<ExchangeManage>($"api/exchanges/manage/{id}",http.Options);
        }

        /// <summary>
        /// The state change is a GET that carries the state name and the pin in the query string.
        /// </summary>
        public async Task<ExchangeManage> ExchangeChangeState(int id, ExchangeStates state, string pin)
        {
            return await http.GetAsync<ExchangeManage>($"api/exchanges/changestate/{id}?state={state}&pin={pin}");
        }

        /// <summary>
        /// Uses http.OptionsClient for the review table.
        /// </summary>
        public async Task<Result<PFSTTable<Review>>> GetReviews(PFSTSettings settings)
        {
            return await http.PostAsyncApi<PFSTTable<Review>>("api/review", settings, http.OptionsClient);
        }

        public async Task<Result<Review>> ReviewDelete(int id)
        {
            return await http.GetAsyncApi<Review>($"api/review/delete/{id}");
        }

        public async Task<Result<Review>> ReviewUpdate(Review review)
        {
            return await http.PostAsyncApi<Review>($"api/review/update", review);
        }

        public async Task<List<RobotInfo>> GetRobots()
        {
           return await http.GetAsync<List<RobotInfo>>("api/robots");
        }

        /// <summary>
        /// RobotStart, RobotRestart and RobotStop differ only in the route verb, and each returns
        /// the robot's info.
        /// </summary>
        public async Task<Result<RobotInfo>> RobotStart(int id)
        {
            return await http.GetAsyncApi<RobotInfo>($"api/robots/start/{id}");
        }

        public async Task<Result<RobotInfo>> RobotRestart(int id)
        {
            return await http.GetAsyncApi<RobotInfo>($"api/robots/restart/{id}");
        }

        public async Task<Result<RobotInfo>> RobotStop(int id)
        {
            return await http.GetAsyncApi<RobotInfo>($"api/robots/stop/{id}");
        }

        /// <summary>
        /// alltypes goes out as "True" or "False". The reply is a map from CurrencyIds to a string.
        /// </summary>
        public async Task<Dictionary<CurrencyIds, string>> GetCurrencyList(bool alltypes)
        {
            return await http.GetAsync<Dictionary<CurrencyIds, string>>($"api/currency/list?alltypes={alltypes}");
        }

        /// <summary>
        /// The path holds the transfer id first and then the task id, followed by the pin in the
        /// query.
        /// </summary>
        public async Task<Result<TransferTask>> LinkTransfer(int transferId, int taskId, string pin)
        {
            return await http.GetAsyncApi<TransferTask>($"api/transfertask/linktask/{transferId}/{taskId}?pin={pin}");
        }

        public async Task<Result<Transfer>> GetTransfer(int id)
        {
            return await http.GetAsyncApi<Transfer>($"api/transfers/{id}");
        }

        public async Task<Result<PFSTTable<Transfer>>> GetTransfers(PFSTSettings settings)
        {
            return await http.PostAsyncApi<PFSTTable<Transfer>>("api/transfers", settings);
        }

        public async Task<List<WorkShiftGroup>> GetWorkShiftGroups()
        {
            return await http.GetAsync<List<WorkShiftGroup>>("api/workshift/groups");
        }

        public async Task<WorkShiftGroup> GetWorkShiftGroup(int id)
        {
            return await http.GetAsync<WorkShiftGroup>($"api/workshift/group/{id}");
        }

        public async Task<Result<WorkShiftGroup>> WorkShiftGroupCreate(WorkShiftGroup group)
        {
            return await http.PostAsyncApi<WorkShiftGroup>("api/workshift/groupcreate", group);
        }

        public async Task<Result<WorkShiftGroup>> WorkShiftGroupEdit(WorkShiftGroup group)
        {
            return await http.PostAsyncApi<WorkShiftGroup>("api/workshift/groupedit", group);
        }

        public async Task<Result<WorkShiftGroup>> WorkShiftGroupDelete(int id)
        {
            return await http.GetAsyncApi<WorkShiftGroup>($"api/workshift/groupdelete/{id}");
        }

        /// <summary>
        /// POSTs the group and gets the group back from the schedule generation route.
        /// </summary>
        public async Task<Result<WorkShiftGroup>> WorkShiftGenerateShedules(WorkShiftGroup group)
        {
            return await http.PostAsyncApi<WorkShiftGroup>("api/workshift/generatesheds", group);
        }

        /// <summary>
        /// A null id interpolates as empty, which gives "api/workshift/shedules/".
        /// </summary>
        public async Task<List<WorkShiftShedule>> GetWorkShiftShedules(int? id)
        {
            return await http.GetAsync<List<WorkShiftShedule>>($"api/workshift/shedules/{id}");
        }

        /// <summary>
        /// POSTs the schedule to delete and gets a list of schedules back.
        /// </summary>
        public async Task<Result<List<WorkShiftShedule>>> WorkShiftSheduleDelete(WorkShiftShedule shedule)
        {
            return await http.PostAsyncApi<List<WorkShiftShedule>>("api/workshift/sheduledelete", shedule);
        }

        public async Task<Result<PFSTTable<CostBalance>>> GetCostBalances(PFSTSettings settings)
        {
            return await http.PostAsyncApi<PFSTTable<CostBalance>>("api/costs/balances", settings);
        }

        public Task<List<Client>> GetOwnClients()
        {
            return http.GetAsync<List<Client>>("api/clients/owns");
        }

        /// <summary>
        /// Parameterless overload for all settings; the overload with an id reads one setting.
        /// </summary>
        public async Task<IEnumerable<AccrualDividendSetting>> GetDividendSettings()
        {
            return await http.GetApi<IEnumerable<AccrualDividendSetting>>("api/dividend/settings");
        }

        public async Task<AccrualDividendSetting> GetDividendSettings(int id)
        {
            return await http.GetApi<AccrualDividendSetting>($"api/dividend/settings/{id}");
        }

        /// <summary>
        /// The same id goes into both owner and profit, so id 12 gives
        /// "api/costs/create?owner=12&amp;profit=12". InventoryCreate does the same and adds the
        /// type name.
        /// </summary>
        public async Task<Result<CostCalculation>> CostCreate(int id)
        {
            return await http.GetAsyncApi<CostCalculation>($"api/costs/create?owner={id}&profit={id}");
        }

        public async Task<Result<AccrualDividend>> DividendCreate(int id)
        {
            return await http.GetAsyncApi<AccrualDividend>($"api/dividend/create/{id}");
        }

        /// <summary>
        /// Uses GetAsync with the Result type rather than GetAsyncApi, as CostDelete does.
        /// </summary>
        public async Task<Result<AccrualDividend>> DividendDelete(int id)
        {
            return await http.GetAsync<Result<AccrualDividend>>($"api/dividend/delete/{id}");
        }

        /// <summary>
        /// Builds the query from whichever optional values are present. With neither, the route is
        /// "api/costs/5"; with only portion 3, it is "api/costs/5?portion=3"; with both, it is
        /// "api/costs/5?start=&lt;stamp&gt;&amp;portion=3". The stamp uses default DateTime
        /// formatting and is not escaped.
        /// </summary>
        public async Task<CostCalculation> GetCostCalculation(int id, DateTime? stamp = null, int? portion = null)
        {
            string args = "";
            if (stamp.HasValue)
            {
                // When start is present, it always opens the query.
                args = $"?start={stamp}";
            }
            if (portion.HasValue)
            {
                // The empty-string check decides whether portion opens the query with '?' or joins
                // it with '&'.
                args = args == "" ? $"?portion={portion}" : args + $"&portion={portion}";
            }
            return await http.GetAsync<CostCalculation>($"api/costs/{id}{args}");
        }
        
        public async Task<Result<bool>> CostDelete(int id)
        {
            return await http.GetAsync<Result<bool>>($"api/costs/delete/{id}");
        }

        public async Task<Result<Course>> CourseCreate(CurrencyIds from, CurrencyIds to)
        {
            // Both currencies go into the query string by enum name.
            return await http.GetAsyncApi<Course>($"api/courses/create?fromid={from}&toid={to}");
        }

        public async Task<Result<Course>> CourseSet(Course course)
        {
            return await http.PostAsyncApi<Course>("api/courses/setcourse", course);
        }

        public async Task<Result<Course>> OutCourseChangeState(int id, bool active)
        {
            // active goes out as "True" or "False".
            return await http.GetAsyncApi<Course>($"api/courses/changestateoutcourse/{id}?active={active}");
        }

        public async Task<Result<Currency>> CurrencySet(Currency currency)
        {
            return await http.PostAsyncApi<Currency>("api/currency/setcurrency", currency);
        }

        public async Task<AccrualDividend> GetDividend(int id)
        {
            return await http.GetApi<AccrualDividend>($"api/dividend/{id}");
        }

        public async Task<IEnumerable<Client>> GetRoleMembers(string role)
        {
            // A null, empty or whitespace role drops the segment and reads
            // "api/clients/rolemembers"; "admin" gives "api/clients/rolemembers/admin". The
            // parameter is reassigned, so its original value is gone after this line.
            role = string.IsNullOrWhiteSpace(role) ? "" : "/" + role;
            return await http.GetAsync<IEnumerable<Client>>("api/clients/rolemembers"+role);
        }

        public async Task<Result<AccrualDividendSetting>> DividendSettingSave(AccrualDividendSetting setting)
        {
            return await http.PostAsyncApi<AccrualDividendSetting>("api/dividend/settingsave", setting);
        }

        public async Task<Result<AccrualDividendSetting>> DividendSettingDelete(int id)
        {
            return await http.GetAsyncApi<AccrualDividendSetting>($"api/dividend/settingdelete/{id}");
        }

        public async Task<ExchangeStatsView> GetStatistic()
        {
            return await http.GetAsync<ExchangeStatsView>("api/support/statistic");
        }

        /// <summary>
        /// The credentials go in the body as a dictionary with the keys "login" and "password". On
        /// success, the returned string is read as ';'-separated key=value pairs, and one value
        /// becomes a DebugSession header. The Result is returned either way, so callers must check
        /// Success.
        /// </summary>
        public async Task<Result> Login(string email, string password)
        {
            var data = await http.PostAsyncApi<string>("api/space/login", new Dictionary<string, string> { { "login", email }, { "password", password } });
            if (data.Success)
            {
                //Debug session rewrited 
                var pairs = data.Value.Split(";");
                // Maps each key to its value; a repeated key keeps the value of its last
                // occurrence.
                var sesid = new Dictionary<string, string>();
                foreach (var pair in pairs)
                {
                    // The split happens at every '=', so a segment like "a=b=c" yields three parts
                    // of which only "b" is kept as the value. A segment with no '=' is skipped.
                    var kv = pair.Split('=');
                    if (kv.Length >= 2)
                    {
                        sesid[kv[0]] = kv[1];
                    }

                }
                // If no segment contained '=', the dictionary is empty and First throws
                // InvalidOperationException.
                var value = sesid.Values.First();
                // Added to the HttpClient's default headers, so it goes with every later request
                // on http.Http. For example, "sid=abc;path=/" yields the keys sid and path, and
                // the value taken is the first one the dictionary enumerates.
                http.Http.DefaultRequestHeaders.Add("DebugSession", value); 
            }
            return data;
        }
        
        public async Task<bool> Logout()
        {
            // The comparison ignores letter case, so "True" and "TRUE" count as success. Any other
            // body returns false.
            return (await http.GetStringAsync("api/space/logout")).ToLower()=="true";
        }

        public async Task<SiteSettings> GetSiteSettings()
        {
            return await http.GetAsync<SiteSettings>("api/support/sitesettings");
        }

        /// <summary>
        /// Uses the same route as GetSiteSettings, but as a POST carrying the settings.
        /// </summary>
        public async Task<Result<SiteSettings>> SetSiteSettings(SiteSettings settings)
        {
           return await http.PostAsyncApi<SiteSettings>("api/support/sitesettings", settings);
        }

        /// <summary>
        /// A null id interpolates as empty, as it does in TaskChangeState, which also sends the
        /// state name and the pin.
        /// </summary>
        public async Task<Result<IEnumerable<TransferTaskStates>>> TaskGetNextStates(int? id)
        {
            return await http.GetAsyncApi<IEnumerable<TransferTaskStates>>($"api/transfertask/getnextstates/{id}");
        }

        public async Task<Result<IEnumerable<TransferTaskStates>>> TaskChangeState(int? id, TransferTaskStates state, string pin)
        {
            return await http.GetAsyncApi<IEnumerable<TransferTaskStates>>($"api/transfertask/changestate/{id}?state={state}&pin={pin}");
        }

        public async Task<Result<PFSTTable<BlackList>>> GetBlackList(PFSTSettings settings)
        {
            return await http.PostAsyncApi<PFSTTable<BlackList>>("api/blacklist/list", settings);
        }

        public async Task<Result<BlackList>> GetBlackListRecord(int id)
        {
            return await http.GetAsyncApi<BlackList>($"api/blacklist/{id}");
        }

        public async Task<Result<BlackList>> BlackListSave(BlackList record)
        {
           return await http.PostAsyncApi<BlackList>("api/blacklist/save", record);
        }

        /// <summary>
        /// POSTs a BlackListExchange and gets back a list of records.
        /// </summary>
        public async Task<Result<List<BlackList>>> BlackListAdd(BlackListExchange record)
        {
            return await http.PostAsyncApi<List<BlackList>>("api/blacklist/insert", record);
        }

        public async Task<Result<BlackList>> BlackListDelete(int id)
        {
            return await http.GetAsyncApi<BlackList>($"api/blacklist/delete/{id}");
        }

        /// <summary>
        /// Forwards to the client's serializer, passing opt on unchanged, null included.
        /// Deserialize does the same.
        /// </summary>
        public string Serialize(object data, JsonSerializerOptions opt = null)
        {
            return http.Serialize(data, opt);
        }

        public T Deserialize<T>(string json, JsonSerializerOptions opt = null)
        {
            return http.Deserialize<T>(json, opt);
        }


        public async Task<Result<List<RobotDebugLine>>> RobotStepDebug(int id)
        {
            return await http.GetAsyncApi<List<RobotDebugLine>>($"api/robots/stepdebug/{id}");
        }

        public async Task<List<Report>> GetReports()
        {
            return await http.GetApi<List<Report>>("api/report");
        }

        public async Task<Result<Report>> GenerateReport(IReport report)
        {
            return await http.PostAsyncApi<Report>("api/report/generate", report);
        }

        /// <summary>
        /// The pin goes in the query string, and the transfer is the POST body.
        /// </summary>
        public async Task<Result<Transfer>> TransferManualCreateUpdate(Transfer transfer, string pin)
        {
            return await http.PostAsyncApi<Transfer>("api/transfers/createupdate?pin="+pin, transfer);
        }

        public async Task<Result<List<SmsMessage>>> GetSMS()
        {
            return await http.GetAsyncApi<List<SmsMessage>>("api/support/sms");
        }

        public async Task<AccountPhotosView> GetAuthPhotos(int id)
        {
            return await http.GetAsync<AccountPhotosView>($"api/support/authphotos/{id}");
        }

        public async Task<Result<AccountPhotoView>> AccountAuthorize(AccountPhotoView account)
        {
            return await http.PostAsyncApi<AccountPhotoView>("api/support/authorize", account);
        }

        /// <summary>
        /// The id goes in the path and the exchange id in the query string.
        /// </summary>
        public async Task<Result<bool>> AuthAttemptExtensionTime(int id, int exchange)
        {
            return await http.GetAsyncApi<bool>($"api/support/authattemptextensiontime/{id}?exchange={exchange}");
        }

        public async Task<Result<BestCourseView>> BestChangeCourse(BestCourseViewRequest req)
        {
            return await http.PostAsyncApi<BestCourseView>("api/courses/bestcourses", req);
        }

        /// <summary>
        /// TaskBlockSum, TaskUnblockSum and TaskBlockingSum all return a BlockReserveSum and differ
        /// only in route.
        /// </summary>
        public async Task<Result<BlockReserveSum>> TaskBlockSum(int id)
        {
            return await http.GetAsyncApi<BlockReserveSum>($"api/transfertask/blocksum/{id}");
        }

        public async Task<Result<BlockReserveSum>> TaskUnblockSum(int id)
        {
            return await http.GetAsyncApi<BlockReserveSum>($"api/transfertask/unblocksum/{id}");
        }

        public async Task<Result<BlockReserveSum>> TaskBlockingSum(int id)
        {
            return await http.GetAsyncApi<BlockReserveSum>($"api/transfertask/getblocking/{id}");
        }

        public async Task<Result<List<OuterBlackList>>> GetExchangeBlackNotes(int id)
        {
            return await http.GetAsyncApi<List<OuterBlackList>>($"api/blacklist/exchangeblacknotes/{id}");
        }

        public async Task<Result<Exchange>> RecalcByOutTasks(int id)
        {
            return await http.GetAsyncApi<Exchange>($"api/exchanges/recalcbyouttasks/{id}");
        }

        public async Task<Result<TransferTask>> TaskNoCommission(int id)
        {
            return await http.GetAsyncApi<TransferTask>($"api/transfertask/nocommission/{id}");
        }

        public async Task<Result<TransferTask>> TaskCopy(int id)
        {
            return await http.GetAsyncApi<TransferTask>($"api/transfertask/copy/{id}");
        }

        /// <summary>
        /// The profit is scaled by 1000 and truncated toward zero by the int cast, so 0.0125
        /// becomes 12 and -0.0125 becomes -12. A value whose scaled form lies outside the int range
        /// throws OverflowException before any request is made. CourseCrossProfitChange and
        /// CourseTargetProfitChange use the same scaling.
        /// </summary>
        public async Task<Result<decimal>> CourseMinProfitChange(int id, decimal profit, CourseDirects direct)
        {
            return await http.GetAsyncApi<decimal>($"api/courses/changeminprofit/{id}?profit={(int)(profit*1000m)}&direct={direct}");
        }

        public async Task<Result<decimal>> CourseCrossProfitChange(int id, decimal profit, CourseDirects direct)
        {
            return await http.GetAsyncApi<decimal>($"api/courses/changecrossprofit/{id}?profit={(int)(profit*1000m)}&direct={direct}");
        }

        public async Task<Result<decimal>> CourseTargetProfitChange(int id, decimal profit)
        {
            return await http.GetAsyncApi<decimal>($"api/courses/changetargetprofit/{id}?profit={(int)(profit*1000m)}");
        }

        /// <summary>
        /// The Result&lt;object&gt; from GetAsyncApi is returned as the non-generic Result, so any
        /// payload is dropped for the caller.
        /// </summary>
        public async Task<Result> CourseActiveChange(int id, bool active)
        {
            return await http.GetAsyncApi<object>($"api/courses/changeactive/{id}?active={active}");
        }

        public async Task<CardCheckInfo> CheckCard(int id)
        {
            return await http.GetAsync<CardCheckInfo>($"api/support/checkcard/{id}");
        }

        /// <summary>
        /// A non-zero Code turns the failed Result into a new CardCheckInfo holding only that Code
        /// and Description. Callers therefore always receive a CardCheckInfo and read its Code.
        /// With Code 0, the server's object is returned.
        /// </summary>
        public async Task<CardCheckInfo> CardUpdate(CardCheckInfo card)
        {
            var result = await http.PostAsyncApi<CardCheckInfo>("api/support/updatecard", card);
            if (result.Code != 0)
            {
                return new CardCheckInfo() { Code = result.Code, Description = result.Description };
            }

            return result.Value;

        }

        public async Task<Result<List<AccrualDividend>>> DaySalaries(string stamp)
        {
            // The stamp is appended to the path as given; DayExpenses does the same.
            return await http.GetAsyncApi<List<AccrualDividend>>("api/dividend/daysalaries/"+stamp);
        }

        public async Task<Result<CurInfo>> CurrencySetBalanceDirect(CurrencyIds id, int direction)
        {
            // direction is a plain int in the query string.
            return await http.GetAsyncApi<CurInfo>($"api/currency/setbalancedirect/{id}?direction={direction}");

        }

        /// <summary>
        /// ticks comes first in the query, so each optional date is appended with '&amp;'. A bound
        /// equal to DateTime.MinValue is left out.
        /// </summary>
        public async Task<Result<List<CurBalanceFlows>>> CurrencyHistory(CurrencyIds id, DateTime start, DateTime end, int ticks = 50)
        {
            var args = "";
            if (start > DateTime.MinValue)
            {
                // The "o" format gives round-trip ISO 8601 text that contains colons and may
                // contain a '+' offset, so it is escaped; a ':' becomes "%3A".
                args += "&start=" + Uri.EscapeDataString(start.ToString("o"));
            }
            if (end > DateTime.MinValue)
            {
                args += "&end=" + Uri.EscapeDataString(end.ToString("o"));
            }
            return await http.GetAsyncApi<List<CurBalanceFlows>>($"api/currency/history/{id}?ticks={ticks}"+args);
        }

        public async Task<Result<CurrencyPriceHistory>> CurrencyPriceHistory(CurrencyIds id, DateTime end)
        {
            var args = "";
            if (end > DateTime.MinValue)
            {
                // end is the only query value here, so it opens with '?'.
                args += "?end=" + Uri.EscapeDataString(end.ToString("o"));
            }
            return await http.GetAsyncApi<CurrencyPriceHistory>($"api/currency/pricehistory/{id}"+args);
        }

        /// <summary>
        /// With no type, the route is "api/tags"; with a type, "?type=" and the member name are
        /// added.
        /// </summary>
        public async Task<Result<List<Tag>>> TagList(ObjectLinkTypes? type)
        {
            var args = "";
            if (type.HasValue)
            {
                args += $"?type={type}";
            }

            return await http.GetAsyncApi<List<Tag>>("api/tags" + args);
        }

        public async Task<Result<Tag>> TagSave(Tag tag)
        {
            return await http.PostAsyncApi<Tag>("api/tags/save", tag);
        }

        public async Task<Result<Tag>> TagGet(int id)
        {
            return await http.GetAsyncApi<Tag>($"api/tags/{id}");
        }

        public async Task<Result<Tag>> TagDelete(int id)
        {
            return await http.GetAsyncApi<Tag>($"api/tags/delete/{id}");
        }

        /// <summary>
        /// TagLink and TagUnlink both POST the TagObject and differ only in route.
        /// </summary>
        public async Task<Result<TagObject>> TagLink(TagObject link)
        {
            return await http.PostAsyncApi<TagObject>("api/tags/link", link);
        }

        public async Task<Result<TagObject>> TagUnlink(TagObject link)
        {
            return await http.PostAsyncApi<TagObject>("api/tags/unlink", link);
        }

        public async Task<Result<ExchangeProfit>> GetExchangeProfit(int id)
        {
            return  await http.GetAsyncApi<ExchangeProfit>($"api/exchanges/profit/{id}");
        }

        public async Task<Result<List<CourseRing>>> GetCourseRings()
        {
            return await http.GetAsyncApi<List<CourseRing>>("api/courses/rings");
        }

        /// <summary>
        /// The dates are handled as in CurrencyHistory. The options are a copy of http.Options with
        /// IncludeFields set, so the shared options object stays unchanged for other calls.
        /// </summary>
        public async Task<Result<Dictionary<CurrencyIds, (Currency , List<BestReserveHistoryLine> )>>> BestReserveHistory(DateTime start, DateTime end, int ticks = 50)
        {
            var args = "";
            if (start > DateTime.MinValue)
            {
                args += "&start=" + Uri.EscapeDataString(start.ToString("o"));
            }
            if (end > DateTime.MinValue)
            {
                args += "&end=" + Uri.EscapeDataString(end.ToString("o"));
            }
            // The pairs are value tuples (fields Item1, Item2), which the JSON reader skips unless told to read fields.
            return await http.GetAsyncApi<Dictionary<CurrencyIds, (Currency , List<BestReserveHistoryLine> )>>($"api/courses/bestreservehistory/?ticks={ticks}" + args, new JsonSerializerOptions(http.Options) { IncludeFields = true });
        }

        public async Task<Result<string>> ExchangeUpdateDesc(int id, string desc)
        {
            // The description string itself is the POST body.
            return await http.PostAsyncApi<string>($"api/exchanges/updatedescription/{id}", desc);
        }

        public async Task<Result<List<AccrualDividend>>> DayExpenses(string stamp)
        {
            return await http.GetAsyncApi<List<AccrualDividend>>("api/dividend/dayexpenses/" + stamp);
        }

        public async Task<Result<List<PaySysManagedAccount>>> GetSourcesForTask(int taskid)
        {
            // GetSourcesForTask and GetDestsForTask list the managed accounts offered for a task.
            return await http.GetAsyncApi<List<PaySysManagedAccount>>($"api/accounts/sourcesfortask/{taskid}");
        }

        public async Task<Result<List<PaySysManagedAccount>>> GetDestsForTask(int taskid)
        {
            return await http.GetAsyncApi<List<PaySysManagedAccount>>($"api/accounts/destsfortask/{taskid}");
        }

        public async Task<Result<TransferTask>> TaskChangeManagedSource(int taskid, int accountid, string pin)
        {
            // The chosen account id and the pin go in the query string; TaskChangeManagedDest does
            // the same for the destination.
            return await http.GetAsyncApi<TransferTask>($"api/transfertask/changemanagedsource/{taskid}?accountid={accountid}&pin={pin}");
        }

        public async Task<Result<TransferTask>> TaskChangeManagedDest(int taskid, int accountid, string pin)
        {
            return await http.GetAsyncApi<TransferTask>($"api/transfertask/changemanageddest/{taskid}?accountid={accountid}&pin={pin}");
        }

        public async Task<Result<List<OnRefDetailLine>>> OnRefDetails(string period)
        {
            // The period string is appended to the path as given, as in the other detail reports
            // below.
            return await http.GetAsyncApi<List<OnRefDetailLine>>("api/report/onrefdetails/"+period);
        }

        public async Task<Result<List<OnRefDetailLine>>> OnRefCreatedDetails(string period)
        {
            return await http.GetAsyncApi<List<OnRefDetailLine>>("api/report/onrefcreateddetails/"+period);
        }

        public async Task<Result<List<OnRefDetailLine>>> OnRefSuccessDetails(string period)
        {
            return await http.GetAsyncApi<List<OnRefDetailLine>>("api/report/onrefsuccessdetails/" + period);
        }

        public async Task<Result<List<AccrualDividend>>> ReferralDetails(string period)
        {
            return await http.GetAsyncApi<List<AccrualDividend>>("api/dividend/referraldetails/"+period);
        }

        public async Task<Result<CostCalculation>> InventoryCreate(int id, CostCalculationTypes type)
        {
           // The same id goes into both owner and profit, plus the calculation type name.
           return await http.GetAsyncApi<CostCalculation>($"api/costs/inventory?owner={id}&profit={id}&type={type}");
        }

        public async Task<Result<Exchange>> ExchangeClearManager(int exchangeid)
        {
            return  await http.GetAsyncApi<Exchange>($"api/exchanges/clearmanager/{exchangeid}");
        }

        public async Task<Result<List<AccountLimitSetting>>> LimitSettings()
        {
            return await http.GetAsyncApi<List<AccountLimitSetting>>("api/accounts/limitsettings");
        }

        /// <summary>
        /// POSTs to the same route that the parameterless overload reads with GET, and returns a
        /// table page.
        /// </summary>
        public async Task<Result<PFSTTable<AccountLimitSetting>>> LimitSettings(PFSTSettings settings)
        {
            return await http.PostAsyncApi<PFSTTable<AccountLimitSetting>>("api/accounts/limitsettings", settings);
        }

        public async Task<Result<AccountLimitSetting>> LimitSettingGet(int id)
        {
            return await http.GetAsyncApi<AccountLimitSetting>($"api/accounts/limitsetting/{id}");
        }

        public async Task<Result<AccountLimitSetting>> LimitSettingSet(AccountLimitSetting sett)
        {
            return await http.PostAsyncApi<AccountLimitSetting>("api/accounts/limitsetting", sett);
        }

        public async Task<Result<AccountLimit>> LimitCreateUpdate(AccountLimit limit)
        {
            return await http.PostAsyncApi<AccountLimit>("api/accounts/limitcreateupdate", limit);
        }

        public async Task<Result<AccountLimit>> LimitRemove(int id)
        {
            return await http.GetAsyncApi<AccountLimit>($"api/accounts/limitremove/{id}");
        }

        public async Task<Result<Transfer>> TransferManualState(int id, TransferStates state, string pin)
        {
            // The state name and the pin go in the query string.
            return await http.GetAsyncApi<Transfer>($"api/transfers/manualstate/{id}?state={state}&pin={pin}");
        }

        public Task<Result<List<InfoPageHead>>> GetPages()
        {
            return http.GetAsyncApi<List<InfoPageHead>>("api/content/getpages");
        }

        public Task<Result<InfoPage>> GetPage(string id)
        {
            // The page id is appended as given, as it is in DeletePage.
            return http.GetAsyncApi<InfoPage>("api/content/getpage/"+id);
        }

        public Task<Result<InfoPage>> DeletePage(string id)
        {
            return http.GetAsyncApi<InfoPage>("api/content/delete/"+id);
        }

        public Task<Result<InfoPage>> SetPage(InfoPage page)
        {
            return http.PostAsyncApi<InfoPage>("api/content/setpage", page);
        }

        /// <summary>
        /// Invokes the named browser function with the selector. The JS runtime resolves
        /// "JsFunctions.ckEditor" from the window object.
        /// </summary>
        public ValueTask EditorInit(string selector)
        {
            return js.InvokeVoidAsync("JsFunctions.ckEditor", selector);
        }

        public ValueTask<string> EditorGetContent()
        {
            // Returns the string that the browser function gives back; EditorSetContent sends a
            // string the other way.
            return js.InvokeAsync<string>("JsFunctions.ckEditorGetContent");
        }

        public ValueTask EditorSetContent(string content)
        {
            return js.InvokeVoidAsync("JsFunctions.ckEditorSetContent", content);
        }

        public Task<List<PaySysCredsHead>> GetCredNames()
        {
            return http.GetAsync<List<PaySysCredsHead>>("api/accounts/crednames");
        }

        public Task<Result<PaySysCreds>> GetCreds(int id)
        {
            return http.GetAsyncApi<PaySysCreds>($"api/accounts/creds/{id}");
        }

        public Task<Result<PaySysCreds>> SetCreds(PaySysCreds creds)
        {
            return http.PostAsyncApi<PaySysCreds>("api/accounts/creds", creds);
        }

        public Task<Result<PaySysManagedAccount>> CreateManagedAccount(PaySysManagedAccount account)
        {
            // Passes http.OptionsClient, as SetManagedAccount does.
            return http.PostAsyncApi<PaySysManagedAccount>("api/accounts/createmanagedaccount", account, http.OptionsClient);
        }

        public Task<Result<object>> LoggingCompress(int id)
        {
            // Returns the result payload untyped as object.
            return http.GetAsyncApi<object>($"api/logging/compress/{id}");
        }
    }
