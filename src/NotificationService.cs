/*
 * Polls the repository for new notifications and shows them as browser notifications through
 * JavaScript. The constructor passes 3000 to PageRefresh, sets NotifyAction as the base's action,
 * and then calls Start. Each run asks for notification permission once and caches the answer. It
 * fetches notifications newer than the stamp kept in LocalStorage and shows only those whose ID is
 * not in the stored previous batch. Then it moves the stamp forward and stores the new batch.
 */
using manager.client.Templates;
using Microsoft.JSInterop;
using Newtonsoft.Json;

namespace manager
{
    public class NotificationService : PageRefresh
    {
        protected LocalStorage storage;
        protected IJSRuntime jsRuntime;
        protected IManagerRepository repository;
        public bool? Granted { get; set; }
        /// <summary>
        /// Any construction failure is only written to the console, so the service can exist
        /// without polling.
        /// </summary>
        public NotificationService( IManagerRepository repository, LocalStorage storage, IJSRuntime jsRuntime) : base(3000)
        {
            try
            {
                this.jsRuntime = jsRuntime;
                this.storage = storage;
                this.repository = repository;
                // The action is assigned before Start so the base has something to run.
                action = NotifyAction;
                Start();
            } catch (Exception ex)
            {
                Console.WriteLine("Notification create error " + ex.Message);
            }
        }

        protected async Task NotifyAction()
        {
            try
            {
                if (await RequestPermission())
                {
                    var news = await repository.GetClientNotifications(storage.LastNotifiStamp);
                    // The empty-result guard also matters because Max throws on an empty sequence,
                    // and with no news the stored stamp and list are left unchanged.
                    if (news.Count() > 0)
                    {
                        foreach (var notifi in news)
                        {
                            if (storage.Notifications == null ||
                                storage.Notifications.SingleOrDefault(n => n.ID == notifi.ID) == null)
                            {
                                // The title is the first 20 characters of the message, plus ".."
                                // when it is longer; a 25-character message gives 20 characters
                                // and "..".
                                await jsRuntime.InvokeAsync<bool>(
                                    "JsFunctions.showNotification",
                                    notifi.Message.Substring(0, Math.Min(notifi.Message.Length, 20))
                                    + (notifi.Message.Length > 20 ? ".." : ""),
                                    new NotificationMessage()
                                    {
                                        Body = notifi.Message,
                                        Tag = notifi.Tag != null ? notifi.Tag.LogView : notifi.ID.ToString()
                                    });
                            }
                        }
                        // Only the latest batch is kept, so duplicate suppression covers just the
                        // notifications from the previous non-empty fetch.
                        storage.LastNotifiStamp = news.Max(n => n.Created);
                        storage.Notifications = news;
                    }
                } 
            }
            catch (Exception ex) 
            {
                Console.WriteLine("Load notification error " + JsonConvert.SerializeObject(ex)); 
            } 
        }
        /// <summary>
        /// The first answer, including a refusal, is cached in Granted, so the browser is asked
        /// only once for each service instance.
        /// </summary>
        protected async Task<bool> RequestPermission()
        {
            if (!Granted.HasValue)
            {
                Granted = await jsRuntime.InvokeAsync<bool>("JsFunctions.requestPermission");
            }
            return Granted.Value;
        }
    }
    /// <summary>
    /// This is the options object passed as the second argument to JsFunctions.showNotification;
    /// Icon is not set here.
    /// </summary>
    public class NotificationMessage
    {
        public string? Body { get; set; }
        public string? Tag { get; set; }
        public string? Icon { get; set; }
    }
}
