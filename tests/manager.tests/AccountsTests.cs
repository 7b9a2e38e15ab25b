using System.Net.Http.Headers;
using System.Reflection;
using api;
using Bunit;
using manager.client.Pages;
using manager.client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.TestHost;
using shared;

namespace manager.tests
{
    public class AccountsTests : PageTest
    {
        /// <summary>Runs a page's own refresh (what its timer calls) on the renderer's thread.</summary>
        /// A table fed with filter values redraws from a background task, which only the browser's
        /// single thread allows; the page is drawn again here instead.
        static async Task Tick<T>(IRenderedComponent<T> page, string method = "refresh") where T : IComponent
        {
            await page.InvokeAsync(() => (Task)typeof(T).GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(page.Instance, null));
            page.Render();
        }

        async Task SignIn()
        {
            await Repository.Login("manager@example.com", "manager");
            await Storage.ReadUser(true);
        }

        /// <summary>The stand-in answers through the whole pipeline; give it time on a busy machine.</summary>
        static void Wait<T>(IRenderedComponent<T> page, Action assertion) where T : IComponent =>
            page.WaitForAssertion(assertion, TimeSpan.FromSeconds(10));

        public AccountsTests()
        {
            // The stand-in's first answer in a process is slow (start-up); take it before rendering.
            Repository.GetPaySystems().GetAwaiter().GetResult();
        }

        [Fact]
        public async Task AccountsListShowsPayAccountsWithOwners()
        {
            var page = Render<AccountsPage>();
            await Tick(page);
            Wait(page, () =>
            {
                Assert.Contains("4276 0000 1111 0410", page.Markup);
                Assert.Contains("450 : Иван Петров", page.Markup);
                Assert.Contains("Не указан", page.Markup);
            });
        }

        [Fact]
        public void PayAccountEditSavesTheRecord()
        {
            var page = Render<AccountPage>(p => p.Add(x => x.id, "410"));
            Wait(page, () => Assert.Contains("владелец[450:Иван Петров]", page.Markup));
            Wait(page, () => Assert.Contains("Сбербанк", page.Markup));

            page.Find("input[value='4276 0000 1111 0410']").Change("4276 0000 1111 9999");
            page.Find("input#customCheck1").Change(true);
            page.FindAll("button").Single(b => b.TextContent == "Сохранить").Click();

            Wait(page, () =>
            {
                var stored = Store.Find<PaySysAccount>(410);
                Assert.Equal("4276 0000 1111 9999", stored.Record);
                Assert.True(stored.Authorized);
            });
        }

        [Fact]
        public void RawHistoryShowsTheAccountOperations()
        {
            var page = Render<AccountRawHistoryPage>(p => p.Add(x => x.AccountId, "401"));
            Wait(page, () =>
            {
                Assert.Contains("4111 1111 1111 0401", page.Markup);
                Assert.Contains("5230.5", page.Markup);
                Assert.Contains("-80", page.Markup);
            });
        }
    }
}
