// Stand-in for the API server: the endpoints of the operations pages (robots, SMS, info pages,
// work shifts, the log).
using shared;
using shared.PFST;
using templates;

namespace api
{
    /// <summary>The step log of one robot, kept by the robot's ID (the stand-in's own record).</summary>
    public class RobotLog
    {
        public int ID { get; set; }
        public List<RobotDebugLine> Lines { get; set; } = new List<RobotDebugLine>();
    }

    public static class OperationsEndpoints
    {
        public static void MapOperations(this WebApplication app, Store store, Account account)
        {
            // Robots: the list, start / stop / restart (a change of the stored robot), the step log.
            app.MapGet("api/robots", () => Answer.Bare(store.List<RobotInfo>()));
            app.MapGet("api/robots/start/{id}", (int id) => RobotAction(store, id, true, "Запущен"));
            app.MapGet("api/robots/stop/{id}", (int id) => RobotAction(store, id, false, "Остановлен"));
            app.MapGet("api/robots/restart/{id}", (int id) => RobotAction(store, id, true, "Перезапущен"));
            app.MapGet("api/robots/stepdebug/{id}", (int id) =>
            {
                if (store.Find<RobotInfo>(id) == null)
                    return Answer.Fail<List<RobotDebugLine>>(404, "Процесс не найден");
                return Answer.Ok(store.Find<RobotLog>(id)?.Lines ?? new List<RobotDebugLine>());
            });

            // SMS received, newest first.
            app.MapGet("api/support/sms", () =>
                Answer.Ok(store.List<SmsMessage>().OrderByDescending(s => s.ReceiveStamp).ToList()));

            // Info pages: their ID is a text (the page's address name), so they are kept by it here.
            app.MapGet("api/content/getpages", () =>
                Answer.Ok(store.List<InfoPage>().OrderBy(p => p.Order).Select(Head).ToList()));
            app.MapGet("api/content/getpage/{id}", (string id) => Answer.Found(FindPage(store, id)));
            app.MapGet("api/content/delete/{id}", (string id) =>
            {
                var pages = store.List<InfoPage>();
                lock (pages)
                {
                    var page = FindPage(store, id);
                    if (page == null)
                        return Answer.Fail<InfoPage>(404, "Страница не найдена");
                    pages.Remove(page);
                    return Answer.Ok(page);
                }
            });
            app.MapPost("api/content/setpage", async (HttpRequest request) =>
            {
                var page = await Answer.Body<InfoPage>(request);
                if (string.IsNullOrWhiteSpace(page?.ID))
                    return Answer.Fail<InfoPage>(400, "Не указан ID страницы");
                var pages = store.List<InfoPage>();
                lock (pages)
                {
                    pages.Remove(FindPage(store, page.ID));
                    pages.Add(page);
                }
                return Answer.Ok(page);
            });

            // Work shift groups and their schedule.
            app.MapGet("api/workshift/groups", () => Answer.Bare(store.List<WorkShiftGroup>()));
            app.MapGet("api/workshift/group/{id}", (int id) =>
            {
                var group = store.Find<WorkShiftGroup>(id);
                if (group == null)
                    return Results.NotFound();
                // The operators that may be put on its shifts: the service's own staff.
                group.Operators = store.List<Client>().Where(c => c.Own).ToList();
                return Answer.Bare(group);
            });
            app.MapPost("api/workshift/groupcreate", async (HttpRequest request) =>
            {
                var group = await Answer.Body<WorkShiftGroup>(request);
                group.ID = 0;
                return Answer.Ok(store.Save(group));
            });
            app.MapPost("api/workshift/groupedit", async (HttpRequest request) =>
            {
                var group = await Answer.Body<WorkShiftGroup>(request);
                if (store.Find<WorkShiftGroup>(group.ID) == null)
                    return Answer.Fail<WorkShiftGroup>(404, "Группа не найдена");
                // Shifts marked for deletion go now; the rest belong to this group.
                group.Shifts = (group.Shifts ?? new List<WorkShift>()).Where(s => !s.Deleted).ToList();
                group.Shifts.ForEach(s => s.GroupId = group.ID);
                return Answer.Ok(store.Save(group));
            });
            app.MapGet("api/workshift/groupdelete/{id}", (int id) =>
            {
                var group = store.Find<WorkShiftGroup>(id);
                if (group == null)
                    return Answer.Fail<WorkShiftGroup>(404, "Группа не найдена");
                store.Delete<WorkShiftGroup>(id);
                var shedules = store.List<WorkShiftShedule>();
                lock (shedules)
                    shedules.RemoveAll(s => s.WorkShiftGroupID == id);
                return Answer.Ok(group);
            });
            app.MapPost("api/workshift/generatesheds", async (HttpRequest request) =>
            {
                var posted = await Answer.Body<WorkShiftGroup>(request);
                var group = store.Find<WorkShiftGroup>(posted.ID);
                if (group == null)
                    return Answer.Fail<WorkShiftGroup>(404, "Группа не найдена");
                if (posted.End <= posted.Begin)
                    return Answer.Fail<WorkShiftGroup>(400, "Окончание должно быть позже начала");
                if (group.Shifts == null || group.Shifts.Count == 0)
                    return Answer.Fail<WorkShiftGroup>(400, "В группе нет смен");
                Generate(store, group, posted.Begin, posted.End);
                group.Begin = posted.Begin;
                group.End = posted.End;
                return Answer.Ok(group);
            });
            app.MapGet("api/workshift/shedules/{id?}", (int? id) =>
                Answer.Bare(store.List<WorkShiftShedule>().Where(s => id == null || s.WorkShiftGroupID == id).OrderBy(s => s.Begin).ToList()));
            app.MapPost("api/workshift/sheduledelete", async (HttpRequest request) =>
            {
                var shedule = await Answer.Body<WorkShiftShedule>(request);
                var shedules = store.List<WorkShiftShedule>();
                lock (shedules)
                {
                    // A schedule line is told by its group, its shift and its start.
                    var removed = shedules.RemoveAll(s => s.WorkShiftGroupID == shedule.WorkShiftGroupID
                        && s.Begin == shedule.Begin && s.WorkShift?.Name == shedule.WorkShift?.Name);
                    if (removed == 0)
                        return Answer.Fail<List<WorkShiftShedule>>(404, "Строка графика не найдена");
                    return Answer.Ok(shedules.OrderBy(s => s.Begin).ToList());
                }
            });

            // The log: all lines for the grid, and the folding of the repeats of one line.
            app.MapGet("api/Logging/Query", () =>
            {
                var lines = store.List<Logging>().OrderByDescending(l => l.Stamp).ToList();
                return Answer.Grid(lines);
            });
            app.MapGet("api/logging/compress/{id}", (int id) =>
            {
                var lines = store.List<Logging>();
                lock (lines)
                {
                    var line = lines.FirstOrDefault(l => l.ID == id);
                    if (line == null)
                        return Answer.Fail<object>(404, "Строка не найдена");
                    var same = lines.Where(l => l.Level == line.Level && l.Section == line.Section && l.Message == line.Message).ToList();
                    line.Count = same.Sum(l => Math.Max(l.Count, 1));
                    line.Stamp = same.Min(l => l.Stamp);
                    line.End = same.Max(l => l.End > l.Stamp ? l.End : l.Stamp);
                    lines.RemoveAll(l => l != line && same.Contains(l));
                    return Answer.Ok<object>(line);
                }
            });
        }

        static IResult RobotAction(Store store, int id, bool alive, string text)
        {
            var robot = store.Find<RobotInfo>(id);
            if (robot == null)
                return Answer.Fail<RobotInfo>(404, "Процесс не найден");
            robot.Alive = alive;
            robot.LastActive = DateTime.UtcNow;
            var log = store.Find<RobotLog>(id) ?? store.Save(new RobotLog { ID = id });
            log.Lines.Add(new RobotDebugLine { Stamp = robot.LastActive, Step = log.Lines.Count == 0 ? 1 : log.Lines.Max(l => l.Step) + 1, Text = text });
            return Answer.Ok(robot);
        }

        static InfoPage FindPage(Store store, string id) =>
            store.List<InfoPage>().FirstOrDefault(p => string.Equals(p.ID, id, StringComparison.OrdinalIgnoreCase));

        static InfoPageHead Head(InfoPage page) => new InfoPageHead
        {
            ID = page.ID, Order = page.Order, Type = page.Type, Context = page.Context, Title = page.Title, Visible = page.Visible
        };

        /// <summary>
        /// Fills the group's schedule from begin to end: the live shifts repeat in cycles as long as
        /// the latest shift's end (Shift + Span), the first cycle starting at begin. Lines of the group
        /// that start in the period are replaced.
        /// </summary>
        static void Generate(Store store, WorkShiftGroup group, DateTime begin, DateTime end)
        {
            var shifts = group.Shifts.Where(s => !s.Deleted).ToList();
            var cycle = shifts.Max(s => s.Shift + s.Span);
            if (cycle <= TimeSpan.Zero)
                cycle = TimeSpan.FromDays(1);
            var clients = store.List<Client>();
            var shedules = store.List<WorkShiftShedule>();
            lock (shedules)
            {
                shedules.RemoveAll(s => s.WorkShiftGroupID == group.ID && s.Begin >= begin && s.Begin < end);
                for (var start = begin; start < end; start += cycle)
                    foreach (var shift in shifts)
                    {
                        var from = start + shift.Shift;
                        if (from >= end)
                            continue;
                        shedules.Add(new WorkShiftShedule
                        {
                            WorkShiftGroupID = group.ID,
                            WorkShift = shift,
                            Client = clients.FirstOrDefault(c => c.ID == shift.ClientID),
                            Begin = from,
                            End = from + shift.Span
                        });
                    }
            }
        }
    }
}
