/*
 * Declares one contract that gathers every remote operation the manager side calls: lookups,
 * edits, state changes and reports, plus JSON helpers, an editor bridge and navigation. Most
 * operations are asynchronous and give their outcome in one of three shapes: a Result or
 * Result<T>, a nullable value, or a bare value or list. Filtered list calls share one pattern: a
 * PFSTSettings argument goes in and a Result<PFSTTable<T>> comes out. Several calls that change
 * tasks, transfers, exchanges, adjustments or credentials take an extra pin string. The interface
 * itself fixes no order of calls.
 */
using shared;
using shared.PFST;
using System.Text.Json;
using templates;

namespace manager;

public interface IManagerRepository
{
    /// <summary>
    /// Read-only from the caller's side; the interface gives no way to change it.
    /// </summary>
    string BaseUrl { get; }

    Task<Result<PaySysAccount>> ClientAccountGet(int id);
    /// <summary>
    /// The Set call takes and returns the same PaySysAccount type as the Get call, so an account
    /// can be read, edited and sent back whole, with the outcome checked on the Result.
    /// </summary>
    Task<Result<PaySysAccount>> ClientAccountSet(PaySysAccount account);
    /// <summary>
    /// The PFSTSettings argument goes in, and a PFSTTable&lt;PaySysAccount&gt; comes back inside a
    /// Result; the other PFSTSettings-taking calls below follow the same shape.
    /// </summary>
    Task<Result<PFSTTable<PaySysAccount>>> ClientAccounts(PFSTSettings settings);
    /// <summary>
    /// Returns a bare list with no Result wrapper, so the return type carries no error text;
    /// compare GetExchanges, which wraps its PFSTTable in a Result.
    /// </summary>
    Task<List<Exchange>> GetActiveExchanges();
    Task<BalanceAdjustment> GetBalanceAdjustment(int id);
    Task<Result<List<PaySysInfo>>> GetPaySystems();
    Task<List<PaySysManagedAccount>> GetManagedAccounts();
    /// <summary>
    /// Only here does pin come first; in other pin-taking calls it follows the id or object, and in
    /// TaskChangeSource and TaskChangeDest it sits between the id and the account.
    /// </summary>
    Task<Result<BalanceAdjustment>> CreateBalanceAdjustment(string pin, BalanceAdjustment adj);
    Task<Balance> GetAccountBalance(int id);
    Task<Result<Money>> GetActualCurrencyPrice(CurrencyIds id);
    Task<Result<PFSTTable<BalanceAdjustment>>> GetBalanceAdjustments(PFSTSettings settings);
    Task<Result<Client>> GetClient(int id);
    Task<Result<PFSTTable<QueryClient>>> GetClients(PFSTSettings settings);
    /// <summary>
    /// The overload taking PaySystemIds? wraps its list in a Result while this one does not, so the
    /// two shapes are handled differently.
    /// </summary>
    Task<List<Currency>> GetCurrencies();
    Task<Result<CourseChainInfo>> UpdatePrice(CurrencyIds id);
    Task<Result<CourseChainInfo>> RefreshChains(CurrencyIds id);
    Task<Result<IEnumerable<OuterCourse>>> RefreshCourses(CurrencyIds id);
    /// <summary>
    /// The Result here carries a CourseChain, whereas CreateChain and EditChain return
    /// CourseChainInfo, so a delete result cannot be used where chain info is expected.
    /// </summary>
    Task<Result<CourseChain>> DeleteChain(CourseChain chain);
    Task<Result<CourseChainInfo>> CreateChain(CourseChain chain);
    /// <summary>
    /// Raw histories arrive as plain text or null rather than as typed objects; any parsing is left
    /// to the caller.
    /// </summary>
    Task<string?> GetAccountRawHistory(int id);
    Task<string?> GetTransferRawHistory(int id, bool update);
    Task<CurHistoryView?> GetCurrencyBalanceHistory(CurrencyIds id, int days);
    Task<Exchange?> GetExchange(int id);
    /// <summary>
    /// loadFlows defaults to false, so a call with only the id does not ask for flows; pass true
    /// when they are needed.
    /// </summary>
    Task<CurInfo?> GetCurrencyInfo(CurrencyIds id, bool loadFlows = false);
    Task<Result<CourseCalc>> GetCourse(int id);
    Task<Result<CourseCalc>> GetDirection(CurrencyIds source, CurrencyIds dest);
    /// <summary>
    /// Unlike the other PFSTSettings-taking calls, this one accepts null settings.
    /// </summary>
    Task<Result<PFSTTable<Exchange>>> GetExchanges(PFSTSettings? settings);
    Task<Result<TransferTask>> GetTask(int id);
    /// <summary>
    /// Task changes take the task id, the pin and the new account, and return a TransferTask inside
    /// a Result.
    /// </summary>
    Task<Result<TransferTask>> TaskChangeSource(int id, string pin, PaySysAccount source);
    Task<Result<TransferTask>> TaskChangeDest(int id, string pin, PaySysAccount dest);
    Task<Result<TransferTask>> TaskUnlinkTransfer(int transferId, string pin);
    Task<Result<PFSTTable<BalanceClientView>>> GetClientBalanceHistory(PFSTSettings settings);
    Task<IEnumerable<ReferralView>> GetClientReferrals(int id);
    /// <summary>
    /// Only id, average and stamp are required; period defaults to 5 and count to 10, so
    /// GetCourseConcurrents(7, false, now) is the same call as GetCourseConcurrents(7, false, now,
    /// 5, 10).
    /// </summary>
    Task<Result<List<ViewActualOuterCourses>>> GetCourseConcurrents(int id, bool average, DateTime stamp, int period = 5, int count = 10);
    Task<Result<Course>> CourseAdvanceUpdate(Course advance);
    Task<Result<ManagerSettings>> GetSettings();
    /// <summary>
    /// Writing takes a single shared.Settings, not the ManagerSettings that GetSettings returns, so
    /// settings are read and written through different types.
    /// </summary>
    Task<Result<shared.Settings>> SetSetting(shared.Settings setting);
    Task<UserView?> GetUser();
    Task<List<Notification>> GetClientNotifications(DateTime stamp);
    Task<Result<PFSTTable<CourseCalcManager>>> GetCourses(PFSTSettings settings);
    Task<List<CurInfo>> GetActualCurrencies();
    /// <summary>
    /// The object is named by an ObjectLinkTypes value and an id given as a string, not an int as
    /// elsewhere; the result is text or null.
    /// </summary>
    Task<string?> GetObject(ObjectLinkTypes type, string id);
    Task<PaySysManagedAccount?> GetManagedAccount(int id);
    /// <summary>
    /// RequestCreds needs a pin while GetCreds takes only the id; both yield PaySysCreds, but only
    /// GetCreds marks it nullable inside the Result.
    /// </summary>
    Task<Result<PaySysCreds>> RequestCreds(int id, string pin);
    Task<ExchangeManage?> GetExchangeManage(int id);
    /// <summary>
    /// A state change that returns a bare nullable ExchangeManage, not a Result, so a null is all a
    /// caller can test.
    /// </summary>
    Task<ExchangeManage?> ExchangeChangeState(int id, ExchangeStates state, string pin);
    Task<Result<PFSTTable<Review>>> GetReviews(PFSTSettings settings);
    Task<Result<Review>> ReviewDelete(int id);
    Task<Result<Review>> ReviewUpdate(Review review);
    Task<List<RobotInfo>> GetRobots();
    Task<Result<RobotInfo>> RobotStart(int id);
    Task<Result<RobotInfo>> RobotStop(int id);
    Task<Result<RobotInfo>> RobotRestart(int id);
    Task<Dictionary<CurrencyIds, string>> GetCurrencyList(bool alltypes);
    /// <summary>
    /// Linking names both the transfer and the task, while TaskUnlinkTransfer needs only the
    /// transfer id and pin; both return the TransferTask in a Result.
    /// </summary>
    Task<Result<TransferTask>> LinkTransfer(int transferId, int taskId, string pin);
    Task<Result<Transfer?>> GetTransfer(int id);
    Task<List<WorkShiftGroup>> GetWorkShiftGroups();
    Task<WorkShiftGroup?> GetWorkShiftGroup(int id);
    Task<Result<WorkShiftGroup>> WorkShiftGroupCreate(WorkShiftGroup group);
    Task<Result<WorkShiftGroup>> WorkShiftGroupEdit(WorkShiftGroup group);
    Task<Result<WorkShiftGroup>> WorkShiftGroupDelete(int id);
    Task<Result<WorkShiftGroup>> WorkShiftGenerateShedules(WorkShiftGroup group);
    Task<List<WorkShiftShedule>> GetWorkShiftShedules(int? id);
    /// <summary>
    /// Deleting one schedule returns a list of schedules in the Result, not the deleted item alone.
    /// </summary>
    Task<Result<List<WorkShiftShedule>>> WorkShiftSheduleDelete(WorkShiftShedule shedule);
    Task<Result<List<Currency>>> GetCurrencies(PaySystemIds? systemId);
    Task<Result<PFSTTable<CostBalance>>> GetCostBalances(PFSTSettings settings);
    Task<List<Client>> GetOwnClients();
    Task<IEnumerable<AccrualDividendSetting>?> GetDividendSettings();
    /// <summary>
    /// Overload by id: returns one nullable setting, while the parameterless form returns a
    /// nullable sequence.
    /// </summary>
    Task<AccrualDividendSetting?> GetDividendSettings(int id);
    Task<Result<CostCalculation>> CostCreate(int id);
    Task<Result<AccrualDividend>> DividendCreate(int id);
    Task<Result<AccrualDividend>> DividendDelete(int id);
    /// <summary>
    /// stamp and portion default to null, so GetCostCalculation(id) passes only the id.
    /// </summary>
    Task<CostCalculation?> GetCostCalculation(int id, DateTime? stamp = null, int? portion = null);
    Task<Result<bool>> CostDelete(int id);
    Task<Result<Course>> CourseCreate(CurrencyIds from, CurrencyIds to);
    Task<Result<Course>> CourseSet(Course course);
    /// <summary>
    /// Takes the same (id, active) pair as CourseActiveChange, but returns Result&lt;Course&gt;
    /// where that call returns a plain Result.
    /// </summary>
    Task<Result<Course>> OutCourseChangeState(int id, bool active);
    Task<Result<Currency>> CurrencySet(Currency currency);
    Task<AccrualDividend?> GetDividend(int id);
    Task<IEnumerable<Client>?> GetRoleMembers(string role);
    Task<Result<AccrualDividendSetting>> DividendSettingSave(AccrualDividendSetting setting);
    Task<Result<AccrualDividendSetting>> DividendSettingDelete(int id);
    Task<ExchangeStatsView?> GetStatistic();
    Task<bool> Logout();
    /// <summary>
    /// SetManagedAccount and CreateManagedAccount share one signature shape: a PaySysManagedAccount
    /// in, Result&lt;PaySysManagedAccount&gt; out.
    /// </summary>
    Task<Result<PaySysManagedAccount>> SetManagedAccount(PaySysManagedAccount account);
    Task<Result<PFSTTable<PaySysManagedAccount>>> GetManagedAccounts(PFSTSettings settings);
    Task<SiteSettings?> GetSiteSettings();
    Task<Result<SiteSettings>> SetSiteSettings(SiteSettings settings);
    Task<Result<IEnumerable<TransferTaskStates>>> TaskGetNextStates(int? id);
    /// <summary>
    /// Returns the same state-list type as TaskGetNextStates, so the choices can be refreshed from
    /// the change result; both accept a nullable id.
    /// </summary>
    Task<Result<IEnumerable<TransferTaskStates>>> TaskChangeState(int? id, TransferTaskStates state, string pin);
    Task<Result<PFSTTable<Transfer>>> GetTransfers(PFSTSettings settings);
    Task<Result<PFSTTable<BlackList>>> GetBlackList(PFSTSettings settings);
    Task<Result<BlackList>> GetBlackListRecord(int id);
    Task<Result<BlackList>> BlackListSave(BlackList record);
    Task<Result<BlackList>> BlackListDelete(int id);
    /// <summary>
    /// Adding from a shared.BlackListExchange returns a list of BlackList records, unlike
    /// BlackListSave, which returns one.
    /// </summary>
    Task<Result<List<BlackList>>> BlackListAdd(shared.BlackListExchange record);
    /// <summary>
    /// Synchronous System.Text.Json helpers; opt may be omitted or null, and Deserialize is
    /// declared to return a non-nullable T.
    /// </summary>
    string Serialize(object data, JsonSerializerOptions? opt = null);
    T Deserialize<T>(string json, JsonSerializerOptions? opt = null);
    /// <summary>
    /// Login returns a Result, while Logout reports only a bare bool, so the two are checked
    /// differently.
    /// </summary>
    Task<Result> Login(string email, string password);
    Task<Result<List<RobotDebugLine>>> RobotStepDebug(int id);

    Task<List<Report>?> GetReports();
    Task<Result<Report>> GenerateReport(IReport report);
    Task<Result<CourseChainInfo>> EditChain(CourseChain chain);
    Task<Result<BalanceHistoryResponse>> GetAccountBalanceHistory(int id, int page);

    Task<List<Notification>> GetNotifications();

    Task<Result<Transfer?>> TransferManualCreateUpdate(Transfer transfer, string pin);
    Task<Result<List<SmsMessage>>> GetSMS();
    Task<AccountPhotosView?> GetAuthPhotos(int id);
    Task<Result<AccountPhotoView>> AccountAuthorize(AccountPhotoView account);
    Task<Result<PaySysAccount?>> TaskFillSource(int id);
    Task<Result<PaySysAccount?>> TaskFillDest(int id);
    Task<Result<bool>> AuthAttemptExtensionTime(int id, int exchange);
    Task<Result<BestCourseView?>> BestChangeCourse(BestCourseViewRequest req);
    /// <summary>
    /// Block, unblock and the blocking query share one shape: a task id in,
    /// Result&lt;BlockReserveSum?&gt; out.
    /// </summary>
    Task<Result<BlockReserveSum?>> TaskBlockSum(int id);
    Task<Result<BlockReserveSum?>> TaskUnblockSum(int id);
    Task<Result<BlockReserveSum?>> TaskBlockingSum(int id);

    Task<Result<List<OuterBlackList>>> GetExchangeBlackNotes(int id);
    Task<Result<Exchange?>> RecalcByOutTasks(int id);

    Task<Result<TransferTask?>> TaskNoCommission(int id);
    Task<Result<TransferTask?>> TaskCopy(int id);

    /// <summary>
    /// Minimum and cross profit are set per CourseDirects direction, target profit without one;
    /// each returns a decimal inside the Result.
    /// </summary>
    Task<Result<decimal>> CourseMinProfitChange(int id, decimal profit, CourseDirects direct);
    Task<Result<decimal>> CourseCrossProfitChange(int id, decimal profit, CourseDirects direct);
    Task<Result<decimal>> CourseTargetProfitChange(int id, decimal profit);

    Task<CardCheckInfo?> CheckCard(int id);
    Task<CardCheckInfo?> CardUpdate(CardCheckInfo card);


    /// <summary>
    /// The day is passed as a string, not a DateTime, so its format is whatever the implementation
    /// parses; DayExpenses and the OnRef and Referral detail calls do the same.
    /// </summary>
    Task<Result<List<AccrualDividend>>> DaySalaries(string stamp);

    Task<Result<CurInfo?>> CurrencySetBalanceDirect(CurrencyIds id, int direction);
    /// <summary>
    /// ticks defaults to 50 when omitted, here and in BestReserveHistory.
    /// </summary>
    Task<Result<List<CurBalanceFlows>>> CurrencyHistory(CurrencyIds id, DateTime start, DateTime end, int ticks = 50);
    Task<Result<CurrencyPriceHistory?>> CurrencyPriceHistory(CurrencyIds id, DateTime end);

    Task<Result<List<Tag>>> TagList(ObjectLinkTypes? type);

    Task<Result<Tag>> TagSave(Tag tag);
    Task<Result<Tag>> TagGet(int id);
    Task<Result<Tag?>> TagDelete(int id);

    Task<Result<TagObject?>> TagLink(TagObject link);
    Task<Result<TagObject?>> TagUnlink(TagObject link);

    Task<Result<ExchangeProfit?>> GetExchangeProfit(int id);

    Task<Result<List<CourseRing>>> GetCourseRings();

    /// <summary>
    /// The Result holds a nullable dictionary keyed by CurrencyIds whose value is a tuple pairing
    /// the Currency with its history lines, read as .cur and .history.
    /// </summary>
    Task<Result<Dictionary<CurrencyIds, (Currency cur, List<BestReserveHistoryLine> history)>?>> BestReserveHistory(DateTime start, DateTime end, int ticks = 50);

    Task<Result<string?>> ExchangeUpdateDesc(int id, string? desc);

    Task<Result<List<AccrualDividend>>> DayExpenses(string stamp);

    /// <summary>
    /// These return PaySysManagedAccount lists for a task id; the change calls below take an
    /// account id plus pin rather than a whole account object, unlike TaskChangeSource and
    /// TaskChangeDest.
    /// </summary>
    Task<Result<List<PaySysManagedAccount>?>> GetSourcesForTask(int taskid);
    Task<Result<List<PaySysManagedAccount>?>> GetDestsForTask(int taskid);
    Task<Result<TransferTask?>> TaskChangeManagedSource(int taskid, int accountid, string pin);
    Task<Result<TransferTask?>> TaskChangeManagedDest(int taskid, int accountid, string pin);

    Task<Result<List<OnRefDetailLine>>> OnRefDetails(string period);
    Task<Result<List<OnRefDetailLine>>> OnRefCreatedDetails(string period);
    Task<Result<List<OnRefDetailLine>>> OnRefSuccessDetails(string period);
    Task<Result<List<AccrualDividend>>> ReferralDetails(string period);

    Task<Result<CostCalculation?>> InventoryCreate(int id, CostCalculationTypes type);
    Task<Result<Exchange?>> ExchangeClearManager(int exchangeid);
    /// <summary>
    /// Overloaded: without settings it returns a nullable list, with PFSTSettings a nullable
    /// PFSTTable, both inside a Result.
    /// </summary>
    Task<Result<List<AccountLimitSetting>?>> LimitSettings();
    Task<Result<PFSTTable<AccountLimitSetting>?>> LimitSettings(PFSTSettings settings);
    Task<Result<AccountLimitSetting?>> LimitSettingGet(int id);
    Task<Result<AccountLimitSetting?>> LimitSettingSet(AccountLimitSetting sett);
    Task<Result<AccountLimit?>> LimitCreateUpdate(AccountLimit limit);
    Task<Result<AccountLimit?>> LimitRemove(int id);

    Task<Result<Transfer?>> TransferManualState(int id, TransferStates state, string pin);

    Task<Result<List<shared.InfoPageHead>>> GetPages();
    Task<Result<shared.InfoPage?>> GetPage(string id);
    Task<Result<shared.InfoPage?>> SetPage(shared.InfoPage page);
    /// <summary>
    /// The editor calls return ValueTask, so each returned value should be awaited once and not
    /// stored for reuse.
    /// </summary>
    ValueTask EditorInit(string selector);
    ValueTask<string?> EditorGetContent();
    ValueTask EditorSetContent(string content);
    Task<Result<InfoPage?>> DeletePage(string id);
    /// <summary>
    /// Navigation is synchronous and returns nothing, so callers get no confirmation back.
    /// </summary>
    void GoBack();
    void Go(string path);
    Task<Result<PaySysCreds?>> GetCreds(int id);
    Task<Result<PaySysCreds?>> SetCreds(PaySysCreds creds);
    Task<Result<PaySysManagedAccount>> CreateManagedAccount(PaySysManagedAccount account);
    Task<List<PaySysCredsHead>?> GetCredNames();
    Task<Result> CourseActiveChange(int id, bool active);
    Task<Result<object>> LoggingCompress(int id);

    /// <summary>
    /// Overload of the PFSTSettings form: paging is given as plain page and count numbers, and the
    /// rows come back as an IEnumerable rather than a PFSTTable.
    /// </summary>
    Task<Result<IEnumerable<BalanceClientView>>> GetClientBalanceHistory(int clientid, int page, int count);
}
