/*
 * Renders a generic table header cell whose filter editor is picked from the column's value type.
 * Booleans get a clickable icon showing three states, numbers a number input, and strings a text
 * input. DateTime gets a text input in a fixed day-first format, and enums or domain classes get a
 * drop-down built from the values pairs. Each editor binds to an inherited property (boolValue,
 * numberValue, stringValue or timeValue), and every editor except the boolean one has a reset
 * button beside it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;
using System;
using System.Globalization;
using shared.PFST;
using Domain.Model;

namespace manager.client.Shared
{
    public class ColumnTemplate : ColumnTemplateBase
    {
        /// <summary>
        /// Used both to show timeValue and to parse typed text back, so input must be
        /// day.month.year then hours:minutes on a 24-hour clock.
        /// </summary>
        private const string TimeFormat = "dd.MM.yyyy HH:mm";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!Visible) return;
            builder.OpenElement(0, "th");
            // A blank RowSpan or ColSpan is written as an empty attribute instead of being passed
            // through.
            builder.AddAttribute(1, "rowspan", string.IsNullOrWhiteSpace(RowSpan) ? "" : RowSpan);
            builder.AddAttribute(2, "colspan", string.IsNullOrWhiteSpace(ColSpan) ? "" : ColSpan);
            builder.AddAttribute(3, "class", Class);
            // Editors render only when filtering is enabled, a filter exists and the column type
            // is resolved.
            if (Data.Filtering && Data?.Filter != null && type != null)
            {
                // The type checks run in this order and the first match wins. A type that matches
                // none of the branches still gets the input group, holding only the reset button.
                if (XType.IsBoolean(type))
                {
                    builder.OpenElement(4, "div");
                    builder.AddAttribute(5, "class", "mb-2 d-flex justify-content-center");
                    builder.AddAttribute(6, "style", "height: calc(2.25rem + 2px);");
                    builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, boolClick));
                    builder.OpenElement(8, "span");
                    // true shows a check, false a cross, and any other value a dimmed contrast
                    // icon.
                    string icon = boolValue == true ? " oi-circle-check"
                        : boolValue == false ? " oi-circle-x"
                        : " oi-contrast inactive-input";
                    builder.AddAttribute(9, "class", "my-auto oi " + icon);
                    builder.AddAttribute(10, "aria-hidden", "true");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", "input-group mb-2");
                    if (XType.IsNumeric(type))
                    {
                        builder.OpenElement(13, "input");
                        builder.AddAttribute(14, "type", "number");
                        builder.AddAttribute(15, "class", "form-control text-right");
                        builder.AddAttribute(16, "placeholder", "");
                        builder.AddAttribute(17, "value", BindConverter.FormatValue(numberValue, CultureInfo.InvariantCulture));
                        // Invariant culture keeps '.' as the decimal point, the format HTML number
                        // inputs use. For example, "1.5" parses as 1.5 whatever the browser's
                        // culture is.
                        builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, (decimal entered) => numberValue = entered, numberValue, CultureInfo.InvariantCulture));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                    }
                    else if (XType.IsString(type))
                    {
                        builder.OpenElement(19, "input");
                        builder.AddAttribute(20, "type", "text");
                        builder.AddAttribute(21, "class", "form-control text-right");
                        builder.AddAttribute(22, "placeholder", "");
                        builder.AddAttribute(23, "value", BindConverter.FormatValue(stringValue));
                        // Bound on change, so the filter updates when the field is committed (blur
                        // or Enter), not on each keystroke.
                        builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, (string entered) => stringValue = entered, stringValue));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                    }
                    else if (XType.IsDateTime(type))
                    {
                        builder.OpenElement(25, "input");
                        builder.AddAttribute(26, "type", "text");
                        builder.AddAttribute(27, "class", "form-control");
                        builder.AddAttribute(28, "placeholder", "дд.мм.гггг чч:мм");
                        builder.AddAttribute(29, "value", BindConverter.FormatValue(timeValue, TimeFormat));
                        // Parses with the same TimeFormat. Text that does not parse leaves
                        // timeValue at its previous value, because the binder passes the existing
                        // value back.
                        builder.AddAttribute(30, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime entered) => timeValue = entered, timeValue, TimeFormat));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                    }
                    else if (type.IsEnum || XType.IsDomainClass(type))
                    {
                        builder.OpenElement(31, "select");
                        builder.AddAttribute(32, "class", "form-control");
                        // Enum and domain-class filters are matched as text, so the select binds
                        // to stringValue.
                        builder.AddAttribute(33, "value", BindConverter.FormatValue(stringValue));
                        builder.AddAttribute(34, "onchange", EventCallback.Factory.CreateBinder(this, (string selected) => stringValue = selected, stringValue));
                        builder.SetUpdatesAttributeName("value");
                        // With values null or empty, the select has no options, not even the empty
                        // choice.
                        if (values != null && values.Count > 0)
                        {
                            builder.OpenElement(35, "option");
                            builder.AddAttribute(36, "value");
                            builder.AddMarkupContent(37, "Все");
                            builder.CloseElement();
                            foreach (FilterPair pair in values)
                            {
                                builder.OpenElement(38, "option");
                                builder.AddAttribute(39, "value", pair.Item1.ToString());
                                // Compares ToString forms, so an option is marked only when
                                // stringValue holds exactly that text.
                                builder.AddAttribute(40, "selected", pair.Item1.ToString() == stringValue);
                                // A blank label falls back to the value itself. The cast to object
                                // lets both branches of the conditional share one type.
                                builder.AddContent(41, string.IsNullOrWhiteSpace(pair.Item2) ? (object)pair.Item1 : pair.Item2);
                                builder.CloseElement();
                            }
                        }
                        builder.CloseElement();
                    }
                    builder.OpenElement(42, "div");
                    builder.AddAttribute(43, "class", "input-group-append");
                    builder.OpenElement(44, "span");
                    builder.AddAttribute(45, "class", "input-group-text");
                    builder.OpenElement(46, "span");
                    builder.AddAttribute(47, "class", "oi oi-circle-x");
                    builder.AddAttribute(48, "aria-hidden", "true");
                    builder.AddAttribute(49, "title", "Сбросить фильтр");
                    // The cross runs the base resetFilterValue for whichever editor is shown.
                    builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, resetFilterValue));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.OpenElement(51, "p");
            builder.AddAttribute(52, "class", "mb-0 pr-3 " + getClass());
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, click));
            // Shows the caption below the editor; clicking it runs the base class's click handler.
            builder.AddContent(54, Data.Header);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
