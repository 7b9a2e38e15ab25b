/*
 * Renders a Bootstrap-style alert for a save result: nothing when Response is null, a danger alert
 * with code and description when the code isn't Success, and a warning alert only when a
 * successful result carries a non-blank description.
 */
using Microsoft.AspNetCore.Components;
using templates;

namespace manager.client.Shared;

public class ErrorResultMessage : ComponentBase
{
    [Parameter] public Result? Response { get; set; }
    [Parameter] public string? Css { get; set; }

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer's diff can match frames
    /// between renders, and each branch keeps its own range.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (Response != null)
        {
            if (Response.Code != ResultCode.Success)
            {
                __builder.OpenElement(0, "div");
                // Css is appended after a space, and a null Css concatenates as an empty string.
                __builder.AddAttribute(1, "class", "alert alert-danger " + Css);
                __builder.AddAttribute(2, "role", "alert");
                __builder.AddMarkupContent(3, "Изменения НЕ сохранены, ошибка:");
                __builder.AddContent(4, Response.Code);
                __builder.AddContent(5, " ");
                __builder.AddContent(6, Response.Description);
                __builder.CloseElement();
            }
            else if (!string.IsNullOrWhiteSpace(Response.Description))
            {
                __builder.OpenElement(7, "div");
                __builder.AddAttribute(8, "class", "alert alert-warning " + Css);
                __builder.AddAttribute(9, "role", "alert");
                __builder.AddMarkupContent(10, "Изменения сохранены, предупреждение: ");
                __builder.AddContent(11, Response.Description);
                __builder.CloseElement();
            }
        }
    }
}
