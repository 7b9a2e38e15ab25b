/*
 * Renders a read-only card for one transfer task and its state history, building the render tree
 * by hand with RenderTreeBuilder. The left column lists payment system, currency, type, document,
 * current state, sender, recipient, both sums, extras and a table of linked transfers. The right
 * column lists the task's state lines. Each action (fill, change, link, unlink, block, unblock) is
 * a callback the parent supplies, and each control appears only when its callback or flag is set,
 * so the parent decides what the user may do. OnParametersSet derives a flag from the task type
 * before the render.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;
using templates;

namespace manager.client.Shared;

public class TaskInfo : ComponentBase
{
    /// <summary>
    /// Shared by every summary row so each row lays out as a flex line with its items pushed to the
    /// edges.
    /// </summary>
    const string rowClass = "list-group-item d-flex justify-content-between lh-condensed";

    /// <summary>
    /// While this is null only the Loading component is rendered, because every other part of the
    /// tree dereferences it.
    /// </summary>
    [Parameter] public TransferTask Task { get; set; }
    [Parameter] public Func<Task> OnFillDest { get; set; }
    [Parameter] public Func<Task> OnFillSource { get; set; }
    [Parameter] public Func<Task> OnChangeDest { get; set; }
    [Parameter] public Func<Task> OnChangeSource { get; set; }
    [Parameter] public Func<Task> OnLinkTransfer { get; set; }
    /// <summary>
    /// Unlike the other callbacks this one receives the transfer whose row was clicked.
    /// </summary>
    [Parameter] public Func<Transfer, Task> OnUnlinkTransfer { get; set; }
    [Parameter] public Func<Task> OnBlockSum { get; set; }
    [Parameter] public Func<Task> OnUnblockSum { get; set; }
    /// <summary>
    /// Tri-state: true shows the unblock button, false shows the block button, and null shows
    /// neither, which leaves the middle cell of the sums row empty.
    /// </summary>
    [Parameter] public bool? Blocked { get; set; }

    bool editableTask { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals tied to each source position, not running counters, so
    /// the diff can match the same element across renders. Inside the foreach loops the same
    /// numbers repeat for every item, which is how loop content is expected to be numbered.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Task == null)
        {
            // The early return keeps the rest of the method from running against a null task.
            builder.OpenComponent<Loading>(0);
            builder.CloseComponent();
            return;
        }

        // Computed once so the header cell, every row cell and the colspan of the empty row all
        // agree on whether the extra link column exists. Either link callback on its own is enough
        // to add the column.
        bool linkable = OnLinkTransfer != null || OnUnlinkTransfer != null;

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "col-sm-9");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "card-body");
        builder.OpenElement(7, "ul");
        builder.AddAttribute(8, "class", "list-group list-group-flush");

        // payment system, currency, type, document
        builder.OpenElement(9, "li");
        builder.AddAttribute(10, "class", rowClass);

        builder.OpenElement(11, "div");
        // AddMarkupContent inserts the label as static HTML, while the values below go through
        // AddContent.
        builder.AddMarkupContent(12, "<div class=\"text-muted\">Платежная система</div>\n                            ");
        builder.OpenElement(13, "div");
        // Null-conditional access, so a task with no payment system or currency shows an empty
        // cell instead of throwing.
        builder.AddContent(14, Task.PaySystem?.AdminName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(15, "\n                        ");

        builder.OpenElement(16, "div");
        builder.AddMarkupContent(17, "<div class=\"text-muted\">Валюта</div>\n                            ");
        builder.OpenElement(18, "div");
        builder.AddContent(19, Task.Currency?.AdminName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(20, "\n                        ");

        builder.OpenElement(21, "div");
        builder.AddMarkupContent(22, "<div class=\"text-muted\">Тип</div>\n                            ");
        builder.OpenElement(23, "div");
        builder.AddContent(24, Task.Type.ToString());
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(25, "\n                        ");

        builder.OpenElement(26, "div");
        builder.AddMarkupContent(27, "<div class=\"text-muted\">Документ</div>");
        // The exchange takes precedence over the balance adjustment: a task with both IDs links
        // only to the exchange, and a task with neither shows only the label.
        if (Task.ExchangeID.HasValue)
        {
            builder.OpenElement(28, "div");
            builder.AddContent(29, ObjectLinkExt.HLink(new ObjectLink(ObjectLinkTypes.Exchange, Task.ExchangeID.ToString()), null));
            builder.CloseElement();
        }
        else if (Task.BalanceAdjustmentID.HasValue)
        {
            builder.OpenElement(30, "div");
            builder.AddContent(31, ObjectLinkExt.HLink(new ObjectLink(ObjectLinkTypes.BalanceAdjustment, Task.BalanceAdjustmentID.ToString()), null));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(32, "\n                    ");

        // state
        builder.OpenElement(33, "li");
        builder.AddAttribute(34, "class", rowClass);

        builder.OpenElement(35, "div");
        builder.AddMarkupContent(36, "<div class=\"text-muted\">Текущий статус</div>\n                            ");
        builder.OpenElement(37, "div");
        builder.AddContent(38, Task.State.ToText());
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(39, "\n                        ");

        builder.OpenElement(40, "div");
        builder.AddMarkupContent(41, "<div class=\"text-muted\">Время установки</div>\n                            ");
        builder.OpenElement(42, "div");
        builder.AddContent(43, XDateTime.View(Task.Stamp, null));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(44, "\n                    ");

        // sender and recipient
        builder.OpenElement(45, "li");
        builder.AddAttribute(46, "class", rowClass);

        builder.OpenElement(47, "div");
        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "text-muted");
        builder.AddMarkupContent(50, "\n                                Отправитель\n");
        // The pencil icon is offered only when the parent passed OnChangeSource.
        if (OnChangeSource != null)
        {
            builder.OpenElement(51, "span");
            builder.AddAttribute(52, "class", "oi oi-pencil text-danger small-btn");
            builder.AddAttribute(53, "aria-hidden", "true");
            builder.AddAttribute(54, "title", "Сменить счет");
            // changeSource returns the parent's task, so the click handler awaits it.
            builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, changeSource));
            builder.CloseElement();
        }
        builder.CloseElement();
        // An undefined sender shows a Create button when OnFillSource is set and plain "not
        // defined" text otherwise. A known sender is rendered as a link labelled with its Record.
        if (Task.Source == null)
        {
            builder.OpenElement(56, "div");
            if (OnFillSource != null)
            {
                builder.OpenElement(57, "button");
                builder.AddAttribute(58, "class", "btn btn-outline-secondary btn-sm");
                // The parent's Func<Task> is wrapped directly. The renderer awaits it and
                // re-renders this component when it completes.
                builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnFillSource));
                builder.AddMarkupContent(60, "Создать");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(61, "<span>Не определен</span>");
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "text-wraped");
            builder.AddContent(64, ObjectLinkExt.HLink(Task.Source.Link, Task.Source.Record));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(65, "\n                        ");

        builder.OpenElement(66, "div");
        builder.OpenElement(67, "div");
        builder.AddAttribute(68, "class", "text-muted");
        builder.AddMarkupContent(69, "\n                                Получатель\n");
        if (OnChangeDest != null)
        {
            builder.OpenElement(70, "span");
            builder.AddAttribute(71, "class", "oi oi-pencil text-danger small-btn");
            builder.AddAttribute(72, "aria-hidden", "true");
            builder.AddAttribute(73, "title", "Сменить счет");
            // This is the same pattern as the sender: the click goes through changeDest, so a
            // missing callback resolves to a completed task.
            builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, changeDest));
            builder.CloseElement();
        }
        builder.CloseElement();
        // Mirrors the sender block, except that a known recipient is rendered through the
        // AccountView component instead of a bare link.
        if (Task.Dest == null)
        {
            builder.OpenElement(75, "div");
            if (OnFillDest != null)
            {
                builder.OpenElement(76, "button");
                builder.AddAttribute(77, "class", "btn btn-outline-secondary btn-sm");
                builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnFillDest));
                builder.AddMarkupContent(79, "Создать");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(80, "<span>Не определен</span>");
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "text-wraped");
            builder.OpenComponent<AccountView>(83);
            builder.AddComponentParameter(84, "Account", Task.Dest);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(85, "\n                    ");

        // sums and block state
        builder.OpenElement(86, "li");
        builder.AddAttribute(87, "class", rowClass);

        builder.OpenElement(88, "div");
        builder.AddMarkupContent(89, "<div class=\"text-muted\">Сумма отправки</div>\n                            ");
        builder.OpenElement(90, "div");
        // Both sums are formatted with the task's own currency ID and currency object.
        builder.AddContent(91, MoneyHtml.Html(new Money(Task.SumSource, Task.CurrencyID, Task.Currency), MoneyFormatVariants.Pay, true));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(92, "\n                        ");

        builder.OpenElement(93, "div");
        // Compared to true and false explicitly because Blocked is nullable.
        if (Blocked == true)
        {
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "text-danger");
            builder.AddMarkupContent(96, "Сумма блокирована\n                                ");
            builder.OpenElement(97, "button");
            builder.AddAttribute(98, "class", "btn btn-outline-success btn-sm");
            // The lambda checks the callback again at click time, so a missing OnUnblockSum makes
            // the button do nothing instead of throwing.
            builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
            {
                if (OnUnblockSum != null)
                    await OnUnblockSum();
            }));
            builder.AddMarkupContent(100, "Разблокировать");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (Blocked == false)
        {
            builder.OpenElement(101, "div");
            builder.AddAttribute(102, "class", "text-success");
            builder.AddMarkupContent(103, "Сумма не блокирована\n                                ");
            builder.OpenElement(104, "button");
            builder.AddAttribute(105, "class", "btn btn-outline-danger btn-sm");
            builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
            {
                if (OnBlockSum != null)
                    await OnBlockSum();
            }));
            builder.AddMarkupContent(107, "Блокировать");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(108, "\n                        ");

        builder.OpenElement(109, "div");
        builder.AddMarkupContent(110, "<div class=\"text-muted\">Сумма получения</div>\n                            ");
        builder.OpenElement(111, "div");
        builder.AddContent(112, MoneyHtml.Html(new Money(Task.SumDest, Task.CurrencyID, Task.Currency), MoneyFormatVariants.Pay, true));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(113, "\n                    ");

        // extras
        builder.OpenElement(114, "li");
        builder.AddAttribute(115, "class", rowClass);
        builder.AddMarkupContent(116, "<span>\n                            Extras\n                        </span>\n                        ");
        builder.OpenElement(117, "span");
        builder.AddContent(118, Task.Extras);
        builder.CloseElement();
        builder.CloseElement();

        // Closes the list. The transfers table follows inside the same card body.
        builder.CloseElement();
        builder.AddMarkupContent(119, "\n                ");

        // linked transfers
        builder.OpenElement(120, "table");
        builder.AddAttribute(121, "class", "table table-striped table-bordered mt-2");
        builder.AddAttribute(122, "style", "width:100%");
        builder.OpenElement(123, "thead");
        builder.OpenElement(124, "tr");
        builder.AddMarkupContent(125, "<th>ИД</th>\n                            ");
        builder.AddMarkupContent(126, "<th>Время</th>\n                            ");
        builder.AddMarkupContent(127, "<th>Источник</th>\n                            ");
        builder.AddMarkupContent(128, "<th>Приемник</th>\n                            ");
        builder.AddMarkupContent(129, "<th>Сумма</th>\n                            ");
        builder.AddMarkupContent(130, "<th>Статус</th>");
        if (linkable)
        {
            builder.OpenElement(131, "th");
            if (OnLinkTransfer != null)
            {
                builder.OpenElement(132, "span");
                builder.AddAttribute(133, "class", "oi oi-link-intact text-success small-btn");
                builder.AddAttribute(134, "aria-hidden", "true");
                builder.AddAttribute(135, "title", "Привязать операцию");
                // The link icon sits in the header rather than in a row, because linking does not
                // start from an existing transfer.
                builder.AddAttribute(136, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnLinkTransfer()));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(137, "\n                    ");

        builder.OpenElement(138, "tbody");
        // A null or empty list still produces one empty row whose cell spans every column: 6 for
        // the fixed columns, or 7 when linkable.
        if (Task.Transfers == null || Task.Transfers.Count == 0)
        {
            builder.OpenElement(139, "tr");
            builder.OpenElement(140, "td");
            builder.AddAttribute(141, "colspan", linkable ? "7" : "6");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // The foreach variable is fresh on each pass, so each unlink lambda below carries its
            // own transfer.
            foreach (var transfer in Task.Transfers)
            {
                builder.OpenElement(142, "tr");

                builder.OpenElement(143, "td");
                // The link text is the operation ID in brackets; for example, OperationID 15 gives
                // "[15]".
                builder.AddContent(144, ObjectLinkExt.HLink(transfer.Link, "[" + transfer.OperationID + "]"));
                builder.CloseElement();
                builder.AddMarkupContent(145, "\n                                    ");

                builder.OpenElement(146, "td");
                builder.AddContent(147, XDateTime.View(transfer.Stamp, null));
                builder.CloseElement();
                builder.AddMarkupContent(148, "\n                                    ");

                builder.OpenElement(149, "td");
                builder.AddAttribute(150, "class", "text-wraped");
                // A transfer with no source, or no destination below, leaves that cell empty.
                if (transfer.Source != null)
                    builder.AddContent(151, ObjectLinkExt.HLink(transfer.Source.Link, "[" + transfer.Source.Record + "]"));
                builder.CloseElement();
                builder.AddMarkupContent(152, "\n                                    ");

                builder.OpenElement(153, "td");
                builder.AddAttribute(154, "class", "text-wraped");
                if (transfer.Dest != null)
                    builder.AddContent(155, ObjectLinkExt.HLink(transfer.Dest.Link, "[" + transfer.Dest.Record + "]"));
                builder.CloseElement();
                builder.AddMarkupContent(156, "\n                                    ");

                // The destination sum is preferred, and the source sum is the fallback when the
                // destination sum is zero or negative. For example, SumDest 0 and SumSource 150
                // shows 150, while SumDest 120 and SumSource 150 shows 120. The amount is
                // formatted with the parent task's currency.
                var sum = transfer.SumDest > 0 ? transfer.SumDest : transfer.SumSource;
                builder.OpenElement(157, "td");
                builder.AddAttribute(158, "class", "sum");
                builder.AddContent(159, MoneyHtml.Html(new Money(sum, Task.CurrencyID, Task.Currency), MoneyFormatVariants.Pay, true));
                builder.CloseElement();
                builder.AddMarkupContent(160, "\n                                    ");

                builder.OpenElement(161, "td");
                builder.AddContent(162, transfer.State);
                builder.CloseElement();

                // Every row gets the extra cell when linkable, even if only OnLinkTransfer is set,
                // so the row's columns line up with the header.
                if (linkable)
                {
                    builder.OpenElement(163, "td");
                    if (OnUnlinkTransfer != null)
                    {
                        builder.OpenElement(164, "span");
                        builder.AddAttribute(165, "class", "oi oi-link-broken text-danger small-btn");
                        builder.AddAttribute(166, "aria-hidden", "true");
                        builder.AddAttribute(167, "title", "Отвязать операцию");
                        builder.AddAttribute(168, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnUnlinkTransfer(transfer)));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();

        // Together with the next two lines this closes the card body, the card and the col-sm-9
        // wrapper, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(169, "\n    ");

        // state history
        builder.OpenElement(170, "div");
        builder.AddAttribute(171, "class", "col-sm-3");
        builder.OpenElement(172, "ul");
        builder.AddAttribute(173, "class", "list-group");
        // A null StateLines gives an empty list group.
        if (Task.StateLines != null)
        {
            foreach (var line in Task.StateLines)
            {
                builder.OpenElement(174, "li");
                builder.AddAttribute(175, "class", "list-group-item d-flex flex-column lh-condensed");
                builder.OpenElement(176, "div");
                builder.OpenElement(177, "span");
                builder.AddContent(178, XDateTime.View(line.Stamp, null));
                builder.CloseElement();
                builder.AddMarkupContent(179, "\n                            ");
                builder.OpenElement(180, "span");
                builder.OpenElement(181, "b");
                // Shows the state's numeric value in bold followed by its text; for example, a
                // state whose underlying value is 3 shows a bold "3" and then its text.
                builder.AddContent(182, ((int)line.State).ToString());
                builder.CloseElement();
                builder.AddContent(183, " ");
                builder.AddContent(184, line.State.ToText());
                builder.CloseElement();
                // A blank or whitespace-only description adds neither the line break nor the small
                // element.
                if (!string.IsNullOrWhiteSpace(line.Description))
                {
                    builder.AddMarkupContent(185, "<br>");
                    builder.OpenElement(186, "small");
                    builder.AddContent(187, line.Description);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Runs before each render caused by new parameters, so the flag follows the current Task. A
    /// null Task returns early and leaves the flag as it was.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Task == null) return;

        // 20 - 29
        if (Task.Type > TransferTaskTypes.PaySysCashIn && Task.Type < TransferTaskTypes.PaySysSpecial)
        {
            editableTask = true;
            // Returns early, skipping the second range check, which covers values below
            // PaySysCashIn and so cannot also match.
            return;
        }

        // 10 - 19
        if (Task.Type > TransferTaskTypes.AgentAccountUp && Task.Type < TransferTaskTypes.PaySysCashIn)
        {
            editableTask = true;
        }
    }

    /// <summary>
    /// Click target of the sender pencil. If OnChangeSource is null, the fallback to a completed
    /// task keeps the await valid.
    /// </summary>
    async Task changeSource()
    {
        // Awaited, so exceptions from the parent handler reach the renderer.
        await (OnChangeSource?.Invoke() ?? System.Threading.Tasks.Task.CompletedTask);
    }

    /// <summary>
    /// Same as changeSource, for the recipient pencil.
    /// </summary>
    async Task changeDest()
    {
        await (OnChangeDest?.Invoke() ?? System.Threading.Tasks.Task.CompletedTask);
    }
}
