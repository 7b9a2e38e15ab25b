// Stand-in for the API server: the endpoints of the currencies and courses pages. Reserves, prices
// and rates come from the records of data/currencies.json; the course calculation below is the
// stand-in's own plain one (beat the best competitor, keep the minimum profit).
using shared;
using shared.client;
using shared.PFST;
using templates;

namespace api
{
    /// <summary>A purchase of a currency (a line of its price history), kept with its currency.</summary>
    public class CurrencyBuy : CurrencyPriceHistoryLine
    {
        public CurrencyIds CurrencyID { get; set; }
    }

    /// <summary>A competitor's rate for one of the courses, read from the rate aggregator.</summary>
    public class OuterRate
    {
        public int ID { get; set; }
        public int CourseID { get; set; }
        public int DomainID { get; set; }
        public decimal Factor { get; set; }
        public float Reserve { get; set; }
        public bool Blacked { get; set; }
        public DateTime Stamp { get; set; }
    }

    /// <summary>An outer course used by the price chains, with its rate (units of To for one From).</summary>
    public class OuterCourseRate : OuterCourse
    {
        public decimal Rate { get; set; }
    }

    public static class CurrenciesEndpoints
    {
        public static void MapCurrencies(this WebApplication app, Store store, Account account)
        {
            var rates = new CourseRates(store);
            // The currency pages read each currency's pay system from the currency itself.
            foreach (var c in store.List<Currency>())
                c.PaySystem ??= store.Find<PaySysInfo>((long)c.PaySystemID);

            app.MapGet("api/currency/actual", () =>
                Answer.Bare(store.List<CurInfo>().Select(i => rates.Info(i.Currency.ID)).Where(i => i != null).ToList()));
            app.MapGet("api/currency/{id}", (CurrencyIds id, bool? loadFlows) =>
            {
                var info = rates.Info(id, loadFlows == true);
                return info == null ? Results.NotFound() : Answer.Bare(info);
            });
            app.MapPost("api/currency/setcurrency", async (HttpRequest request) =>
            {
                var currency = await Answer.Body<Currency>(request);
                if (store.Find<Currency>((long)currency.ID) == null)
                    return Answer.Fail<Currency>(404, "Валюта не найдена");
                var levels = new[] { currency.MinBalance, currency.TargetBalance, currency.MaxBalance, currency.OverBalance };
                for (int i = 1; i < levels.Length; i++)
                    if (levels[i] < levels[i - 1])
                        return Answer.Fail<Currency>(400, "Уровни резерва должны возрастать: минимум, цель, максимум, перебор");
                currency.PaySystem = store.Find<PaySysInfo>((long)currency.PaySystemID);
                currency.BaseCurrency = currency.BaseCurrencyID.HasValue ? store.Find<Currency>((long)currency.BaseCurrencyID.Value) : null;
                return Answer.Ok(store.Save(currency));
            });
            app.MapGet("api/currency/setbalancedirect/{id}", (CurrencyIds id, int direction) =>
            {
                var currency = store.Find<Currency>((long)id);
                if (currency == null)
                    return Answer.Fail<CurInfo>(404, "Валюта не найдена");
                if (direction != BalanceDirect.backward && direction != BalanceDirect.normal && direction != BalanceDirect.directed)
                    return Answer.Fail<CurInfo>(400, "Неизвестное направление резерва");
                currency.BalanceDirect = direction;
                currency.LastDirectToggle = Time.Now;
                currency.ReasonDirectToggle = 0;
                return Answer.Found(rates.Info(id));
            });
            app.MapGet("api/currency/history/{id}", (CurrencyIds id, int? ticks, DateTime? start, DateTime? end) =>
            {
                var info = rates.Info(id);
                if (info == null)
                    return Answer.Fail<List<CurBalanceFlows>>(404, "Валюта не найдена");
                var buys = store.List<CurrencyBuy>().Where(b => b.CurrencyID == id).ToList();
                var slots = Slots(start, end, ticks);
                var lines = slots.Select(s => new CurBalanceFlows
                {
                    TimeEnd = s.end,
                    Price = info.Price ?? 0,
                    Balance = info.ReserveAll - buys.Where(b => b.Stamp > s.end).Sum(b => b.InLineSumValue),
                    InAmount = buys.Where(b => b.Stamp > s.begin && b.Stamp <= s.end).Sum(b => b.InLineSumValue)
                }).ToList();
                lines.ForEach(l => l.Readed = l.Balance);
                return Answer.Ok(lines);
            });
            app.MapGet("api/currency/pricehistory/{id}", (CurrencyIds id, DateTime? end) =>
            {
                var info = rates.Info(id);
                if (info == null)
                    return Answer.Fail<CurrencyPriceHistory>(404, "Валюта не найдена");
                var buys = store.List<CurrencyBuy>().Where(b => b.CurrencyID == id && (end == null || b.Stamp <= end))
                    .OrderBy(b => b.Stamp).Select(b => new CurrencyPriceHistoryLine
                    {
                        ID = b.ID, Stamp = b.Stamp, InLineSumValue = b.InLineSumValue, CostValue = b.CostValue,
                        ProfitValue = b.ProfitValue, ExchangeID = b.ExchangeID, BalanceAdjustmentID = b.BalanceAdjustmentID
                    }).ToList();
                return Answer.Ok(new CurrencyPriceHistory
                {
                    Buys = buys,
                    Sum = buys.Sum(b => b.InLineSumValue),
                    SumCost = buys.Sum(b => b.CostValue),
                    SumProfit = buys.Sum(b => b.ProfitValue),
                    // The reserve the calculation started from: today's less what was bought since.
                    Reserve = info.ReserveAll - buys.Sum(b => b.InLineSumValue),
                    ReserveStamp = buys.Count > 0 ? buys[0].Stamp.AddHours(-1) : Time.Now,
                    Price = info.HistoryPrice
                });
            });

            app.MapPost("api/courses/curs", async (HttpRequest request) =>
            {
                var settings = await Answer.Body<PFSTSettings>(request);
                var calcs = store.List<Course>().Select(c => rates.Calc(c.ID)).ToList();
                return Answer.Ok(settings.Apply(calcs));
            });
            app.MapGet("api/courses/coursecalc/{id}", (int id) => Answer.Found<CourseCalc>(rates.Calc(id)));
            app.MapGet("api/courses/concurrent", (int courseid, int? count) =>
            {
                var course = rates.Course(courseid);
                if (course == null)
                    return Answer.Fail<List<ViewActualOuterCourses>>(404, "Курс не найден");
                return Answer.Ok(rates.Concurrents(course).Take(count ?? 10).ToList());
            });
            app.MapGet("api/courses/create", (CurrencyIds fromid, CurrencyIds toid) =>
            {
                if (fromid == toid)
                    return Answer.Fail<Course>(4003, "Получаемая и отправляемая валюты должны различаться");
                var from = rates.Info(fromid);
                var to = rates.Info(toid);
                if (from == null || to == null)
                    return Answer.Fail<Course>(404, "Валюта не найдена");
                if (store.List<Course>().Any(c => c.FromID == fromid && c.ToID == toid))
                    return Answer.Fail<Course>(4009, "Такой курс уже есть");
                // The rate is shown per unit of the dearer currency.
                bool bySource = (from.Price ?? 0) >= (to.Price ?? 0);
                var course = new Course
                {
                    FromID = fromid, ToID = toid,
                    BaseSource = bySource ? 1 : 0, BaseDest = bySource ? 0 : 1,
                    MinProfit = 0.01m, MinProfitDirMatch = 0.01m, MinProfitDirReverse = 0.01m, TargetProfit = 0.02m,
                    SizeStep = 0.0001m, ActiveAdmin = false, Lines = new List<CourseLine>()
                };
                course.Actual = rates.Value(course, Course.FactorByProfit(from, to, course.TargetProfit) ?? 0);
                store.Save(course);
                return Answer.Ok(rates.Course(course.ID));
            });
            app.MapPost("api/courses/setcourse", async (HttpRequest request) =>
            {
                var course = await Answer.Body<Course>(request);
                var stored = rates.Course(course.ID);
                if (stored == null)
                    return Answer.Fail<Course>(404, "Курс не найден");
                if (course.ManualManaging && course.Actual?.Check() != true)
                    return Answer.Fail<Course>(-1002, "Неверные значения курса");
                course.From = null;
                course.To = null;
                course.Lines = stored.Lines ?? new List<CourseLine>();
                if (course.ManualManaging)
                    course.Actual.Stamp = Time.Now;
                else
                    course.Actual = rates.Value(course, rates.NewFactor(course, out _));
                course.Lines.Add(new CourseLine { Stamp = course.Actual.Stamp, Factor = course.Actual.Factor });
                store.Save(course);
                return Answer.Ok(rates.Course(course.ID));
            });
            app.MapPost("api/courses/advancecalccourse", async (HttpRequest request) =>
            {
                var advance = await Answer.Body<Course>(request);
                if (rates.Course(advance.ID) == null)
                    return Answer.Fail<Course>(404, "Курс не найден");
                if (!advance.ManualManaging)
                    advance.Actual = rates.Value(advance, rates.NewFactor(advance, out _));
                return Answer.Ok(advance);
            });
            app.MapGet("api/courses/changeactive/{id}", (int id, bool active) =>
            {
                var course = store.Find<Course>(id);
                if (course == null)
                    return Answer.Fail<object>(404, "Курс не найден");
                course.ActiveAdmin = active;
                return Answer.Ok<object>(active);
            });
            // Profits arrive as a percent times 1000 (1.5 % is 1500); the answer is the stored fraction.
            app.MapGet("api/courses/changeminprofit/{id}", (int id, int profit, string direct) =>
                ChangeProfit(rates, id, profit, direct, (c, d, v) =>
                {
                    if (d == CourseDirects.backward) c.MinProfitDirReverse = v;
                    else if (d == CourseDirects.directed) c.MinProfitDirMatch = v;
                    else c.MinProfit = v;
                }));
            app.MapGet("api/courses/changecrossprofit/{id}", (int id, int profit, string direct) =>
                ChangeProfit(rates, id, profit, direct, (c, d, v) =>
                {
                    if (d == CourseDirects.backward) c.CrossMinProfitDirReverse = v;
                    else if (d == CourseDirects.directed) c.CrossMinProfitDirMatch = v;
                    else c.CrossMinProfit = v;
                }));
            app.MapGet("api/courses/changetargetprofit/{id}", (int id, int profit) =>
                ChangeProfit(rates, id, profit, null, (c, d, v) => c.TargetProfit = v));
            // "Read the competitors": their rates are read again now.
            app.MapGet("api/courses/changestateoutcourse/{id}", (int id, bool active) =>
            {
                var course = rates.Course(id);
                if (course == null)
                    return Answer.Fail<Course>(404, "Курс не найден");
                if (active)
                    foreach (var rate in store.List<OuterRate>().Where(r => r.CourseID == id))
                        rate.Stamp = Time.Now;
                return Answer.Ok(course);
            });
            app.MapPost("api/courses/bestcourses", async (HttpRequest request) =>
            {
                var req = await Answer.Body<BestCourseViewRequest>(request);
                var from = store.Find<Currency>(req.FromId);
                var to = store.Find<Currency>(req.ToId);
                if (from == null || to == null)
                    return Answer.Fail<BestCourseView>(404, "Валюта не найдена");
                var course = store.List<Course>().FirstOrDefault(c => (int)c.FromID == req.FromId && (int)c.ToID == req.ToId);
                var lines = course == null ? new List<ViewActualOuterCourses>() : rates.Concurrents(rates.Course(course.ID));
                int order = 1;
                return Answer.Ok(new BestCourseView
                {
                    FromId = req.FromId, ToId = req.ToId, From = from, To = to,
                    FromName = from.LongName, ToName = to.LongName,
                    Stamp = lines.Count > 0 ? lines.Max(l => l.Stamp) : Time.Now,
                    Lines = lines.Select(l => new BestCourseLine
                    {
                        Order = order++, Exchanger = l.Domain?.Name,
                        FromSum = l.SumFrom ?? 0, ToSum = l.SumTo ?? 0,
                        AvgCommission = to.AvgCommission, Reserve = (decimal)(l.Reserve ?? 0)
                    }).ToList()
                });
            });
            app.MapGet("api/courses/rings", () => Answer.Ok(store.List<CourseRing>().Select(r =>
            {
                foreach (var price in new[] { r.First, r.Second, r.Third })
                    if (price?.Currency != null)
                        price.Currency = store.Find<Currency>((long)price.Currency.ID);
                return r;
            }).ToList()));
            app.MapGet("api/courses/bestreservehistory", (int? ticks, DateTime? start, DateTime? end) =>
            {
                var slots = Slots(start, end, ticks);
                var history = new Dictionary<CurrencyIds, object>();
                var unit = store.One<ManagerSettings>().BaseCurrency?.ID;
                foreach (var info in store.List<CurInfo>().Select(i => rates.Info(i.Currency.ID)).Where(i => i != null && i.Currency.ID != unit && !i.Currency.BaseCurrencyID.HasValue))
                {
                    var buys = store.List<CurrencyBuy>().Where(b => b.CurrencyID == info.Currency.ID).ToList();
                    // The value tuple (Currency, lines) the client reads, written by its field names.
                    history[info.Currency.ID] = new
                    {
                        Item1 = info.Currency,
                        Item2 = slots.Select(s => new BestReserveHistoryLine
                        {
                            TimeEnd = s.end,
                            ReservePriceChanges = buys.Where(b => b.Stamp > s.begin && b.Stamp <= s.end).Sum(b => b.InLineSumValue) * (info.Price ?? 0)
                        }).ToList()
                    };
                }
                return Answer.Ok(history);
            });

            app.MapGet("api/coursechain/{id}", (CurrencyIds id) => Answer.Found(rates.Chains(id)));
            app.MapGet("api/coursechain/updateprice/{id}", (CurrencyIds id) =>
            {
                var info = store.List<CurInfo>().FirstOrDefault(i => i.Currency?.ID == id);
                if (info == null)
                    return Answer.Fail<CourseChainInfo>(404, "Валюта не найдена");
                var price = rates.ChainPrice(id);
                if (price == null)
                    return Answer.Fail<CourseChainInfo>(-2, "Нет активных цепочек расчета");
                info.Price = price;
                return Answer.Ok(rates.Chains(id));
            });
            app.MapGet("api/coursechain/outercourses/{id}", (CurrencyIds id) =>
            {
                var list = rates.OuterCourses().Where(o => o.From?.ID == id).ToList();
                return list.Count == 0 ? Answer.Fail<List<OuterCourse>>(-2, "Нет курсов из этой валюты") : Answer.Ok(list);
            });
            app.MapPost("api/coursechain/create", async (HttpRequest request) => SaveChain(store, rates, await Answer.Body<CourseChain>(request), true));
            app.MapPost("api/coursechain/edit", async (HttpRequest request) => SaveChain(store, rates, await Answer.Body<CourseChain>(request), false));
            app.MapPost("api/coursechain/delete", async (HttpRequest request) =>
            {
                var chain = await Answer.Body<CourseChain>(request);
                return store.Delete<CourseChain>(chain.ID) ? Answer.Ok(chain) : Answer.Fail<CourseChain>(404, "Цепочка не найдена");
            });
        }

        static IResult ChangeProfit(CourseRates rates, int id, int profit, string direct, Action<Course, CourseDirects, decimal> set)
        {
            var course = rates.Course(id);
            if (course == null)
                return Answer.Fail<decimal>(404, "Курс не найден");
            var value = profit / 100000m;
            if (value <= -1m || value >= 1m)
                return Answer.Fail<decimal>(400, "Процент вне допустимых границ");
            var d = Enum.TryParse<CourseDirects>(direct, true, out var parsed) ? parsed : CourseDirects.undefined;
            if (d == CourseDirects.undefined)
                d = rates.Direct(course);
            set(course, d, value);
            return Answer.Ok(value);
        }

        static IResult SaveChain(Store store, CourseRates rates, CourseChain chain, bool create)
        {
            if (chain.OuterCourseID == null || store.Find<OuterCourseRate>(chain.OuterCourseID.Value) == null)
                return Answer.Fail<CourseChainInfo>(400, "Не выбран курс цепочки");
            if (store.Find<Currency>((long)chain.CurrencyID) == null)
                return Answer.Fail<CourseChainInfo>(404, "Валюта не найдена");
            if (create)
                chain.ID = 0;
            else if (store.Find<CourseChain>(chain.ID) == null)
                return Answer.Fail<CourseChainInfo>(404, "Цепочка не найдена");
            chain.OuterCourse = null;
            chain.Course = null;
            store.Save(chain);
            return Answer.Ok(rates.Chains(chain.CurrencyID));
        }

        /// <summary>Time slots between start (default: a day before end) and end (default: now).</summary>
        static List<(DateTime begin, DateTime end)> Slots(DateTime? start, DateTime? end, int? ticks)
        {
            var last = end ?? Time.Now;
            var first = start ?? last.AddDays(-1);
            int count = Math.Max(1, ticks ?? 50);
            var step = (last - first) / count;
            return Enumerable.Range(0, count).Select(i => (first + step * i, first + step * (i + 1))).ToList();
        }
    }

    /// <summary>
    /// Joins the stored currencies, reserves and courses and calculates the courses from the
    /// currencies' prices and the competitors' rates.
    /// </summary>
    public class CourseRates
    {
        readonly Store store;

        public CourseRates(Store store)
        {
            this.store = store;
        }

        Currency currency(CurrencyIds id)
        {
            var c = store.Find<Currency>((long)id);
            if (c != null && c.PaySystem == null)
                c.PaySystem = store.Find<PaySysInfo>((long)c.PaySystemID);
            return c;
        }

        /// <summary>Where a reserve stands against the currency's levels; one without levels (the base unit) counts as enough.</summary>
        public static ReserveState State(decimal reserve, Currency c)
        {
            if (c.OverBalance == 0 && c.MaxBalance == 0 && c.MinBalance == 0) return ReserveState.StateEnough;
            if (reserve < c.MinBalance) return ReserveState.StateCriticalLow;
            if (reserve < c.TargetBalance) return ReserveState.StateLow;
            if (reserve < c.MaxBalance) return ReserveState.StateEnough;
            if (reserve < c.OverBalance) return ReserveState.StateMany;
            return ReserveState.StateOver;
        }

        /// <summary>The currency's reserves and prices; with flows, its exchange flows too.</summary>
        public CurInfo Info(CurrencyIds id, bool flows = false)
        {
            var stored = store.List<CurInfo>().FirstOrDefault(i => i.Currency?.ID == id);
            var c = currency(id);
            if (stored == null || c == null)
                return null;
            // A copy: requests with and without flows run side by side.
            var info = Json.Read<CurInfo>(Json.Write(stored));
            info.Currency = c;
            if (info.PriceCurrency != null)
                info.PriceCurrency = currency(info.PriceCurrency.ID);
            info.ReserveState = State(info.ReserveAll, c);
            info.ReserveStateReceive = State(info.ReserveReceive, c);
            info.ReserveStateSend = State(info.ReserveSend, c);
            if (flows)
            {
                // In: the currency came in (a flow's In side); out: it went out (its Out side).
                info.InFlow = Flows(store.List<CurrencyFlow>().Where(f => f.InCurrencyID == id), info);
                info.InFlowSum = Total(info.InFlow);
                info.OutFlow = Flows(store.List<CurrencyFlow>().Where(f => f.OutCurrencyID == id), info);
                info.OutFlowSum = Total(info.OutFlow);
            }
            return info;
        }

        /// <summary>
        /// Flow lines with their counterparts, the sums brought to the currency's units by the
        /// prices (a flow's Sum is in its In currency) and each line's share.
        /// </summary>
        List<CurrencyFlow> Flows(IEnumerable<CurrencyFlow> stored, CurInfo info)
        {
            var lines = stored.Select(f =>
            {
                var inInfo = store.List<CurInfo>().FirstOrDefault(i => i.Currency?.ID == f.InCurrencyID);
                decimal factor = f.InCurrencyID == info.Currency.ID || !(info.Price > 0) ? 1m : (inInfo?.Price ?? 0) / info.Price.Value;
                return new CurrencyFlow
                {
                    Begin = f.Begin, End = f.End, CourseID = f.CourseID,
                    InCurrencyID = f.InCurrencyID, InCurrency = f.InCurrencyID.HasValue ? currency(f.InCurrencyID.Value) : null,
                    OutCurrencyID = f.OutCurrencyID, OutCurrency = f.OutCurrencyID.HasValue ? currency(f.OutCurrencyID.Value) : null,
                    Sum = f.Sum * factor, AverageSum = f.AverageSum * factor,
                    Profit = f.Profit, LiderProfit = f.LiderProfit, CoursePosition = f.CoursePosition
                };
            }).OrderByDescending(f => f.Sum).ToList();
            var all = lines.Sum(f => f.Sum);
            foreach (var f in lines)
                f.Percept = all == 0 ? 0 : f.Sum * 100m / all;
            return lines;
        }

        static CurrencyFlow Total(List<CurrencyFlow> lines)
        {
            var sum = lines.Sum(f => f.Sum);
            return new CurrencyFlow
            {
                Begin = lines.Count == 0 ? Time.Now : lines.Min(f => f.Begin),
                End = lines.Count == 0 ? Time.Now : lines.Max(f => f.End),
                Sum = sum,
                AverageSum = lines.Sum(f => f.AverageSum),
                Percept = lines.Count == 0 ? 0 : 100,
                Profit = sum == 0 ? 0 : lines.Sum(f => f.Profit * f.Sum) / sum
            };
        }

        public Course Course(int id)
        {
            var course = store.Find<Course>(id);
            if (course == null)
                return null;
            course.From = currency(course.FromID);
            course.To = currency(course.ToID);
            return course;
        }

        /// <summary>
        /// The course's direction by its currencies' reserves: collecting the received currency or
        /// releasing the sent one goes with the course (directed), the opposite against it.
        /// </summary>
        public CourseDirects Direct(Course course)
        {
            var from = currency(course.FromID)?.BalanceDirect ?? 0;
            var to = currency(course.ToID)?.BalanceDirect ?? 0;
            int score = Math.Sign(from) - Math.Sign(to);
            return score > 0 ? CourseDirects.directed : score < 0 ? CourseDirects.backward : CourseDirects.Neutral;
        }

        /// <summary>The minimum profit for the course's direction.</summary>
        decimal directMinProfit(Course course, CourseDirects direct) =>
            direct == CourseDirects.directed ? course.MinProfitDirMatch
            : direct == CourseDirects.backward ? course.MinProfitDirReverse
            : course.MinProfit;

        /// <summary>Profit of the reverse course (the cross), when there is one with a rate.</summary>
        decimal? crossProfit(Course course)
        {
            var reverse = store.List<Course>().FirstOrDefault(c => c.FromID == course.ToID && c.ToID == course.FromID);
            if (reverse?.Actual == null)
                return null;
            return shared.Course.ProfitByFactor(Info(reverse.FromID), Info(reverse.ToID), reverse.Actual.Factor);
        }

        /// <summary>
        /// The minimum profit in force: the direction's own, raised to the cross minimum less the
        /// cross profit when the cross minimum is set and the cross is known.
        /// </summary>
        decimal minProfit(Course course, out decimal? cross, out bool crossUsed)
        {
            var min = directMinProfit(course, Direct(course));
            cross = crossProfit(course);
            crossUsed = cross.HasValue && course.CrossMinProfit > 0 && course.CrossMinProfit - cross.Value > min;
            return crossUsed ? course.CrossMinProfit - cross.Value : min;
        }

        /// <summary>
        /// The factor to publish: a step above the best competitor that is not blacked, never
        /// giving more than the minimum profit allows; without competitors, the target profit's.
        /// Then kept within MinCourse / MaxCourse (shifted tells that MaxCourse cut it).
        /// </summary>
        public decimal NewFactor(Course course, out bool shifted)
        {
            shifted = false;
            if (course.ManualManaging && course.Actual != null)
                return course.Actual.Factor;
            var from = Info(course.FromID);
            var to = Info(course.ToID);
            var min = minProfit(course, out _, out _);
            var limit = shared.Course.FactorByProfit(from, to, min) ?? 0;
            var outers = store.List<OuterRate>().Where(r => r.CourseID == course.ID && !r.Blacked).ToList();
            var factor = outers.Count == 0
                ? shared.Course.FactorByProfit(from, to, course.TargetProfit) ?? 0
                : Math.Min(outers.Max(r => r.Factor) + course.SizeStep, limit);
            if (course.MinCourse > 0 && factor < course.MinCourse)
                factor = course.MinCourse;
            if (course.MaxCourse > 0 && factor > course.MaxCourse)
            {
                factor = course.MaxCourse;
                shifted = true;
            }
            return factor;
        }

        /// <summary>A rate value at the factor, on the course's base side (BaseDest, else BaseSource or 1).</summary>
        public CourseValue Value(Course course, decimal factor)
        {
            var value = new CourseValue { Factor = factor, Stamp = Time.Now };
            if (course.BaseDest > 0)
            {
                value.SumTo = course.BaseDest;
                value.SumFrom = factor == 0 ? 0 : course.BaseDest / factor;
            }
            else
            {
                value.SumFrom = course.BaseSource > 0 ? course.BaseSource : 1;
                value.SumTo = value.SumFrom * factor;
            }
            return value;
        }

        /// <summary>The competitors' rates of the course and, under the own domain, its published rate; best first.</summary>
        public List<ViewActualOuterCourses> Concurrents(Course course)
        {
            var lines = store.List<OuterRate>().Where(r => r.CourseID == course.ID).Select(r =>
            {
                var value = Value(course, r.Factor);
                return new ViewActualOuterCourses
                {
                    DomainID = r.DomainID, Domain = store.Find<OuterCourseDomain>(r.DomainID), Name = "outer",
                    Blacked = r.Blacked, SumFrom = value.SumFrom, SumTo = value.SumTo, Factor = r.Factor,
                    AverageFactor = r.Factor, Reserve = r.Reserve, AverageReserve = r.Reserve, Stamp = r.Stamp
                };
            }).ToList();
            if (course.Actual != null && course.ActiveAdmin)
            {
                var own = store.One<ManagerSettings>().OwnDomain;
                lines.Add(new ViewActualOuterCourses
                {
                    DomainID = own, Domain = new OuterCourseDomain { ID = own, Name = "Свой курс" }, Name = "own",
                    SumFrom = course.Actual.SumFrom, SumTo = course.Actual.SumTo, Factor = course.Actual.Factor,
                    AverageFactor = course.Actual.Factor, Reserve = (float)(Info(course.ToID)?.Reserve ?? 0), Stamp = course.Actual.Stamp
                });
            }
            return lines.OrderByDescending(l => l.Factor).ToList();
        }

        /// <summary>The course calculated: sides, new factor, profits, place among competitors, activity.</summary>
        public CourseCalcManager Calc(int id)
        {
            var course = Course(id);
            if (course == null)
                return null;
            var from = Info(course.FromID);
            var to = Info(course.ToID);
            if (from == null || to == null)
                return null;
            var min = minProfit(course, out var cross, out var crossUsed);
            var factor = NewFactor(course, out var shifted);
            var outers = store.List<OuterRate>().Where(r => r.CourseID == id && !r.Blacked).ToList();
            var own = course.Actual?.Factor ?? factor;
            var direct = Direct(course);

            string reason = null;
            if (!course.ActiveAdmin)
                reason = "Курс выключен";
            else if (!from.Currency.InActive)
                reason = "Прием " + from.Currency.AdminName + " выключен";
            else if (!to.Currency.OutActive)
                reason = "Выдача " + to.Currency.AdminName + " выключена";
            else if (to.ReserveStateSend == ReserveState.StateCriticalLow)
                reason = "Нет резерва " + to.Currency.AdminName;
            course.Active = reason == null;

            var calc = new CourseCalcManager
            {
                Course = course,
                Source = new CourseCalcSide { Info = from, ReserveStateReceive = from.ReserveStateReceive, ReserveStateSend = from.ReserveStateSend },
                Dest = new CourseCalcSide { Info = to, ReserveStateReceive = to.ReserveStateReceive, ReserveStateSend = to.ReserveStateSend },
                SourceDirect = (BalanceDirects)from.Currency.BalanceDirect,
                DestDirect = (BalanceDirects)to.Currency.BalanceDirect,
                NewFactor = factor,
                MinProfit = min,
                CrossProfit = cross,
                CrossProfitUsed = crossUsed,
                ShiftedMaxFactor = shifted,
                ShiftedProfit = shifted ? shared.Course.ProfitByFactor(from, to, factor) : null,
                Outers = Concurrents(course),
                NoActiveReason = reason,
                Direct = direct,
                Position = outers.Count(r => r.Factor > own) + 1,
                LiderProfit = outers.Count == 0 ? 0 : shared.Course.ProfitByFactor(from, to, outers.Max(r => r.Factor)),
                BlackedPresent = store.List<OuterRate>().Any(r => r.CourseID == id && r.Blacked),
                CalcProfit = shared.Course.ProfitByFactor(from, to, factor),
                NewProfit = shared.Course.ProfitByFactor(from, to, factor, to.HistoryPrice ?? 0),
                BestLink = $"/bestcourses/{(int)course.FromID}/{(int)course.ToID}/{course.ID}"
            };
            calc.Debug = $"<p>Цена {from.Currency.AdminName}: {from.Price} / {to.Currency.AdminName}: {to.Price}</p>"
                + $"<p>Направление: {direct}; мин. прибыль {min * 100:F2} %" + (cross.HasValue ? $"; кросс {cross.Value * 100:F2} %" : "") + "</p>"
                + $"<p>Конкурентов: {outers.Count}; лучший курс {(outers.Count == 0 ? "-" : outers.Max(r => r.Factor).ToString())}</p>"
                + $"<p>Новый курс {factor}" + (shifted ? " (ограничен максимумом)" : "") + "</p>";
            return calc;
        }

        public List<OuterCourse> OuterCourses() => store.List<OuterCourseRate>().Select(o => new OuterCourse
        {
            ID = o.ID,
            From = o.From == null ? null : currency(o.From.ID),
            ToID = o.ToID,
            To = currency(o.ToID),
            Domain = o.Domain
        }).ToList();

        /// <summary>The currency's price and its chains, in variant and step order.</summary>
        public CourseChainInfo Chains(CurrencyIds id)
        {
            var info = Info(id);
            if (info == null)
                return null;
            var outers = OuterCourses();
            var lines = store.List<CourseChain>().Where(c => c.CurrencyID == id).OrderBy(c => c.Variant).ThenBy(c => c.Order).ToList();
            foreach (var line in lines)
                line.OuterCourse = outers.FirstOrDefault(o => o.ID == line.OuterCourseID);
            return new CourseChainInfo
            {
                CurPrice = new CurPrice { Currency = info.Currency, PriceMoney = new Money(info.Price ?? 0, info.PriceCurrency) },
                Lines = lines
            };
        }

        /// <summary>
        /// The price by the active chains: along each variant the steps' rates times their factors
        /// bring one unit to the last step's currency, valued at its price; the variants are
        /// averaged. Null without an active complete variant.
        /// </summary>
        public decimal? ChainPrice(CurrencyIds id)
        {
            var prices = new List<decimal>();
            foreach (var variant in store.List<CourseChain>().Where(c => c.CurrencyID == id).GroupBy(c => c.Variant))
            {
                var steps = variant.OrderBy(c => c.Order).ToList();
                if (steps.Any(s => !s.Active))
                    continue;
                decimal amount = 1m;
                CurrencyIds last = id;
                bool complete = true;
                foreach (var step in steps)
                {
                    var outer = step.OuterCourseID.HasValue ? store.Find<OuterCourseRate>(step.OuterCourseID.Value) : null;
                    if (outer == null || outer.From?.ID != last)
                    {
                        complete = false;
                        break;
                    }
                    amount *= outer.Rate * step.Factor;
                    last = outer.ToID;
                }
                var lastPrice = Info(last)?.Price;
                if (complete && steps.Count > 0 && lastPrice.HasValue)
                    prices.Add(amount * lastPrice.Value);
            }
            return prices.Count == 0 ? null : prices.Average();
        }
    }
}
