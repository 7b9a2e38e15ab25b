/*
 * Renders a table header cell whose filter is a drop-down over the ExchangeStates members, each
 * labelled by ToText. A selection goes through the stateValue setter. The setter writes the
 * selection into slot 0 of the shared filter's Selected list and reports the change to the table;
 * choosing the zero option clears the filter. Unlike the currency and payment-system columns, this
 * setter does not write the choice to stringval.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;
using System;
using System.Collections.Generic;
using shared.PFST;

namespace manager.client.Shared
{
    public class ColumnExchangeState : ColumnTemplateBase
    {
        /// <summary>
        /// Holds the value and display label of each enum member. It is built once in OnInitialized
        /// and read on every render.
        /// </summary>
        protected List<(ExchangeStates, string)> states;
        private ExchangeStates stateval;
        protected ExchangeStates stateValue
        {
            get { return stateval; }
            set
            {
                stateval = value;
                if (data.Filter.Selected == null) data.Filter.Selected = new List<object>();
                // Slot 0 must exist before the assignment below, so an empty list gets a null
                // placeholder.
                if (data.Filter.Selected.Count == 0) data.Filter.Selected.Add(null);
                // Zero is the empty-choice option's value, so it clears the filter instead of
                // selecting a state.
                if (value == 0)
                {
                    resetFilterValue();
                }
                else
                {
                    data.Filter.Selected[0] = value;
                }
                table.FilterChanged(this);
            }
        }
        protected override void OnInitialized()
        {
            FilterType = FilterTypes.Selection;
            states = new List<(ExchangeStates, string)>();
            // Enum.GetValues yields the members sorted by underlying value, so the options appear
            // in that order.
            foreach (var exst in Enum.GetValues(typeof(ExchangeStates)))
            {
                states.Add(((ExchangeStates)exst, ((ExchangeStates)exst).ToText()));
            }
            base.OnInitialized();
        }

        /// <summary>
        /// Clears the backing field directly, because assigning 0 through the setter would call
        /// this method again.
        /// </summary>
        protected override void resetFilterValue()
        {
            stateval = 0;
            base.resetFilterValue();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!Visible) return;
            builder.OpenElement(0, "th");
            builder.AddAttribute(1, "rowspan", string.IsNullOrWhiteSpace(RowSpan) ? "" : RowSpan);
            builder.AddAttribute(2, "colspan", string.IsNullOrWhiteSpace(ColSpan) ? "" : ColSpan);
            builder.AddAttribute(3, "class", Class);
            // The drop-down appears only when the column's data allows filtering and has both a
            // filter and a resolved type.
            if (Data.Filtering && Data?.Filter != null && type != null)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "input-group mb-2");
                builder.OpenElement(6, "select");
                builder.AddAttribute(7, "class", "form-control");
                builder.AddAttribute(8, "value", BindConverter.FormatValue(stateValue));
                // Parses the chosen option back into an ExchangeStates and hands it to the setter.
                // SetUpdatesAttributeName marks value as the attribute this handler updates.
                builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder<ExchangeStates>(this, selected => stateValue = selected, stateValue));
                builder.SetUpdatesAttributeName("value");
                builder.OpenElement(10, "option");
                // default(ExchangeStates) is zero, which the setter treats as a reset.
                builder.AddAttribute(11, "value", default(ExchangeStates));
                builder.AddMarkupContent(12, "Все");
                builder.CloseElement();
                foreach (var st in states)
                {
                    builder.OpenElement(13, "option");
                    builder.AddAttribute(14, "value", st.Item1);
                    builder.AddAttribute(15, "selected", st.Item1 == stateValue);
                    builder.AddContent(16, st.Item2);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "input-group-append");
                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "class", "input-group-text");
                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "class", "oi oi-circle-x");
                builder.AddAttribute(24, "aria-hidden", "true");
                builder.AddAttribute(25, "title", "Сбросить фильтр");
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, resetFilterValue));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(27, "p");
            builder.AddAttribute(28, "class", "mb-0 pr-3 " + getClass());
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, click));
            // Shows the header text under the filter; clicking it runs the base class's click
            // handler.
            builder.AddContent(30, Data.Header);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
