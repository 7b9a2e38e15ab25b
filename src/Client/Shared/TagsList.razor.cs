/*
 * Renders tag links as text inside one span, using each link's Short form when Short is set and
 * its Full form otherwise. A null or empty list gives an empty span.
 */
using manager.client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using shared;
using System.Collections.Generic;


namespace manager.client.Shared
{
    public class TagsList : ComponentBase
    {
        [Parameter]
        public List<TagObject> Tags { get; set; }

        [Parameter]
        public bool Short { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "span");
            if (Tags?.Count > 0)
            {
                // Entries are written one after another, and no separator is added here.
                foreach (var tag in Tags)
                {
                    if (Short)
                    {
                        __builder.AddContent(1, tag.Short());
                    }
                    else
                    {
                        __builder.AddContent(2, tag.Full());
                    }
                }
            }
            __builder.CloseElement();
        }
    }
}
