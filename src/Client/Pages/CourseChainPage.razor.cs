/*
 * Code-behind for the /coursechain page: it loads currencies on start, and clicking one loads that
 * currency's chain info into Info through the injected repository. Chain lines can be deleted,
 * toggled active or added; adding first builds a draft in newLine along with candidate outer
 * courses and sets creating, then saveChain sends the draft. Each repository response counts as
 * successful when Code is 0, and its Value then replaces the page data; exceptions are only
 * written to the console. A currency must be selected before updatePrice or createChain, since
 * both read Info.CurPrice.
 */
using Microsoft.AspNetCore.Components;
using shared;
using templates;

namespace manager.client.Pages
{
	[Route("/coursechain")]
	public partial class CourseChainPage : IDisposable
    {
		[Inject]
		private LocalStorage storage { get; set; }

		[Inject]
		private IManagerRepository repository { get; set; }

		private Result result;
		private CourseChainInfo Info { get; set; }
        private CurrencyIds Selected { get; set; }
		private List<Currency> Currencies { get; set; }

		private bool creating { get; set; }
		private CourseChain newLine { get; set; }
		private IEnumerable<OuterCourse> outerCourses { get; set; }
		/// <summary>
		/// Gives the form a bindable course ID for the draft: it reads as null when there is no
		/// draft, and setting it does nothing then.
		/// </summary>
		private int? newOuterCourseId
		{
			get { return newLine?.OuterCourseID; }
			set { if (newLine != null) { newLine.OuterCourseID = value; } }
		}

		public void Dispose()
		{
		}

		protected override async Task OnInitializedAsync()
        {
			creating = false;
			try
			{
				Currencies = await repository.GetCurrencies();
				StateHasChanged();
			}
			catch(Exception e)
			{
				Console.WriteLine($"Currencies refresh error " + e.Message);
			}
        }

        protected override async Task OnAfterRenderAsync(bool first)
        {
        }
        private async Task updatePrice()
        {
            try
            {
				result = null;
				var response = await repository.UpdatePrice(Info.CurPrice.Currency.ID);
				if (response.Code == 0)
				{
					Info = response.Value;
				}
				// result is replaced on every path: with the response whatever its Code, or with a
				// Result built from the exception.
				result = response;
            }
            catch (Exception e)
            {
                Console.WriteLine($"updatePrice error " + e.Message);
				result = new Result(e);
            }
            await InvokeAsync(StateHasChanged);
        }
        private async Task refreshChains()
        {
            try
            {
                var response = await repository.RefreshChains(Selected);
				if (response.Code == 0)
				{
					Info = response.Value;
                    StateHasChanged();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"refreshChains error " + e.Message);
            }
        }
        private async Task refreshCourses(CurrencyIds id)
        {
			try
			{
                var response = await repository.RefreshCourses(id);
                if (response.Code == 0)
                {
					// Keeps the first course for each combination of target currency, domain type
					// and domain group, so two courses with equal ToID, Type and Group appear
					// once.
					outerCourses = response.Value.GroupBy(l => new { l.ToID, l.Domain.Type, l.Domain.Group })
						.Select(c => c.FirstOrDefault());
                }
				else if (response.Code == -2)
				{
					outerCourses = new List<OuterCourse>();
				}

            }
            catch (Exception e)
            {
                Console.WriteLine($"refreshCourses error " + e.Message);
            }
		}
		private async Task OnCurrencyClick(Currency currency)
        {
            Selected = currency.ID;
			await refreshChains();
		}
		private async Task deleteChain(CourseChain chain)
		{
			try
			{
                var response = await repository.DeleteChain(chain);
                if (response.Code == 0)
                {
					// The chains are reloaded for the Selected currency instead of taking data
					// from the delete response.
					await refreshChains();
                }

            }
			catch (Exception e)
			{
				Console.WriteLine($"deleteChain error " + e.Message);
			}
		}
		private async Task createChain(CourseChain chain)
        {
			if (chain == null)
			{
				// A new chain starts from the selected currency and gets the next free variant:
				// with variants 0 and 2 the new one is 3, and with no lines it is 0.
				await refreshCourses(Selected);
                var newVariant = 0;
                if (Info.Lines?.Count > 0)
                {
                    newVariant = Info.Lines.Max(l => l.Variant) + 1;
                }
                newLine = new CourseChain
				{
					CurrencyID = Info.CurPrice.Currency.ID,
                    Factor = 1,
                    Variant = newVariant
                };
			}
			else
			{
				// Extending a chain offers courses from the currency the given line leads to, in
				// the same variant one step later, so Order 2 becomes 3.
				await refreshCourses(chain.OuterCourse.ToID);
				newLine = new CourseChain
				{
					CurrencyID = Info.CurPrice.Currency.ID,
					Variant = chain.Variant,
					Order = chain.Order + 1,
					Factor = 1
				};
			}
			// The form opens even if loading courses failed.
			creating = true;
		}
		private async Task saveChain()
		{
			try
			{
				var response = await repository.CreateChain(newLine);
				// On a non-zero code the form stays open with the draft kept.
				if (response.Code == 0)
				{
					Info = response.Value;
					creating = false;
					StateHasChanged();
				}
			}
			catch (Exception e)
			{
                Console.WriteLine($"saveChain error " + e.Message);
            }
        }
		private async Task toggleActive(CourseChain line)
		{
			try
			{
				// The flag is flipped on the shared line object before the request, and flipped
				// back if the edit fails or throws, so the row keeps the stored value.
				line.Active = !line.Active;
				var response = await repository.EditChain(line);
                if (response.Code == 0)
                {
                    Info = response.Value;
                    StateHasChanged();
                }
                else
                    line.Active = !line.Active;
            }
			catch (Exception e)
			{
				line.Active = !line.Active;
                Console.WriteLine($"edit Chain error " + e.Message);
            }
		}
	}
}
