using Bunit;
using manager.client.Shared;
using shared;

namespace manager.tests
{
    public class StartTests : PageTest
    {
        [Fact]
        public async Task SummaryShowsStatisticsAndSiteSettings()
        {
            var page = Render<manager.client.Pages.Index>();
            // What the page's refresh timer calls on each tick.
            await page.InvokeAsync(() => page.FindComponent<SiteSettingsEdit>().Instance.GetSettings());
            await page.InvokeAsync(() => page.FindComponent<ExchangesChart>().Instance.Refresh());

            Assert.Contains("Оценка резервов", page.Markup);
            Assert.Contains("310", page.Markup);
            Assert.Contains("Количество обменов / час", page.Markup);
        }

        [Fact]
        public async Task SiteSettingSwitchReachesTheApi()
        {
            var page = Render<manager.client.Pages.Index>();
            var settings = page.FindComponent<SiteSettingsEdit>();
            await page.InvokeAsync(() => settings.Instance.GetSettings());

            settings.FindAll("input[type=checkbox]")[2].Change(true);

            page.WaitForAssertion(() => Assert.True(Store.One<SiteSettings>().ActiveProcess));
        }

        [Fact]
        public async Task SignInStateIsReadThroughLocalStorage()
        {
            await Storage.ReadUser();
            Assert.False(Storage.User.Logged);

            var wrong = await Repository.Login("manager@example.com", "wrong");
            await Storage.ReadUser(true);
            Assert.False(wrong.Success);
            Assert.False(Storage.User.Logged);

            Assert.True((await Repository.Login("manager@example.com", "manager")).Success);
            await Storage.ReadUser(true);
            Assert.True(Storage.User.Logged);
            Assert.Equal("Manager", Storage.User.Name);
            Assert.Contains("Administrators", Storage.Settings.Roles);

            Assert.True(await Repository.Logout());
            await Storage.ReadUser(true);
            Assert.False(Storage.User.Logged);
        }
    }
}
