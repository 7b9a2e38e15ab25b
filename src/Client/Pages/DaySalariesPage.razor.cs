/*
 * Loads the salary accruals for one route date once, when the page initializes. The date string is
 * parsed with the invariant culture into day for the title, and the same raw string is passed to
 * the repository. A nonzero result code or an exception is only written to the console and leaves
 * Salary null.
 */
using Microsoft.AspNetCore.Components;
using shared;
using templates;

namespace manager.client.Pages
{
    public partial class DaySalariesPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// The requested day, read from the route for the page title.
        /// </summary>
        DateTime day;
        List<AccrualDividend>? Salary;

        [Parameter] public string? date { get; set; }

        [Inject] IManagerRepository repository { get; set; } = default!;
        [Inject] LocalStorage storage { get; set; } = default!;

        protected override async Task OnInitializedAsync()
        {
            if (!string.IsNullOrWhiteSpace(date))
            {
                DateTime.TryParse(date, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out day);
                try
                {
                    var res = await repository.DaySalaries(date);
                    // A zero Code marks success, and only then is Salary replaced.
                    if (res.Code == 0) { Salary = res.Value; }
                    else
                    {
                        System.Console.WriteLine($"Salary load error {res.Code} {res.Description}");
                    }
                    StateHasChanged();
                }
                catch (Exception ex) { System.Console.WriteLine($"Salary load error {ex.Message}{ex.StackTrace}"); }
            }
        }

        public void Dispose()
        {
        }
    }
}
