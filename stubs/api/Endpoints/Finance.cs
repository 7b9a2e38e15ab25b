// Stand-in for the API server: the endpoints of the finance pages (reports, profit calculations,
// cost balances, payout settings and accruals, their detail lists). Reports are computed here from
// the stand-in's records for the posted parameters, a plain stand-in of the server's reporting.
using System.Globalization;
using shared;
using shared.PFST;
using templates;

namespace api
{
    /// <summary>
    /// Stand-in record of a visit through a referral link, and the exchange it led to (if any);
    /// the referral figures of the investment report are counted from these.
    /// </summary>
    public class RefVisit
    {
        public int ID { get; set; }
        public DateTime Stamp { get; set; }
        public string RefName { get; set; }
        public int? ExchangeID { get; set; }
        public decimal ExchangeSum { get; set; }
        public bool Done { get; set; }
    }

    public static class FinanceEndpoints
    {
        static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        public static void MapFinance(this WebApplication app, Store store, Account account)
        {
            // Reports
            app.MapGet("api/report", () => Answer.Ok(store.List<Report>().Select(r => reportHead(store, r)).ToList()));
            app.MapPost("api/report/generate", async (HttpRequest request) =>
            {
                var report = await Answer.Body<Report>(request);
                var result = generate(store, report);
                // References kept, as the client reads this answer, so a report's rows keep their Group.
                return Results.Text(Json.WriteKeepingReferences(result), "application/json", System.Text.Encoding.UTF8);
            });
            app.MapGet("api/report/onrefdetails/{period}", (string period) =>
                refDetails(period, p => visits(store, p).GroupBy(v => v.RefName)
                    .Select(g => new OnRefDetailLine { RefName = g.Key, Count = g.Count(), OnRefCount = g.Count() })));
            app.MapGet("api/report/onrefcreateddetails/{period}", (string period) =>
                refDetails(period, p => exchangeLines(visits(store, p), v => v.ExchangeID != null)));
            app.MapGet("api/report/onrefsuccessdetails/{period}", (string period) =>
                refDetails(period, p => exchangeLines(visits(store, p), v => v.Done)));

            // Accruals by day and period
            app.MapGet("api/dividend/daysalaries/{stamp}", (string stamp) =>
                accruals(store, stamp, a => a.Type == AccrualTypes.Salary));
            app.MapGet("api/dividend/dayexpenses/{stamp}", (string stamp) =>
                accruals(store, stamp, a => a.Type == AccrualTypes.Dividend || a.Type == AccrualTypes.Expense));
            app.MapGet("api/dividend/referraldetails/{stamp}", (string stamp) =>
                accruals(store, stamp, a => a.Type == AccrualTypes.Referral));

            // Cost balances and profit calculations
            app.MapPost("api/costs/balances", async (HttpRequest request) =>
            {
                var settings = await Answer.Body<PFSTSettings>(request);
                var list = store.List<CostBalance>();
                lock (list)
                    return Answer.Ok(settings.Apply(list.ToList()));
            });
            app.MapGet("api/costs/create", (int owner, int profit) =>
                calculate(store, owner, profit, ObjectLinkTypes.ProfitСalculation, "Проведен", l => true));
            app.MapGet("api/costs/inventory", (int owner, int profit, CostCalculationTypes type) =>
                type == CostCalculationTypes.Buy
                    ? calculate(store, owner, profit, ObjectLinkTypes.Cost, "Инвентаризация: переоценка", l => true)
                    : calculate(store, owner, profit, ObjectLinkTypes.Cost, "Инвентаризация: учет падения", l => l.ProfitValue < 0));
            app.MapGet("api/costs/delete/{id}", (int id) =>
            {
                if (!store.Delete<CostCalculation>(id))
                    return Answer.Fail<bool>(404, "Расчет не найден");
                removeMovement(store, ObjectLinkTypes.Cost, id);
                return Answer.Ok(true);
            });
            app.MapGet("api/costs/{id}", (int id, string start, int? portion) =>
            {
                var cost = store.Find<CostCalculation>(id);
                if (cost == null)
                    return Results.NotFound();
                IEnumerable<CostCalculationLine> lines = (cost.Lines ?? new List<CostCalculationLine>()).OrderBy(l => l.Stamp);
                if (parseStamp(start) is DateTime from)
                    lines = lines.Where(l => l.Stamp > from);
                if (portion.HasValue)
                    lines = lines.Take(portion.Value);
                return Answer.Bare(copy(cost, lines.ToList()));
            });

            // Payout settings
            app.MapGet("api/dividend/settings", () => Answer.Ok(store.List<AccrualDividendSetting>()));
            app.MapGet("api/dividend/settings/{id}", (int id) => Answer.Found(store.Find<AccrualDividendSetting>(id)));
            app.MapPost("api/dividend/settingsave", async (HttpRequest request) =>
            {
                var setting = await Answer.Body<AccrualDividendSetting>(request);
                if (string.IsNullOrWhiteSpace(setting.Name))
                    return Answer.Fail<AccrualDividendSetting>(400, "Не задано наименование");
                setting.Owner = store.Find<Client>(setting.OwnerID);
                if (setting.Owner == null)
                    return Answer.Fail<AccrualDividendSetting>(400, "Не выбран владелец");
                setting.Currency = store.Find<Currency>((long)setting.CurrencyID);
                var nextLine = store.List<AccrualDividendSetting>().SelectMany(s => s.Lines ?? Enumerable.Empty<AccrualDividendSettingLine>())
                    .Select(l => l.ID).DefaultIfEmpty(600).Max() + 1;
                var lines = (setting.Lines ?? Enumerable.Empty<AccrualDividendSettingLine>()).ToList();
                foreach (var line in lines)
                {
                    if (line.ReceiverID == 0)
                        return Answer.Fail<AccrualDividendSetting>(400, "Не выбран получатель");
                    if (line.ID == 0)
                        line.ID = nextLine++;
                    line.Receiver = store.Find<Client>(line.ReceiverID);
                    line.Currency = store.Find<Currency>((long)line.CurrencyID);
                }
                setting.Lines = lines;
                return Answer.Ok(store.Save(setting));
            });
            app.MapGet("api/dividend/settingdelete/{id}", (int id) =>
            {
                var setting = store.Find<AccrualDividendSetting>(id);
                if (setting == null)
                    return Answer.Fail<AccrualDividendSetting>(404, "Настройка не найдена");
                if (store.List<AccrualDividend>().Any(a => a.Sets?.ID == id))
                    return Answer.Fail<AccrualDividendSetting>(409, "По настройке есть начисления");
                store.Delete<AccrualDividendSetting>(id);
                return Answer.Ok(setting);
            });

            // Accruals
            app.MapGet("api/dividend/create/{id}", (int id) => accrue(store, id));
            app.MapGet("api/dividend/delete/{id}", (int id) =>
            {
                var accrual = store.Find<AccrualDividend>(id);
                if (accrual == null)
                    return Answer.Fail<AccrualDividend>(404, "Начисление не найдено");
                store.Delete<AccrualDividend>(id);
                removeMovement(store, ObjectLinkTypes.Dividend, id);
                return Answer.Ok(accrual);
            });
            app.MapGet("api/dividend/{id}", (int id) => Answer.Found(store.Find<AccrualDividend>(id)));

            // Receivers of payouts: the clients whose user has the role (by role name or id).
            app.MapGet("api/clients/rolemembers", () => Answer.Bare(roleMembers(store, null)));
            app.MapGet("api/clients/rolemembers/{role}", (string role) => Answer.Bare(roleMembers(store, role)));
        }

        static List<Client> roleMembers(Store store, string role)
        {
            var ids = new HashSet<string>(store.List<Role>().Where(r => r.Name == role || r.Id == role).Select(r => r.Id)) { role };
            return store.List<Client>()
                .Where(c => c.User?.Roles?.Count > 0 && (role == null || c.User.Roles.Any(ids.Contains)))
                .ToList();
        }

        #region Periods

        /// <summary>
        /// A day "yyyy-MM-dd" or a period "yyyy-MM-dd_yyyy-MM-dd" (both days included), in UTC; null
        /// when it does not parse.
        /// </summary>
        static (DateTime from, DateTime to, string text)? parsePeriod(string value)
        {
            var parts = (value ?? "").Split('_');
            if (parts.Length > 2 || !parts.All(p => DateTime.TryParseExact(p, "yyyy-MM-dd", inv, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out _)))
                return null;
            var days = parts.Select(p => DateTime.SpecifyKind(DateTime.ParseExact(p, "yyyy-MM-dd", inv), DateTimeKind.Utc)).ToList();
            var text = days.Count == 1 || days[0] == days[1]
                ? days[0].ToString("dd.MM.yyyy", inv)
                : days[0].ToString("dd.MM.yyyy", inv) + " - " + days[1].ToString("dd.MM.yyyy", inv);
            return (days[0], days.Last().AddDays(1), text);
        }

        static string periodStamp(DateTime from, DateTime to) =>
            to.AddDays(-1) == from ? from.ToString("yyyy-MM-dd", inv) : from.ToString("yyyy-MM-dd", inv) + "_" + to.AddDays(-1).ToString("yyyy-MM-dd", inv);

        /// <summary>The stamp the client puts in a query as DateTime.ToString() in its culture, read as UTC.</summary>
        static DateTime? parseStamp(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            foreach (var culture in new[] { inv, CultureInfo.CurrentCulture, new CultureInfo("ru-RU") })
                if (DateTime.TryParse(value, culture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var stamp))
                    return DateTime.SpecifyKind(stamp, DateTimeKind.Utc);
            return null;
        }

        static List<RefVisit> visits(Store store, (DateTime from, DateTime to, string text) p) =>
            store.List<RefVisit>().Where(v => v.Stamp >= p.from && v.Stamp < p.to).ToList();

        static IEnumerable<OnRefDetailLine> exchangeLines(List<RefVisit> visits, Func<RefVisit, bool> counted) =>
            visits.GroupBy(v => v.RefName)
                .Where(g => g.Any(counted))
                .Select(g => new OnRefDetailLine { RefName = g.Key, Count = g.Count(counted), Sum = g.Where(counted).Sum(v => v.ExchangeSum), OnRefCount = g.Count() });

        static IResult refDetails(string period, Func<(DateTime, DateTime, string), IEnumerable<OnRefDetailLine>> lines)
        {
            var p = parsePeriod(period);
            if (p == null)
                return Answer.Fail<List<OnRefDetailLine>>(400, "Неверный период " + period);
            return Answer.Bare(new Result<List<OnRefDetailLine>> { Value = lines(p.Value).OrderByDescending(l => l.Count).ToList(), Description = p.Value.text });
        }

        /// <summary>A dividend is valued by its InSum, the other kinds by their Sum (as the pages show them).</summary>
        static decimal value(AccrualDividend a) => a.Type == AccrualTypes.Dividend ? a.InSum : a.Sum;

        static IResult accruals(Store store, string stamp, Func<AccrualDividend, bool> kind)
        {
            var p = parsePeriod(stamp);
            if (p == null)
                return Answer.Fail<List<AccrualDividend>>(400, "Неверный период " + stamp);
            var (from, to, text) = p.Value;
            var list = store.List<AccrualDividend>().Where(a => kind(a) && a.Stamp >= from && a.Stamp < to).OrderBy(a => a.Stamp).ToList();
            return Answer.Bare(new Result<List<AccrualDividend>> { Value = list, Description = text, Raw = list.Sum(value) });
        }

        #endregion

        #region Costs and accruals

        static CostCalculation copy(CostCalculation cost, List<CostCalculationLine> lines) => new CostCalculation
        {
            ID = cost.ID, TypeId = cost.TypeId, Begin = cost.Begin, End = cost.End, Stream = cost.Stream, Cost = cost.Cost,
            Profit = cost.Profit, ProfitPercept = cost.ProfitPercept, State = cost.State, Owner = cost.Owner,
            ProfitReceiver = cost.ProfitReceiver, Count = cost.Lines?.Count() ?? 0, Lines = lines
        };

        /// <summary>
        /// A profit calculation for the owner over the operations since its last calculation: cost
        /// and profit summed from the operation lines, and the profit put on the owner's cost
        /// balance.
        /// </summary>
        static IResult calculate(Store store, int ownerId, int receiverId, ObjectLinkTypes type, string state, Func<CostCalculationLine, bool> take)
        {
            var owner = store.Find<Client>(ownerId);
            if (owner == null)
                return Answer.Fail<CostCalculation>(400, "Не выбран владелец счетов");
            var begin = store.List<CostCalculation>().Where(c => c.Owner?.ID == ownerId).Select(c => c.End).DefaultIfEmpty(DateTime.MinValue).Max();
            var end = DateTime.UtcNow;
            var lines = store.List<CostCalculationLine>().Where(l => l.Stamp > begin && l.Stamp <= end && take(l)).OrderBy(l => l.Stamp).ToList();
            if (lines.Count == 0)
                return Answer.Fail<CostCalculation>(409, "Нет операций для расчета с " + begin.ToString("dd.MM.yyyy HH:mm", inv));
            var cost = new CostCalculation
            {
                TypeId = type,
                Begin = begin == DateTime.MinValue ? lines[0].Stamp : begin,
                End = end,
                Cost = lines.Sum(l => l.CostValue),
                Profit = lines.Sum(l => l.ProfitValue),
                State = state,
                Owner = owner,
                ProfitReceiver = store.Find<Client>(receiverId),
                Count = lines.Count,
                Lines = lines
            };
            cost.Stream = cost.Cost + cost.Profit;
            cost.ProfitPercept = cost.Cost == 0 ? 0 : Math.Round(cost.Profit * 100 / cost.Cost, 2);
            store.Save(cost);
            addMovement(store, ObjectLinkTypes.Cost, cost.ID, owner, cost.Profit, end);
            return Answer.Ok(cost);
        }

        /// <summary>
        /// An accrual by a payout setting: the setting's sum split among its lines (fixed sums or
        /// percents), taken from the owner's cost balance, which may go below zero only where the
        /// setting allows it.
        /// </summary>
        static IResult accrue(Store store, int setId)
        {
            var set = store.Find<AccrualDividendSetting>(setId);
            if (set == null)
                return Answer.Fail<AccrualDividend>(404, "Настройка выплаты не выбрана");
            if (!set.Active)
                return Answer.Fail<AccrualDividend>(409, "Настройка выплаты не активна");
            var balance = balanceOf(store, set.OwnerID);
            if (!set.PossibleNegativeBalance && balance < set.Sum)
                return Answer.Fail<AccrualDividend>(409, $"Недостаточно средств на балансе владельца: {balance.ToString("F2", inv)}");
            var nextLine = store.List<AccrualDividend>().SelectMany(a => a.Lines ?? new List<AccrualDividendLine>())
                .Select(l => l.ID).DefaultIfEmpty(600).Max() + 1;
            var accrual = new AccrualDividend
            {
                Stamp = DateTime.UtcNow,
                Type = set.Type,
                TypeId = ObjectLinkTypes.Dividend,
                State = "Начислено",
                Description = set.Name,
                Owner = set.Owner,
                Sets = set,
                Sum = set.Sum,
                Currency = set.Currency,
                InSum = set.Sum,
                BalanceChange = -set.Sum,
                Lines = (set.Lines ?? Enumerable.Empty<AccrualDividendSettingLine>()).Select(l => new AccrualDividendLine
                {
                    ID = nextLine++,
                    ReceiverID = l.ReceiverID,
                    Receiver = l.Receiver,
                    Sum = l.Type == AccrualLineTypes.Percent ? Math.Round(set.Sum * l.Value / 100, 2) : l.Value,
                    Currency = l.Type == AccrualLineTypes.Percent ? set.Currency : l.Currency
                }).ToList()
            };
            store.Save(accrual);
            addMovement(store, ObjectLinkTypes.Dividend, accrual.ID, set.Owner, -accrual.InSum, accrual.Stamp);
            return Answer.Ok(accrual);
        }

        static decimal balanceOf(Store store, int ownerId) =>
            store.List<CostBalance>().Where(b => b.OwnerID == ownerId).OrderBy(b => b.Stamp).Select(b => b.BalanceValue).LastOrDefault();

        static void addMovement(Store store, ObjectLinkTypes type, int id, Client owner, decimal change, DateTime stamp)
        {
            var list = store.List<CostBalance>();
            lock (list)
                list.Add(new CostBalance
                {
                    Stamp = stamp, OperationType = type, OperationId = id, OwnerID = owner?.ID, Owner = owner,
                    ChangeValue = change, BalanceValue = balanceOf(store, owner?.ID ?? 0) + change,
                    Currency = store.One<ManagerSettings>().BaseCurrency
                });
        }

        /// <summary>Drops an operation's movement and recounts the balance after it for that owner.</summary>
        static void removeMovement(Store store, ObjectLinkTypes type, int id)
        {
            var list = store.List<CostBalance>();
            lock (list)
            {
                var owners = list.Where(b => b.OperationType == type && b.OperationId == id).Select(b => b.OwnerID).Distinct().ToList();
                list.RemoveAll(b => b.OperationType == type && b.OperationId == id);
                foreach (var owner in owners)
                {
                    decimal balance = 0;
                    foreach (var row in list.Where(b => b.OwnerID == owner).OrderBy(b => b.Stamp))
                        row.BalanceValue = balance += row.ChangeValue;
                }
            }
        }

        #endregion

        #region Reports

        /// <summary>A report as listed: its stored definition, with the owner choice filled from the own clients.</summary>
        static Report reportHead(Store store, Report report)
        {
            foreach (var parameter in report.Parameters ?? new List<ReportParameter>())
                if (parameter.Type == ReportParameterType.Select && parameter.SelectList?.Count == 0)
                    parameter.SelectList = store.List<Client>().Where(c => c.Own).Select(c => new ReportSelectItem { Id = c.ID.ToString(), Name = c.Name }).ToList();
            return report;
        }

        static Result<Report> generate(Store store, Report request)
        {
            var known = store.List<Report>().FirstOrDefault(r => r.Type == request?.Type);
            if (request == null || known == null)
                return new Result<Report> { Code = 404, Description = "Отчет не найден" };
            var report = new Report
            {
                Type = known.Type, Name = known.Name, Description = known.Description,
                Parameters = request.Parameters ?? known.Parameters, Rows = new List<ReportRow>()
            };
            switch (report.Type)
            {
                case ReportType.invest:
                    return invest(store, report);
                case ReportType.salaries:
                    return salaries(store, report);
                default:
                    return costs(store, report);
            }
        }

        static ReportParameter parameter(Report report, int order) => report.Parameters?.FirstOrDefault(p => p.Order == order);

        static ReportColumn col(string title, ReportColumnType type, string description = null) =>
            new ReportColumn { Title = title, Type = type, Description = description ?? title };

        static ReportCell cell(string text, string link = null, string css = null) =>
            new ReportCell { Text = text, CssClass = css, Link = link == null ? null : new ObjectLink(ObjectLinkTypes.Manual, link) };

        static string sum(decimal value) => value.ToString("F2", inv);

        /// <summary>
        /// Periods (day, week or month) ending with the one holding "Конец" (today if empty), as many
        /// as "Столбцов", none before "Начало"; one row per period, a column per figure.
        /// </summary>
        static Result<Report> invest(Store store, Report report)
        {
            DateTime? day(int order) => DateTime.TryParse(parameter(report, order)?.StringValue, inv, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d)
                ? DateTime.SpecifyKind(d.Date, DateTimeKind.Utc) : null;
            var begin = day(0);
            var end = day(1) ?? DateTime.UtcNow.Date;
            var count = Math.Min(Math.Max(parameter(report, 2)?.IntValue ?? 7, 1), 60);
            var group = parameter(report, 3)?.IntValue ?? 1;
            if (begin > end)
                return new Result<Report> { Code = 400, Description = "Начало позже конца" };

            DateTime start(DateTime d) => group == 3 ? new DateTime(d.Year, d.Month, 1, 0, 0, 0, DateTimeKind.Utc)
                : group == 2 ? d.AddDays(-(((int)d.DayOfWeek + 6) % 7)) : d;
            DateTime next(DateTime d) => group == 3 ? d.AddMonths(1) : group == 2 ? d.AddDays(7) : d.AddDays(1);
            DateTime prev(DateTime d) => group == 3 ? d.AddMonths(-1) : group == 2 ? d.AddDays(-7) : d.AddDays(-1);
            var periods = new List<(DateTime from, DateTime to)>();
            for (var from = start(end); periods.Count < count && (begin == null || next(from) > begin); from = prev(from))
                periods.Add((from, next(from)));
            if (parameter(report, 4)?.IntValue == 2)
                periods.Reverse();

            report.Cols = new List<ReportColumn>
            {
                col("Период", ReportColumnType.STRING),
                col("Оборот", ReportColumnType.Sum, "Себестоимость и прибыль операций"),
                col("Себестоимость", ReportColumnType.Sum),
                col("Прибыль", ReportColumnType.Sum),
                col("Зарплаты", ReportColumnType.Sum),
                col("Прочие расходы", ReportColumnType.Link, "Дивиденды и прочие расходы"),
                col("Рефские выплаты", ReportColumnType.Link),
                col("Чистая прибыль", ReportColumnType.Sum, "Прибыль за вычетом выплат"),
                col("Переходов по рефкам", ReportColumnType.Link),
                col("Создано обменов по рефкам", ReportColumnType.Link),
                col("Выполнено обменов по рефкам", ReportColumnType.Link),
                col("Конверсия", ReportColumnType.Percent, "Создано обменов на 100 переходов"),
                col("Рентабельность", ReportColumnType.Percent, "Прибыль на 100 себестоимости")
            };
            foreach (var (from, to) in periods)
            {
                var stamp = periodStamp(from, to);
                var lines = store.List<CostCalculationLine>().Where(l => l.Stamp >= from && l.Stamp < to).ToList();
                var accruals = store.List<AccrualDividend>().Where(a => a.Stamp >= from && a.Stamp < to).ToList();
                var refs = visits(store, (from, to, null));
                decimal cost = lines.Sum(l => l.CostValue), profit = lines.Sum(l => l.ProfitValue);
                decimal salary = accruals.Where(a => a.Type == AccrualTypes.Salary).Sum(value);
                decimal expenses = accruals.Where(a => a.Type == AccrualTypes.Dividend || a.Type == AccrualTypes.Expense).Sum(value);
                decimal referrals = accruals.Where(a => a.Type == AccrualTypes.Referral).Sum(value);
                int created = refs.Count(v => v.ExchangeID != null), done = refs.Count(v => v.Done);
                ReportCell linked(decimal figure, string text, string page) => figure == 0 ? cell(text) : cell("[" + text + "]", "/" + page + "/" + stamp);
                report.Rows.Add(new ReportRow
                {
                    Cells = new List<ReportCell>
                    {
                        cell(to.AddDays(-1) == from ? from.ToString("dd.MM.yy", inv) : from.ToString("dd.MM", inv) + " - " + to.AddDays(-1).ToString("dd.MM.yy", inv)),
                        cell(sum(cost + profit)), cell(sum(cost)), cell(sum(profit)), cell(sum(salary)),
                        linked(expenses, sum(expenses), "dayexpenses"),
                        linked(referrals, sum(referrals), "referralsperiod"),
                        cell(sum(profit - salary - expenses - referrals)),
                        linked(refs.Count, refs.Count.ToString(inv), "onrefperiod"),
                        linked(created, created.ToString(inv), "onrefcreatedperiod"),
                        linked(done, done.ToString(inv), "onrefsuccessperiod"),
                        cell(refs.Count == 0 ? "" : (created * 100m / refs.Count).ToString("F1", inv) + " %"),
                        cell(cost == 0 ? "" : (profit * 100 / cost).ToString("F1", inv) + " %")
                    }
                });
            }
            return new Result<Report> { Value = report };
        }

        /// <summary>Salaries per day of the chosen period (a row per day with any), each day linked to its day page, with the total.</summary>
        static Result<Report> salaries(Store store, Report report)
        {
            var from = parameter(report, 0) is { Setted: true } b ? b.TimeValueEdit.Date : DateTime.MinValue;
            var to = parameter(report, 1) is { Setted: true } e ? e.TimeValueEdit.Date.AddDays(1) : DateTime.MaxValue;
            if (from >= to)
                return new Result<Report> { Code = 400, Description = "Начало позже конца" };
            report.Cols = new List<ReportColumn> { col("День", ReportColumnType.LINK), col("Начислений", ReportColumnType.INT), col("Сумма", ReportColumnType.FLOAT) };
            var days = store.List<AccrualDividend>().Where(a => a.Type == AccrualTypes.Salary && a.Stamp >= from && a.Stamp < to)
                .GroupBy(a => a.Stamp.Date).OrderByDescending(g => g.Key).ToList();
            foreach (var d in days)
                report.Rows.Add(new ReportRow
                {
                    Cells = new List<ReportCell> { cell(d.Key.ToString("dd.MM.yyyy", inv), "/daysalary/" + d.Key.ToString("yyyy-MM-dd", inv)), cell(d.Count().ToString(inv)), cell(sum(d.Sum(value))) }
                });
            report.Rows.Add(new ReportRow
            {
                Cells = new List<ReportCell> { cell("Итого"), cell(days.Sum(d => d.Count()).ToString(inv)), cell(sum(days.Sum(d => d.Sum(value)))) },
                IsGroup = true
            });
            return new Result<Report> { Value = report };
        }

        /// <summary>
        /// Cost balance movements grouped by owner: a group row per owner with the sum of its
        /// changes and its last balance, and the movements under it.
        /// </summary>
        static Result<Report> costs(Store store, Report report)
        {
            var owner = parameter(report, 0) is { Setted: true } o ? o.IntValue : (int?)null;
            var from = parameter(report, 1) is { Setted: true } f ? f.TimeValueEdit : DateTime.MinValue;
            var payouts = parameter(report, 2) is { Setted: true } p && p.BoolValue;
            report.Grouped = true;
            report.Cols = new List<ReportColumn>
            {
                col("Владелец", ReportColumnType.STRING), col("Время", ReportColumnType.STRING), col("Операция", ReportColumnType.LINK),
                col("Изменение", ReportColumnType.FLOAT), col("Итог", ReportColumnType.FLOAT)
            };
            var rows = store.List<CostBalance>()
                .Where(b => (owner == null || b.OwnerID == owner) && b.Stamp >= from && (!payouts || b.OperationType == ObjectLinkTypes.Dividend))
                .OrderBy(b => b.Stamp).GroupBy(b => b.OwnerID).OrderBy(g => g.Key).ToList();
            var number = 0;
            foreach (var g in rows)
            {
                var head = new ReportRow
                {
                    IsGroup = true, GroupLevel = 1, GroupName = g.First().Owner?.Name ?? g.Key.ToString(),
                    Cells = new List<ReportCell> { cell(g.First().Owner?.Name), cell(""), cell(""), cell(sum(g.Sum(b => b.ChangeValue))), cell(sum(g.Last().BalanceValue)) }
                };
                report.Rows.Add(head);
                number++;
                foreach (var b in g)
                    report.Rows.Add(new ReportRow
                    {
                        GroupID = number, Group = head,
                        Cells = new List<ReportCell>
                        {
                            cell(""), cell(b.Stamp.ToString("dd.MM.yy HH:mm", inv)),
                            new ReportCell { Text = $"[{b.OperationType}:{b.OperationId}]", Link = b.Link },
                            cell(sum(b.ChangeValue), css: b.ChangeValue < 0 ? "text-danger" : null), cell(sum(b.BalanceValue))
                        }
                    });
            }
            return new Result<Report> { Value = report };
        }

        #endregion
    }
}
