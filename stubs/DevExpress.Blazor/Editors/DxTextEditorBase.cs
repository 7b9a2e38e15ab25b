// Stand-in for DevExpress Blazor (a commercial component library not served here): what the
// text editors share.
using System.Linq.Expressions;
using DevExpress.Blazor.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace DevExpress.Blazor
{
    /// <summary>
    /// The Text of a text editor, bound both ways: a change raises TextChanged with the new text and
    /// tells an enclosing form.
    /// </summary>
    public abstract class DxTextEditorBase : ComponentBase
    {
        [CascadingParameter]
        private EditContext EditContext { get; set; }

        /// <summary>The text.</summary>
        [Parameter]
        public string Text { get; set; }

        /// <summary>Raised with the typed text.</summary>
        [Parameter]
        public EventCallback<string> TextChanged { get; set; }

        /// <summary>The bound field, told to an enclosing form's EditContext on a change.</summary>
        [Parameter]
        public Expression<Func<string>> TextExpression { get; set; }

        protected async Task onChange(ChangeEventArgs e)
        {
            Text = e.Value as string ?? "";
            await TextChanged.InvokeAsync(Text);
            FieldValues.NotifyFieldChanged(EditContext, TextExpression);
        }
    }
}
