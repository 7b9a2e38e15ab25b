/*
 * Renders a table header cell whose filter is a drop-down of transfer states, followed by the
 * clickable header text. Picking an option goes through the stateValue setter. The setter writes
 * the state into slot 0 of the column filter's Selected list and tells the table the filter
 * changed. Picking Any, or clicking the reset icon, goes through resetFilterValue instead. The
 * option list is built once in OnInitialized, and filterConfig restores the chosen state from the
 * saved string when the column is set up again.
 */
using System.Collections.Generic;
using shared;
using shared.PFST;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace manager.client.Shared;

public class ColumnTransferState : ColumnTemplateBase
{
    /// <summary>
    /// Pairs each selectable state with its display text, which is the enum member name; built in
    /// OnInitialized and read on every render.
    /// </summary>
    protected List<(TransferStates key, string text)> states;
    /// <summary>
    /// Backing field of stateValue; writing it directly changes the shown option without touching
    /// the filter or notifying the table.
    /// </summary>
    private TransferStates stateval;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Visible)
        {
            builder.OpenElement(0, "th");
            builder.AddAttribute(1, "rowspan", string.IsNullOrWhiteSpace(RowSpan) ? "" : RowSpan);
            builder.AddAttribute(2, "colspan", string.IsNullOrWhiteSpace(ColSpan) ? "" : ColSpan);
            builder.AddAttribute(3, "class", Class);
            // The filter controls render only when the column filters and has both a filter and a
            // type; otherwise the cell holds just the header text.
            if (Data.Filtering)
            {
                if (Data?.Filter != null && type != null)
                {
                    builder.OpenElement(4, "div");
                    builder.AddAttribute(5, "class", "input-group mb-2");

                    builder.OpenElement(6, "select");
                    builder.AddAttribute(7, "class", "form-control");
                    // The select is bound by hand: value shows the current state, and the onchange
                    // binder converts the picked option back into a TransferStates and assigns it
                    // through the stateValue setter, so every pick updates the filter.
                    builder.AddAttribute(8, "value", BindConverter.FormatValue(stateValue));
                    builder.AddAttribute(9, "onchange",
                        EventCallback.Factory.CreateBinder<TransferStates>(this, value => stateValue = value, stateValue));
                    builder.SetUpdatesAttributeName("value");

                    // The leading option stands for no filter at all.
                    builder.OpenElement(10, "option");
                    builder.AddAttribute(11, "value", default(ExchangeStates));
                    builder.AddMarkupContent(12, "Все");
                    builder.CloseElement();

                    // Every iteration reuses sequence numbers 13 to 16, which the diff allows
                    // because they mark the same source position; selected marks the option equal
                    // to the current state.
                    foreach (var c in states)
                    {
                        builder.OpenElement(13, "option");
                        builder.AddAttribute(14, "value", c.key);
                        builder.AddAttribute(15, "selected", c.key == stateValue);
                        builder.AddContent(16, c.text);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.AddMarkupContent(17, "\n");
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "input-group-append");
                    builder.OpenElement(20, "span");
                    builder.AddAttribute(21, "class", "input-group-text");
                    builder.OpenElement(22, "span");
                    builder.AddAttribute(23, "class", "oi oi-circle-x");
                    builder.AddAttribute(24, "aria-hidden", "true");
                    builder.AddAttribute(25, "title", "Сбросить фильтр");
                    // The reset icon calls resetFilterValue, which puts the state back to Any.
                    builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, resetFilterValue));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }

            builder.OpenElement(27, "p");
            builder.AddAttribute(28, "class", "mb-0 pr-3 " + getClass());
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, click));
            builder.AddContent(30, Data.Header);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
    
    /// <summary>
    /// Order matters here: Selected is created if missing and given one slot so index 0 exists,
    /// e.g. a null list becomes [null] before any write. Any clears the filter through
    /// resetFilterValue, any other state is stored in slot 0, and in both cases FilterChanged then
    /// tells the table.
    /// </summary>
    protected TransferStates stateValue { get => stateval;
        set
        {
            stateval = value;
            data.Filter.Selected ??= new List<object>();
            if(data.Filter.Selected.Count == 0) data.Filter.Selected.Add(null);
            if (value == TransferStates.Any) resetFilterValue();
            else data.Filter.Selected[0] = value;
            table.FilterChanged(this);
        }
    }
    
    protected override void OnInitialized()
    {
        // FilterType is set before the base call so it is already in place when the base
        // initialization runs.
        FilterType = FilterTypes.Select;
        states = new List<(TransferStates key, string text)>();
        // Enum.GetValues yields members in ascending value order, so the options follow it; Any is
        // skipped because the leading option already stands for it.
        foreach (TransferStates state in System.Enum.GetValues(typeof(TransferStates)))
        {
            if(state != TransferStates.Any) states.Add((state, state.ToString()));
        }

        base.OnInitialized();
    }

    protected override void filterConfig()
    {
        // Enum.Parse accepts a member name or numeric text and throws on anything else; a blank
        // saved string leaves the current state as it is.
        base.filterConfig();
        // A reused column brings its chosen state back through the saved string.
        if (!string.IsNullOrWhiteSpace(stringval)) stateval = System.Enum.Parse<TransferStates>(stringval);
    }

    protected override void resetFilterValue()
    {
        // The field is set instead of stateValue because the setter calls this method for Any;
        // going through the setter would recurse without end.
        stateval = TransferStates.Any;
        base.resetFilterValue();
    }
}
