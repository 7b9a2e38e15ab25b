/*
 * Edits a DateTime through a plain text box, with DateTime.MinValue shown as an empty field, and
 * reports each committed change to the parent through ValueChanged.
 */
#nullable enable

using templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace manager.client.Shared
{
	public class DateTimeEdit : ComponentBase
	{
		[Parameter] public DateTime Value { get; set; }

		[Parameter] public EventCallback<DateTime> ValueChanged { get; set; }

		[Parameter] public string? Label { get; set; }

		/// <summary>
		/// Converts between Value and text: MinValue shows as empty, and text for which Time.Parse
		/// returns no value sets Value to MinValue, which then shows as empty again.
		/// </summary>
		string edit
		{
			get => Value == DateTime.MinValue ? "" : Value.ToString();
			set
			{
				var val = Time.Parse(value);
				Value = val.HasValue ? val.Value : DateTime.MinValue;
			}
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "input");
			builder.AddAttribute(1, "type", "text");
			builder.AddAttribute(2, "class", "form-control");
			builder.AddAttribute(3, "placeholder", Label);
			builder.AddAttribute(4, "aria-label", Label);
			builder.AddAttribute(5, "value", BindConverter.FormatValue(edit, (CultureInfo?)null));
			// The setter changes the local Value, and ValueChanged hands it to the parent.
			builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, new Func<string, Task>(text => { edit = text; return ValueChanged.InvokeAsync(Value); }), edit, (CultureInfo?)null));
			// Tells the renderer that onchange updates the value attribute, so text the user typed
			// is reconciled with the rendered value.
			builder.SetUpdatesAttributeName("value");
			builder.CloseElement();
		}
	}
}
