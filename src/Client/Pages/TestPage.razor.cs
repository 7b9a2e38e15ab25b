/*
 * Page at /test that logs its sync and async initialization to the console; one handler sets title
 * and the other calls the browser's history.go with -1 through JS interop, which goes back one
 * history entry.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace manager.client.Pages
{
    [Route("/test")]
    public partial class TestPage : ComponentBase
    {
        [Inject]
        private IJSRuntime? jsRuntime { get; set; }
        [Inject]
        private IManagerRepository repository { get; set; }



        private string cascad { get; set; } = "22222222";
        private string title { get; set; } = "11111111";

        private DateTime val { get; set; }
        protected override void OnInitialized()
        {
            // Each override logs and then runs the base implementation.
            Console.WriteLine("OnInit page");
            base.OnInitialized();
        }
        protected override Task OnInitializedAsync()
        {
            Console.WriteLine("OnInitAsync page");
            return base.OnInitializedAsync();
        }

        void click()
        {
            title = "333333";
        }
        async Task clickState()
        {
            await jsRuntime!.InvokeAsync<string>("history.go", -1);
        }

    }
}
