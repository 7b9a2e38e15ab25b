/*
 * Blazor component that edits three site-wide on/off switches. GetSettings loads the settings
 * object through the injected repository. Each switch property reads from that object. Setting a
 * switch writes the change into the object and sends the whole object back through setSettings.
 * setSettings then either takes the server's reply or reloads from the server.
 */
using Microsoft.AspNetCore.Components;
using shared;
using templates;

namespace manager.client.Shared
{
    public partial class SiteSettingsEdit:ComponentBase
    {
        /// <summary>
        /// Null until GetSettings succeeds; while it is null, every switch reads false and ignores
        /// writes.
        /// </summary>
        SiteSettings? settings { get; set; }

        [Inject] LocalStorage storage { get; set; }
        [Inject] IManagerRepository repository { get; set; }

        bool ActiveOut
        {
            get
            {
                return settings?.ActiveOut == true;
            }
            set
            {
                if(settings != null)
                {
                    settings.ActiveOut = value;
                    // Starts the save without awaiting it, so the setter returns before the server
                    // answers, with the new value already stored locally.
                    setSettings();
                }
            }
        }
        bool ActiveProcess
        {
            get
            {
                return settings?.ActiveProcess == true;
            }
            set
            {
                if(settings != null)
                {
                    settings.ActiveProcess = value;
                    setSettings();
                }
            }
        }
        bool ActiveCreateExchange
        {
            get
            {
                return settings?.ActiveCreateExchange == true;
            }
            set
            {
                if(settings != null)
                {
                    settings.ActiveCreateExchange = value;
                    setSettings();
                }
            }
        }
        public async Task GetSettings()
        {
            try
            {
                settings = await repository.GetSiteSettings();
                StateHasChanged();
            }
            catch(Exception e)
            {
                // A failed load leaves settings unchanged, so the switches keep showing their
                // previous values.
                Console.WriteLine(e.Message);
            }
        }
        async Task setSettings()
        {
            try
            {
                // The null-forgiving operator relies on the setters calling this only after
                // checking that settings is non-null.
                var response=await repository.SetSiteSettings(settings!);
                // Code 0 means accepted; otherwise the server's settings are read back, so the
                // switch shows the value the server holds.
                if(response.Code==0)
                {
                    settings = response.Value;
                    StateHasChanged();
                }
                else
                {
                    Console.WriteLine(response.Description);
                    await GetSettings();
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
