/*
 * Renders a table header cell whose filter is a drop-down of the payment systems given in
 * PaySystems. A choice goes through the paysysValue setter. The setter writes it into slot 0 of
 * the shared filter's Selected list, keeps its enum name in stringval and reports the change to
 * the table; the zero option clears the filter. filterConfig later turns stringval back into the
 * selected value.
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
    public class ColumnPaySys : ColumnTemplateBase
    {
        /// <summary>
        /// Source of the options: each is shown by AdminName with ID as its value. A null or empty
        /// list leaves the select without options.
        /// </summary>
        [Parameter]
        public List<PaySysInfo> PaySystems { get; set; }
        private PaySystemIds psval;
        protected PaySystemIds paysysValue
        {
            get { return psval; }
            set
            {
                psval = value;
                if (data.Filter.Selected == null) data.Filter.Selected = new List<object>();
                // Slot 0 must exist before it is overwritten, so an empty list gets a null
                // placeholder.
                if (data.Filter.Selected.Count == 0) data.Filter.Selected.Add(null);
                // Zero is the empty-choice option's value, so picking it resets the filter
                // instead.
                if (value == 0)
                {
                    resetFilterValue();
                }
                else
                {
                    data.Filter.Selected[0] = value;
                    // Keeps the enum name so filterConfig can rebuild psval from it.
                    stringval = value.ToString();
                }
                table.FilterChanged(this);
            }
        }
        /// <summary>
        /// Clears the backing field directly, because going through the setter with 0 would call
        /// back into this method without end.
        /// </summary>
        protected override void resetFilterValue()
        {
            psval = 0;
            base.resetFilterValue();
        }
        protected override void OnInitialized()
        {
            FilterType = FilterTypes.Selection;
            base.OnInitialized();
        }

        protected override void filterConfig()
        {
            base.filterConfig();
            // Writes the backing field, so restoring does not call FilterChanged. Enum.Parse
            // throws ArgumentException for a name that is not a PaySystemIds member.
            if (!string.IsNullOrWhiteSpace(stringval)) psval = (PaySystemIds)Enum.Parse(typeof(PaySystemIds), stringval);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!Visible) return;
            builder.OpenElement(0, "th");
            builder.AddAttribute(1, "rowspan", string.IsNullOrWhiteSpace(RowSpan) ? "" : RowSpan);
            builder.AddAttribute(2, "colspan", string.IsNullOrWhiteSpace(ColSpan) ? "" : ColSpan);
            builder.AddAttribute(3, "class", Class);
            // The drop-down appears only when filtering is enabled on the column's data and both a
            // filter and a type are present.
            if (Data.Filtering && Data?.Filter != null && type != null)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "input-group mb-2");
                builder.OpenElement(6, "select");
                builder.AddAttribute(7, "class", "form-control");
                builder.AddAttribute(8, "value", BindConverter.FormatValue(paysysValue));
                // Parses the chosen option back into a PaySystemIds for the setter.
                // SetUpdatesAttributeName marks value as the attribute this handler updates, which
                // gives two-way binding.
                builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder<PaySystemIds>(this, selected => paysysValue = selected, paysysValue));
                builder.SetUpdatesAttributeName("value");
                if (PaySystems?.Count > 0)
                {
                    builder.OpenElement(10, "option");
                    builder.AddAttribute(11, "value", default(PaySystemIds));
                    builder.AddMarkupContent(12, "Все");
                    builder.CloseElement();
                    foreach (var ps in PaySystems)
                    {
                        builder.OpenElement(13, "option");
                        builder.AddAttribute(14, "value", ps.ID);
                        // Marks the option that matches the current value so it stays shown after
                        // a re-render.
                        builder.AddAttribute(15, "selected", ps.ID == paysysValue);
                        builder.AddContent(16, ps.AdminName);
                        builder.CloseElement();
                    }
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
            builder.AddContent(30, Data.Header);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
