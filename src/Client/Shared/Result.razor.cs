/*
 * Renders an operation Result as a card. The card gets a success or danger border by Success, a
 * code line, the description or a default success text, and optionally the raw payload.
 */
using templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace manager.client.Shared
{
    public class ResultView : ComponentBase
    {
        [Parameter]
        public Result Result { get; set; }

        [Parameter]
        public string CssClass { get; set; }

        [Parameter]
        public bool ShowRaw { get; set; }

        /// <summary>
        /// Reads Result.Success, so it must be evaluated only after the null check in
        /// BuildRenderTree. CssClass is appended after the border class.
        /// </summary>
        private string css { get { return (Result.Success ? "border-success " : "border-danger ") + CssClass; }}

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null Result renders nothing, not even the card.
            if (Result == null)
                return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card " + css);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-body");

            builder.OpenElement(4, "h6");
            builder.AddAttribute(5, "class", "card-subtitle pb-2");
            builder.AddMarkupContent(6, "Код: ");
            // Code and SubCode are joined by a hyphen, e.g. Code 3 and SubCode 7 render as "Код:
            // 3-7".
            builder.AddContent(7, Result.Code);
            builder.AddContent(8, "-");
            builder.AddContent(9, Result.SubCode);
            builder.CloseElement();

            // The fixed success text replaces a blank description only on success. A failure with
            // a blank description still renders an empty paragraph.
            if (Result.Success && string.IsNullOrWhiteSpace(Result.Description))
            {
                builder.AddMarkupContent(10, "<p class=\"mb-0\">Операция выполнена успешно</p>");
            }
            else
            {
                builder.OpenElement(11, "p");
                builder.AddAttribute(12, "class", "mb-0");
                builder.AddContent(13, Result.Description);
                builder.CloseElement();
            }

            if (ShowRaw)
            {
                builder.OpenElement(14, "p");
                builder.AddAttribute(15, "class", "mb-0 mt-2");
                builder.AddContent(16, Result.Raw);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
