/*
 * Shows external exchanger rates for one currency pair taken from the route, next to the course
 * calculation for the course id in the route. On initialization a PageRefresh calls refresh with a
 * 1000 argument. Each call runs loadBest and loadCouncurrents concurrently: the first fills
 * Courses from repository.BestChangeCourse, and the second fills Calc from repository.GetCourse.
 * The page passes itself as a cascading BestCoursesPage value to everything inside its content,
 * including the CourseInfo panel. Rendering shows a status row, a table of exchanger offers and
 * the CourseInfo panel, and the table shows a loading row until data arrives.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using shared;
using manager.client.Shared;
using manager.client.Templates;
using templates;

namespace manager.client.Pages;

/// <summary>
/// All three segments are strings parsed with int.Parse on every refresh; a non-numeric segment
/// makes that load throw, and the exception is only logged.
/// </summary>
[Route("/bestcourses/{from}/{to}/{course}")]
public class BestCoursesPage : ComponentBase, ICoursePage, IDisposable
{
    [Inject]
    HttpApiClient http { get; set; }

    [Inject]
    IManagerRepository repository { get; set; }

    [Parameter] public string from { get; set; }
    [Parameter] public string to { get; set; }
    [Parameter] public string course { get; set; }

    public BestCourseView Courses { get; set; }
    CourseInfo info { get; set; }
    public Course Last { get; }
    /// <summary>
    /// Returns the course from the latest successful GetCourse result, or null until one arrives;
    /// assignments are ignored.
    /// </summary>
    public Course Advance
    {
        get => Calc?.Course;
        set { }
    }

    public CurInfo FromCur { get; set; }
    public CurInfo ToCur { get; set; }
    /// <summary>
    /// Replaced on each successful loadCouncurrents.
    /// </summary>
    public CourseCalc Calc { get; set; }

    public ViewActualOuterCourses ZeroCourse { get; set; }

    PageRefresh refresher = null;

    string apiTable = "";
    TimeSpan apiPeriod = TimeSpan.FromSeconds(10);
    DateTime apiLastRead = DateTime.MinValue;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTemplate>(0);
        // The title takes the pair names from Courses, so both names are blank until the first
        // successful load.
        builder.AddComponentParameter(1, "TitleText", $"Курсы на bestchange {Courses?.From?.LongName} >> {Courses?.To?.LongName}");
        builder.AddAttribute(2, "Content", (RenderFragment)renderCascade);
        builder.CloseComponent();
    }

    void renderCascade(RenderTreeBuilder builder)
    {
        // Any descendant that declares a cascading BestCoursesPage parameter receives this
        // instance.
        builder.OpenComponent<CascadingValue<BestCoursesPage>>(3);
        builder.AddComponentParameter(4, "Value", this);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)renderContent);
        builder.CloseComponent();
    }

    void renderContent(RenderTreeBuilder builder)
    {
        // The status row appears only after Courses has been set by a successful loadBest.
        if (Courses != null)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row");

            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "mr-3");
            builder.AddContent(10, Courses?.FromName);
            builder.CloseElement();

            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "mr-3");
            builder.AddContent(13, Courses?.ToName);
            builder.CloseElement();

            builder.AddMarkupContent(14, "\n                    ");

            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "mr-3");
            builder.AddContent(17, Courses == null ? null : XDateTime.View(Courses.Stamp, "HH:mm:ss"));
            builder.CloseElement();

            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "mr-3");
            // Age of the data in whole seconds, truncated by the int cast; a Stamp 12.7 seconds
            // old shows 12.
            builder.AddContent(20, (int)(Time.Now - Courses.Stamp).TotalSeconds);
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "row");

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "col-sm-6");
        builder.OpenElement(25, "table");
        builder.AddAttribute(26, "id", "RobotsTable");
        builder.AddAttribute(27, "class", "table table-striped table-bordered small");
        builder.AddAttribute(28, "style", "width:100%");
        builder.AddMarkupContent(29, "<thead><tr><th>#</th>\n                                <th>Обменник</th>\n                                <th>Получаем</th>\n                                <th>Отдаём</th>\n                                <th>Комиссия</th>\n                                <th>Резерв</th></tr></thead>\n                        ");
        builder.OpenElement(30, "tbody");
        // Null Lines, including before any load, gives one loading row across all six columns; an
        // empty list gives an empty table body.
        if (Courses?.Lines == null)
        {
            builder.OpenElement(31, "tr");
            builder.OpenElement(32, "td");
            builder.AddAttribute(33, "colspan", "6");
            builder.OpenComponent<Loading>(34);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            int row = 1;
            foreach (var line in Courses.Lines)
            {
                builder.OpenElement(35, "tr");
                builder.AddAttribute(36, "role", "row");
                // row starts at 1, so the first line gets the class odd and the second gets even.
                builder.AddAttribute(37, "class", row % 2 == 0 ? "even" : "odd");

                builder.OpenElement(38, "td");
                builder.AddContent(39, line.Order);
                builder.CloseElement();

                builder.OpenElement(41, "td");
                builder.AddContent(42, line.Exchanger);
                builder.CloseElement();

                builder.OpenElement(44, "td");
                // A sum of exactly 1 prints as plain 1; other sums use fixed-point with the
                // currency's RoundDecimal digits, so 1234.5678 with RoundDecimal 2 gives 1234.57.
                builder.AddContent(45, line.FromSum == 1 ? "1" : line.FromSum.ToString($"F{Courses.From.RoundDecimal}"));
                builder.CloseElement();

                builder.OpenElement(47, "td");
                builder.AddContent(48, line.ToSum == 1 ? "1" : line.ToSum.ToString($"F{Courses.To.RoundDecimal}"));
                builder.CloseElement();

                builder.OpenElement(50, "td");
                builder.AddContent(51, line.AvgCommission);
                builder.CloseElement();

                builder.OpenElement(53, "td");
                // The reserve uses the To currency's precision, the same as the received sum.
                builder.AddContent(54, line.Reserve.ToString($"F{Courses.To.RoundDecimal}"));
                builder.CloseElement();

                builder.CloseElement();
                row++;
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "col-sm-6");
        builder.OpenComponent<CourseInfo>(58);
        builder.AddComponentParameter(59, "AddZeroCourse", false);
        builder.AddComponentReferenceCapture(60, value => info = (CourseInfo)value);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    public void Dispose()
    {
        // Stops the periodic refresh; the null check covers disposal before OnInitialized has run.
        refresher?.Dispose();
    }

    protected override void OnInitialized()
    {
        refresher = PageRefresh.Run(refresh, 1000); // 2 courses -- 1 second
    }

    protected async Task loadAPI()
    {
        if (Courses.FromOuterId != 0 && Courses.ToOuterId != 0 && (Time.Now - apiLastRead) > apiPeriod)
            try
            {
                apiLastRead = Time.Now;
                var apiRequest =
                    $"https://www.bestchange.ru/api.php?action=getrates&from={Courses.FromOuterId}&to={Courses.ToOuterId}";
                var apiResponse = await http.GetAsync(apiRequest);
                if (apiResponse.IsSuccessStatusCode)
                    apiTable = await apiResponse.Content.ReadAsStringAsync();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
    }

    async Task loadCouncurrents()
    {
        try
        {
            // The course segment is parsed on each call; only a zero Code replaces Calc and
            // triggers a re-render.
            var r = await repository.GetCourse(int.Parse(course));
            if (r.Code == 0)
            {
                Calc = r.Value;
                StateHasChanged();
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    protected Task refresh()
    {
        // Both loads start at once and WhenAll waits for both; each catches and logs its own
        // exceptions, so a failure in one does not stop the other.
        return Task.WhenAll(loadBest(), loadCouncurrents());
    }

    async Task loadBest()
    {
        try
        {
            BestCourseViewRequest request;
            // After the first successful load of the route's pair the last Stamp is sent with the
            // ids from the previous result; until then, or once the route names another pair, the
            // ids come from the route.
            if (Courses?.Stamp > DateTime.MinValue && Courses.FromId == int.Parse(from) && Courses.ToId == int.Parse(to))
                request = new BestCourseViewRequest { FromId = Courses.FromId, ToId = Courses.ToId, Stamp = Courses.Stamp }; 
            else
                request = new BestCourseViewRequest { FromId = int.Parse(from), ToId = int.Parse(to)};

            // A nonzero Code keeps the previous Courses, yet StateHasChanged still runs, so the
            // age in seconds is recomputed against the current time.
            var r = await repository.BestChangeCourse(request);
            if (r.Code == 0)
                Courses = r.Value;
            StateHasChanged();
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }
}
