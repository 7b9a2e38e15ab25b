/*
 * Shows one object, chosen by the route's numeric type and id, as text fetched from
 * IManagerRepository. OnInitializedAsync loads the text into info, hands it with the
 * "#linkInfoJson" selector to JsFunctions.stringify, then redraws; the pre element rendered below
 * carries that id.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using shared;

namespace manager.client.Pages
{
    [Route("/link/{type}/{id}")]
    public class Link : ComponentBase
    {
        [Parameter] public string type { get; set; }
        /// <summary>
        /// A numeric type is cast straight to ObjectLinkTypes, and anything else gives the default:
        /// "/link/3/42" gives (ObjectLinkTypes)3, "/link/x/42" gives default(ObjectLinkTypes).
        /// </summary>
        private ObjectLinkTypes Type {
            get {
                int n;
                if (int.TryParse(type, out n))
                    return (ObjectLinkTypes)n;
                return default(ObjectLinkTypes);
            }
        }
        [Parameter] public string id { get; set; }
        [Inject] IJSRuntime jsRuntime { get; set; }
        [Inject] NavigationManager UriHelper { get; set; }
        [Inject] IManagerRepository repository { get; set; }

        string info { get; set; }

        string title { get { return "Объект " + Type + " #" + id; } }

        protected override async Task OnInitializedAsync()
        {
            // Any error from the fetch or the script call is only written to the console, leaving
            // info as it was.
            try
            {
                info = await repository.GetObject(Type, id);
                await jsRuntime.InvokeAsync<bool>("JsFunctions.stringify", info, "#linkInfoJson");
                StateHasChanged();
            }
            catch (Exception exc) { Console.WriteLine("Exception " + exc.Message); }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Templates.PageTemplate>(0);
            builder.AddComponentParameter(1, "Title", (RenderFragment)(header => header.AddContent(2, title)));
            builder.AddComponentParameter(3, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(4, "div");
                content.AddAttribute(5, "class", "row");
                content.OpenElement(6, "pre");
                content.AddAttribute(7, "id", "linkInfoJson");
                content.AddContent(8, info);
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
