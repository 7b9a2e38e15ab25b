/*
 * Shows a login link to anonymous users, or, once logged in, the user name linking to settings
 * plus a logout link. It also hosts a hidden modal with a login iframe. openLogin points the
 * iframe at the server's login page and opens the modal through JS. Each later iframe load runs
 * onLoadFrame, which rereads the user from storage and closes the modal once the user is logged
 * in. Logout calls the repository, rereads the user and rerenders. On init the user is read once,
 * and the view rerenders only if the logged state changed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace manager.client.Shared
{
    public class LoggedView : ComponentBase
    {
        /// <summary>
        /// The idle page. onLoadFrame compares against this exact value so that loads which are not
        /// a login attempt are ignored.
        /// </summary>
        private string loginFrameSrc { get; set; } = "/Account/Blank";
        private string login;
        /// <summary>
        /// Bound two-way to the hidden loginStore input in the modal.
        /// </summary>
        private string LoginStore { get { return login; } set { login = value; } }

        [Inject] private IJSRuntime jsRuntime { get; set; }
        [Inject] private LocalStorage storage { get; set; }
        [Inject] private IManagerRepository repository { get; set; }

        private ElementReference logframe;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A missing storage or a missing user counts as logged out.
            if (storage == null || !(storage.User?.Logged ?? false))
            {
                builder.OpenElement(0, "a");
                builder.AddAttribute(1, "href", "javascript:void(0)");
                builder.AddAttribute(2, "class", "ml-md-auto");
                builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, openLogin));
                builder.AddMarkupContent(4, "Вход");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(5, "span");
                builder.AddAttribute(6, "class", "ml-md-auto");
                builder.OpenComponent<NavLink>(7);
                builder.AddComponentParameter(8, "class", "mr-3");
                builder.AddComponentParameter(9, "href", "settings");
                builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(child =>
                {
                    child.AddMarkupContent(11, " [");
                    child.AddContent(12, storage.User.Name);
                    child.AddMarkupContent(13, "] ");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(14, " ");
                builder.OpenElement(15, "a");
                builder.AddAttribute(16, "href", "javascript:void(0)");
                builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, logout));
                builder.AddMarkupContent(18, "Выход");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "id", "logWrap");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "modal");
            builder.AddAttribute(23, "id", "dlgLogin");
            builder.AddAttribute(24, "role", "dialog");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "modal-dialog");
            builder.AddAttribute(27, "style", "max-width:630px");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "modal-content");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "modal-body");
            builder.OpenElement(32, "input");
            builder.AddAttribute(33, "type", "hidden");
            builder.AddAttribute(34, "id", "loginStore");
            builder.AddAttribute(35, "value", BindConverter.FormatValue(LoginStore));
            // Changes made to the hidden input are written back to LoginStore.
            // SetUpdatesAttributeName tells the renderer that the element itself updates its value
            // attribute.
            builder.AddAttribute(36, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => LoginStore = value, LoginStore));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(37, "iframe");
            builder.AddAttribute(38, "src", loginFrameSrc);
            builder.AddAttribute(39, "width", "600");
            builder.AddAttribute(40, "height", "700");
            builder.AddAttribute(41, "style", "border: 0px none;");
            // Every load of the frame raises onLoadFrame, including loads of the blank page.
            builder.AddAttribute(42, "onload", EventCallback.Factory.Create<ProgressEventArgs>(this, onLoadFrame));
            builder.AddElementReferenceCapture(43, value => logframe = value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Each iframe load after openLogin rereads the user. Once logged in, the dialog is closed
        /// and the frame goes back to idle.
        /// </summary>
        private async Task onLoadFrame()
        {
            if (loginFrameSrc != "/Account/Blank")
            {
                // The check runs inside a continuation, so the rerender goes through InvokeAsync
                // to reach the component's dispatcher.
                await storage.ReadUser(true).ContinueWith(async (x) =>
                {
                    try
                    {
                        if (storage.User.Logged == true)
                        {
                            await jsRuntime.InvokeAsync<bool>("JsFunctions.closeDialog", "#dlgLogin", "#logWrap");
                            // Resetting the source reloads the idle page, and the check above then
                            // ignores that load.
                            loginFrameSrc = "/Account/Blank";
                            await InvokeAsync(StateHasChanged);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"onLoadFrame exception {ex.Message}");
                    }
                });
            }
        }

        private async Task logout()
        {
            // Rereading the user after the server logout lets the next render switch back to the
            // login link.
            await repository.Logout();
            await storage.ReadUser(true);
            StateHasChanged();
        }

        private async Task openLogin()
        {
            // The return url is percent-encoded, so after login the frame is sent to
            // /Account/SuccessLogin. The new src reaches the iframe on the render that follows
            // this click handler.
            loginFrameSrc = repository.BaseUrl + "Account/Login?ReturnUrl=%2FAccount%2FSuccessLogin";
            await jsRuntime.InvokeAsync<string>("JsFunctions.openDialog", "#dlgLogin");
        }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Records the prior logged state, or null when storage or its user is missing, so
                // the view can skip a rerender when reading the user changes nothing.
                bool? wasLogged = storage?.User?.Logged ?? null;
                await storage.ReadUser(false);
                // Null differs from false, so a user who is first read as logged out still
                // triggers one rerender.
                if (wasLogged != storage?.User?.Logged)
                    await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"login init exception {ex.Message}");
            }
        }
    }
}
