/*
 * Renders a link with no real href whose click either navigates to the url built from Link or
 * hands that url and Extent to a caller's Action. InvestReportDetails.Open has the same signature
 * as Action.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;

namespace manager.client.Shared
{
    public class LinkObj : ComponentBase
    {
        [Parameter] public object Extent { get; set; } = null;
        [Parameter] public ObjectLink Link { get; set; }
        [Parameter] public string Name { get; set; }
        /// <summary>
        /// When set, Action replaces navigation and receives the url together with Extent.
        /// </summary>
        [Parameter] public Func<string, object, Task> Action { get; set; } = null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "href", "javascript:void(0);");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddContent(3, name);
            builder.CloseElement();
        }
     
        protected override void OnParametersSet() 
        {
            // With no Link, name and url keep their previous values, which start as null.
            if (Link != null)
            {
                // A blank Name falls back to the link's LogView text.
                if (string.IsNullOrWhiteSpace(Name))
                {
                    name = Link.LogView;
                }
                else
                {
                    name = Name;
                }

                url = Link.GetUrl();
            }
        }

        [Inject] private NavigationManager UriHelper { get; set; } = null;

        string url;
        string name;

        private async Task onClick()
        {
            if (Action == null)
            {
                UriHelper.NavigateTo(url);
            }
            else
            {
                await Action.Invoke(url, Extent);
            }
        }
    }
}
