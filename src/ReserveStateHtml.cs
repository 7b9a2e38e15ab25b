/*
 * Renders a ReserveState as a span with a level-specific CSS class and a Russian label. When a
 * percent is given, it is appended after the label.
 */
using Microsoft.AspNetCore.Components;
using shared;

namespace manager
{
    public static class ReserveStateHtml
    {
        public static MarkupString Html(this ReserveState state, int?percent = null)
        {
            string percentage = "";
            // D2 pads to at least two digits, so 5 becomes " 05 %" and 120 becomes " 120 %".
            if (percent != null)
                percentage = " " + percent.Value.ToString("D2") + " %";
            string txt ="";
            switch (state)
            {
                case ReserveState.StateCriticalLow:
                    txt = "<span class='reserve-levelCriticalLow'>Пусто" + percentage + "</span>";
                    break;
                case ReserveState.StateLow:
                    txt = "<span class='reserve-levelLow'>Мало" + percentage + "</span>";
                    break;
                case ReserveState.StateEnough:
                    txt = "<span class='reserve-levelEnough'>Норма" + percentage + "</span>";
                    break;
                case ReserveState.StateMany:
                    txt = "<span class='reserve-levelMany'>Избыток" + percentage + "</span>";
                    break;
                case ReserveState.StateOver:
                    txt = "<span class='reserve-levelOver'>Перебор" + percentage + "</span>";
                    break;
            }
            // A state not listed in the switch yields empty markup, even when a percent was
            // passed.
            return new MarkupString(txt);
        }

    }
}
