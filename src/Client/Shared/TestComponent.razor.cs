/*
 * Renders its Title in a paragraph and writes a console line from each of the four initialization
 * and parameter hooks. Each line shows Title and the cascaded string, which reveals the order in
 * which the hooks run and the values each one sees.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace manager.client.Shared
{
    public class TestComponent : ComponentBase
    {
        [Parameter] public string Title { get; set; }
        /// <summary>
        /// Bound from an enclosing cascading value of type string. Without one it stays null and
        /// prints as empty text.
        /// </summary>
        [CascadingParameter] public string Cascad { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "p");
            builder.AddContent(1, Title);
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            Console.WriteLine("OnInit " + Title + " " + Cascad);
            base.OnInitialized();
        }

        protected override Task OnInitializedAsync()
        {
            Console.WriteLine("OnInitAsync " + Title + " " + Cascad);
            return base.OnInitializedAsync();
        }

        protected override void OnParametersSet()
        {
            Console.WriteLine("OnParametersSet " + Title + " " + Cascad);
            base.OnParametersSet();
        }

        protected override Task OnParametersSetAsync()
        {
            Console.WriteLine("OnParametersSetAsync " + Title + " " + Cascad);
            return base.OnParametersSetAsync();
        }
    }
}
