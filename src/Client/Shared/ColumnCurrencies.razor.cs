/*
 * Renders a table header cell whose filter is a drop-down of currencies, and can swap its selected
 * currency with a partner column. A choice goes through the currencyValue setter. The setter
 * writes the choice into slot 0 of the shared filter's Selected list, keeps its enum name in
 * stringval and reports the change to the table; choosing the zero option clears the filter
 * instead. filterConfig turns stringval back into the selected currency.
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
    public class ColumnCurrencies : ColumnTemplateBase
    {
        [Parameter]
        public List<Currency> Currencies { get; set; }

        [Parameter]
        public bool Toggler { get; set; }
        /// <summary>
        /// Partner column for the swap. Only this side needs it set, because ToggleCurrs on the
        /// partner never reads the partner's own ToggleColumn.
        /// </summary>
        [Parameter]
        public ColumnCurrencies ToggleColumn { get; set; }
        private CurrencyIds currencyval;
        protected CurrencyIds currencyValue
        {
            get { return currencyval; }
            set
            {
                currencyval = value;
                // Slot 0 must exist before it is overwritten below, so a missing or empty list
                // gets a single null placeholder.
                if (data.Filter.Selected == null) data.Filter.Selected = new List<object>();
                if (data.Filter.Selected.Count == 0) data.Filter.Selected.Add(null);
                // Zero is the value of the drop-down's empty-choice option, so picking it clears
                // the filter through resetFilterValue.
                if (value == 0)
                {
                    resetFilterValue();
                }
                else
                {
                    data.Filter.Selected[0] = value;
                    // stringval keeps the enum name so that filterConfig can restore currencyval from it
                    // later.
                    stringval = value.ToString();
                }
                table.FilterChanged(this);
            }
        }
        /// <summary>
        /// Clears the backing field directly, because assigning 0 through the setter would call
        /// this method again without end.
        /// </summary>
        protected override void resetFilterValue()
        {
            currencyval = 0;
            base.resetFilterValue();
        }
        /// <summary>
        /// Swaps values with the partner. With this column on A and the partner on B, the partner
        /// takes A and hands back B, which this column then takes, so each setter notifies the
        /// table once. Does nothing without a partner.
        /// </summary>
        public void toggleCurrs()
        {
            if (ToggleColumn != null) currencyValue = ToggleColumn.ToggleCurrs(currencyValue);
        }
        /// <summary>
        /// Takes the given currency through the setter and returns the one held before; this is the
        /// half of the swap that runs on the partner.
        /// </summary>
        public CurrencyIds ToggleCurrs(CurrencyIds curid)
        {
            var old = currencyValue;
            currencyValue = curid;
            return old;
        }
        protected override void OnInitialized()
        {
            FilterType = FilterTypes.Selection;
            Filtering = true;
            Ordering = true;
            base.OnInitialized();
        }

        protected override void filterConfig()
        {
            base.filterConfig();
            // Rebuilds the selection from the stored name by writing the backing field, so no
            // FilterChanged call happens here. Enum.Parse throws ArgumentException if the name is
            // not a CurrencyIds member.
            if (!string.IsNullOrWhiteSpace(stringval)) currencyval = (CurrencyIds)Enum.Parse(typeof(CurrencyIds), stringval);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!Visible) return;
            builder.OpenElement(0, "th");
            builder.AddAttribute(1, "rowspan", string.IsNullOrWhiteSpace(RowSpan) ? "" : RowSpan);
            builder.AddAttribute(2, "colspan", string.IsNullOrWhiteSpace(ColSpan) ? "" : ColSpan);
            builder.AddAttribute(3, "class", Class);
            if (Toggler)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "style", "position: relative");
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "curr-toggler");
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggleCurrs));
                builder.AddMarkupContent(9, "<span title=\"Тудасюдака\" class=\"my-auto oi oi-transfer\" aria-hidden=\"true\"></span>");
                builder.CloseElement();
                builder.CloseElement();
            }
            if (Data?.Filter != null && type != null)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "input-group mb-2");
                builder.OpenElement(12, "select");
                builder.AddAttribute(13, "class", "form-control");
                builder.AddAttribute(14, "value", BindConverter.FormatValue(currencyValue));
                // CreateBinder parses the chosen option's value back into a CurrencyIds and passes
                // it to the setter. SetUpdatesAttributeName marks value as the attribute this
                // handler updates, which gives two-way binding.
                builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder<CurrencyIds>(this, selected => currencyValue = selected, currencyValue));
                builder.SetUpdatesAttributeName("value");
                // With null or empty Currencies the select has no options at all, not even the
                // empty choice.
                if (Currencies?.Count > 0)
                {
                    builder.OpenElement(16, "option");
                    // default(CurrencyIds) is zero, the value the setter treats as a reset.
                    builder.AddAttribute(17, "value", default(CurrencyIds));
                    builder.AddMarkupContent(18, "Все");
                    builder.CloseElement();
                    foreach (var c in Currencies)
                    {
                        builder.OpenElement(19, "option");
                        builder.AddAttribute(20, "value", c.ID);
                        builder.AddAttribute(21, "selected", c.ID == currencyValue);
                        builder.AddContent(22, c.AdminName);
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "input-group-append");
                builder.OpenElement(26, "span");
                builder.AddAttribute(27, "class", "input-group-text");
                builder.OpenElement(28, "span");
                builder.AddAttribute(29, "class", "oi oi-circle-x");
                builder.AddAttribute(30, "aria-hidden", "true");
                builder.AddAttribute(31, "title", "Сбросить фильтр");
                builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, resetFilterValue));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(33, "p");
            builder.AddAttribute(34, "class", "mb-0 pr-3 " + getClass());
            builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, click));
            builder.AddContent(36, Data.Header);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
