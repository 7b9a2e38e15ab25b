/*
 * Renders a Blazor page for accrual dividend settings: a table on the left lists every setting,
 * and a card on the right edits the selected one, with its flags, payout type and period, start
 * time, description and receiver lines, plus a popup that confirms deletion. OnInitialized starts
 * a refresher that calls refresh, which reloads settings, owner clients, recipients and currencies
 * from the repository and re-renders. Clicking a row selects it and then replaces it with the full
 * setting fetched by ID, while create puts a new setting with ID 0 in its place. save and delete
 * send selected to the repository and keep the result in answer, whose nonzero Code shows a
 * warning. Line edits change selected.Lines only in memory and reach the repository with the next
 * save.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;
using System.Globalization;
using System.Linq.Expressions;

namespace manager.client.Shared
{
    /// <summary>
    /// The render tree is built by hand, so every sequence number passed to the builder must stay
    /// fixed for its place in the code. The helpers renderSelected and renderEditedLine use their
    /// own range, 75 to 311, which the main method skips. renderFlag and renderSwitch open a region
    /// instead, so their numbers restart at 0 and may be reused.
    /// </summary>
    public class DividendSettings : ComponentBase, IDisposable
    {
        [Inject]
        LocalStorage storage { get; set; }
        [Inject]
        IManagerRepository repository { get; set; }

        /// <summary>
        /// Created in OnInitialized and disposed in Dispose, so the periodic reload stops when the
        /// component leaves the page.
        /// </summary>
        private Templates.PageRefresh refresher;
        /// <summary>
        /// Bound two-way to the delete popup's Visible parameter. The row's Delete button sets it,
        /// and a successful delete clears it.
        /// </summary>
        private bool delVisible;

        /// <summary>
        /// Stays null until the first refresh completes, and the table shows a Loading row while it
        /// does. Each refresh replaces the whole list with new objects, so rows are matched to
        /// selected by ID, not by reference.
        /// </summary>
        IEnumerable<AccrualDividendSetting> sets { get; set; }

        /// <summary>
        /// The setting shown in the editor card, or null to hide the card's fields. An ID of 0
        /// marks a setting created here that is not yet stored.
        /// </summary>
        AccrualDividendSetting selected { get; set; }

        /// <summary>
        /// Result of the last save or delete. Code 0 means success, and any other code shows
        /// Description in a warning under the table.
        /// </summary>
        templates.Result<AccrualDividendSetting> answer { get; set; }

        /// <summary>
        /// Clients offered in the owner drop-down of the editor, loaded by refresh.
        /// </summary>
        IEnumerable<Client> owns { get; set; }

        /// <summary>
        /// Members of the recipient role, used both for the receiver drop-down and for resolving a
        /// line's Receiver object from its ID.
        /// </summary>
        IEnumerable<Client> recipients { get; set; }

        /// <summary>
        /// Currencies offered for a line and used to resolve a line's Currency object from its ID.
        /// </summary>
        List<Currency> currencies { get; set; }

        /// <summary>
        /// The line open in the line editor. It is the same object as an entry of selected.Lines,
        /// so edits show up in the line table at once, and the table highlights it by reference.
        /// </summary>
        AccrualDividendSettingLine edited { get; set; }

        /// <summary>
        /// Receiver select binding for the edited line. It reads 0 with no edited line, which
        /// matches the empty option, and writes do nothing then.
        /// </summary>
        int editedReceiverID
        {
            get { return edited?.ReceiverID ?? 0; }
            // Sets the ID and also the Receiver object looked up in recipients, so the table can
            // show the name before a save. If the line has no currency yet (CurrencyID 0) and the
            // chosen receiver has a ProfitCurID, that currency is applied through
            // editedCurrencyID, which also fills Currency. A line whose currency was already
            // chosen keeps it.
            set
            {
                if (edited != null)
                {
                    edited.ReceiverID = value;
                    edited.Receiver = recipients.SingleOrDefault(c => c.ID == value);
                    if (edited.CurrencyID == 0)
                        if (edited.Receiver != null && edited.Receiver.ProfitCurID.HasValue)
                            editedCurrencyID = edited.Receiver.ProfitCurID.Value;
                }
            }
        }

        /// <summary>
        /// Currency select binding for the edited line. It works like editedReceiverID, keeping
        /// CurrencyID and the Currency object in step.
        /// </summary>
        CurrencyIds editedCurrencyID
        {
            get { return edited?.CurrencyID ?? 0; }
            set
            {
                if (edited != null)
                {
                    edited.CurrencyID = value;
                    edited.Currency = currencies.SingleOrDefault(c => c.ID == value);
                }
            }
        }

        /// <summary>
        /// Lays out two columns and the popup: the settings table with its Create button, the
        /// warning for a failed save or delete, and the editor card, which renderSelected fills
        /// only while a setting is selected.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row pr-3 pb-3 d-flex flex-fill");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-sm-6");
            builder.OpenElement(4, "table");
            builder.AddAttribute(5, "class", "table table-striped table-bordered selectable");
            builder.AddAttribute(6, "style", "width:100%");
            builder.OpenElement(7, "thead");
            builder.OpenElement(8, "tr");
            builder.OpenElement(9, "th");
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "class", "btn btn-primary m-2");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, create));
            // While an unsaved new setting (ID 0) is selected, Create is disabled, so a second
            // click cannot discard it.
            builder.AddAttribute(13, "disabled", selected != null && selected.ID == 0);
            builder.AddMarkupContent(14, "Создать");
            builder.CloseElement();
            builder.AddMarkupContent(15, " Наименование ");
            builder.CloseElement();
            builder.AddMarkupContent(16, " ");
            builder.AddMarkupContent(17, "<th> Активен<br> Период.<br> Можно - </th> ");
            builder.AddMarkupContent(18, "<th> Тип </th> ");
            builder.AddMarkupContent(19, "<th> Владелец </th>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(20, " ");
            builder.OpenElement(21, "tbody");
            // sets is null only before the first refresh has finished.
            if (sets == null)
            {
                builder.OpenElement(22, "tr");
                builder.OpenElement(23, "td");
                builder.AddAttribute(24, "colspan", "4");
                builder.OpenComponent<Loading>(25);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Row parity starts at 1, so the first row gets "odd", the second "even", and so
                // on.
                var row = 1;
                foreach (var line in sets)
                {
                    // Compared by ID because selected is usually a separately fetched object, not
                    // the instance held in sets.
                    var isSelected = selected != null && line.ID == selected.ID;
                    builder.OpenElement(26, "tr");
                    builder.AddAttribute(27, "role", "row");
                    builder.AddAttribute(28, "class", (row % 2 == 0 ? "even" : "odd") + (isSelected ? " selected" : ""));
                    // The foreach variable is a new one on each pass, so each row's handler gets
                    // its own setting.
                    builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => onLineClick(line)));
                    builder.OpenElement(30, "td");
                    builder.AddContent(31, line.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(32, " ");
                    builder.OpenElement(33, "td");
                    // Each flag takes seven sequence numbers in the outer count (34–40, 42–48,
                    // 50–56). The numbers inside renderFlag's region are independent of these.
                    renderFlag(builder, 34, "Активность", line.Active, value => { line.Active = value; });
                    builder.AddMarkupContent(41, " ");
                    renderFlag(builder, 42, "Периодический", line.IsPeriodic, value => { line.IsPeriodic = value; });
                    builder.AddMarkupContent(49, " ");
                    renderFlag(builder, 50, "Возможен минус", line.PossibleNegativeBalance, value => { line.PossibleNegativeBalance = value; });
                    builder.CloseElement();
                    builder.AddMarkupContent(57, " ");
                    builder.OpenElement(58, "td");
                    // Shows the type through XAccrualTypes.ToText, the same text the editor's type
                    // drop-down uses.
                    builder.AddContent(59, XAccrualTypes.ToText(line.Type));
                    builder.CloseElement();
                    builder.AddMarkupContent(60, " ");
                    builder.OpenElement(61, "td");
                    // The owner column shows the owner's ID followed by the name from the
                    // setting's Owner object.
                    builder.AddContent(62, line.OwnerID);
                    builder.AddContent(63, " ");
                    builder.AddContent(64, line.Owner.Name);
                    builder.CloseElement();
                    builder.CloseElement();
                    row++;
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            // A null answer (before any save or delete, or while one is running) and a Code of 0
            // both hide the warning.
            if (answer != null && answer.Code != 0)
            {
                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "alert alert-warning mt-3");
                builder.AddAttribute(67, "role", "alert");
                builder.AddMarkupContent(68, "Ошибка изменения: ");
                builder.AddContent(69, answer.Description);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(70, " ");

            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "card col-sm-6 px-0 d-flex");
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "card-body d-flex flex-column");
            // With nothing selected the card stays as an empty body.
            if (selected != null)
                renderSelected(builder);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Numbering continues at 312 because 75–311 belong to renderSelected and
            // renderEditedLine, which render in the same sequence space.
            builder.AddMarkupContent(312, " ");
            builder.OpenComponent<DxPopup>(313);
            builder.AddComponentParameter(314, "HeaderText", "Удаление настроек");
            builder.AddComponentParameter(315, "CssClass", "big-popup h-85");
            builder.AddComponentParameter(316, "ShowFooter", true);
            builder.AddComponentParameter(317, "Visible", delVisible);
            // Writes the popup's own visibility changes back, so closing it from its header keeps
            // delVisible in step.
            builder.AddComponentParameter(318, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { delVisible = value; }));
            // The body reads selected when it renders, so it always names the setting currently in
            // the editor.
            builder.AddComponentParameter(319, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(popupContext => body =>
            {
                body.OpenElement(320, "p");
                body.AddMarkupContent(321, "Вы действительно хотите удалить настройки ");
                body.AddContent(322, selected?.ID);
                body.AddContent(323, " ");
                body.AddContent(324, selected?.Name);
                body.AddContent(325, "?");
                body.CloseElement();
            }));
            builder.AddComponentParameter(326, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(popupContext => footer =>
            {
                footer.OpenElement(327, "button");
                footer.AddAttribute(328, "class", "btn btn-danger");
                // This button performs the delete; the Delete button in the editor card only opens
                // the popup.
                footer.AddAttribute(329, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, delete));
                footer.AddAttribute(330, "disabled", selected == null);
                footer.AddMarkupContent(331, "Удалить");
                footer.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the editor card for selected. The caller calls it only when selected is not null.
        /// Each input binds straight to a property of selected, so edits stay in memory until save
        /// sends the whole object. Beneath the fields it shows the line editor when a line is being
        /// edited, then the table of lines.
        /// </summary>
        private void renderSelected(RenderTreeBuilder builder)
        {
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "input-group mb-2 no-gutters");
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "input-group-prepend col-sm");
            builder.OpenElement(79, "span");
            builder.AddAttribute(80, "class", "input-group-text col-sm");
            builder.AddContent(81, "ID ");
            builder.AddContent(82, selected.ID);
            builder.AddMarkupContent(83, " Наименование");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(84, " ");
            builder.OpenElement(85, "input");
            builder.AddAttribute(86, "type", "text");
            builder.AddAttribute(87, "class", "form-control col-sm pl-2");
            builder.AddAttribute(88, "placeholder", "Наименование");
            builder.AddAttribute(89, "aria-label", "Наименование");
            // The value is formatted with BindConverter, and the onchange binder converts the
            // posted string back and assigns it. SetUpdatesAttributeName tells the renderer that
            // this event changes the value attribute, so later diffs keep the input in step with
            // the field.
            builder.AddAttribute(90, "value", BindConverter.FormatValue(selected.Name));
            builder.AddAttribute(91, "onchange", EventCallback.Factory.CreateBinder(this, value => { selected.Name = value; }, selected.Name));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(92, " ");

            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "input-group mb-2 no-gutters");
            // prepend returns raw markup with the label inside a Bootstrap input-group prefix.
            builder.AddMarkupContent(95, prepend("Владелец счетов"));
            builder.OpenElement(96, "select");
            builder.AddAttribute(97, "class", "form-control col-sm");
            builder.AddAttribute(98, "value", BindConverter.FormatValue(selected.OwnerID));
            // The option with value "0" stands for no owner. Options are added only once owns has
            // loaded.
            builder.AddAttribute(99, "onchange", EventCallback.Factory.CreateBinder(this, value => { selected.OwnerID = value; }, selected.OwnerID));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(100, "option");
            builder.AddAttribute(101, "value", "0");
            builder.CloseElement();
            if (owns != null)
            {
                foreach (var owner in owns)
                {
                    builder.OpenElement(102, "option");
                    builder.AddAttribute(103, "value", owner.ID);
                    builder.AddContent(104, owner.ID);
                    builder.AddContent(105, " ");
                    builder.AddContent(106, owner.Name);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(107, " ");

            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "input-group mb-3");
            // The ids must differ, since each checkbox's label finds its input by the id.
            renderSwitch(builder, 110, "customCheck1", "Активен", selected.Active, value => { selected.Active = value; });
            builder.AddMarkupContent(120, " ");
            renderSwitch(builder, 121, "customCheck2", "Периодический", selected.IsPeriodic, value => { selected.IsPeriodic = value; });
            builder.AddMarkupContent(131, " ");
            renderSwitch(builder, 132, "customCheck3", "Возможен минус", selected.PossibleNegativeBalance, value => { selected.PossibleNegativeBalance = value; });
            builder.CloseElement();
            builder.AddMarkupContent(142, " ");

            builder.OpenElement(143, "div");
            builder.AddAttribute(144, "class", "input-group mb-2 no-gutters");
            builder.AddMarkupContent(145, prepend("Тип выплат"));
            builder.OpenElement(146, "select");
            builder.AddAttribute(147, "class", "form-control col-sm");
            // Bound through the enum overloads, so the selected option's value is parsed back to
            // an AccrualTypes.
            builder.AddAttribute(148, "value", BindConverter.FormatValue<AccrualTypes>(selected.Type));
            builder.AddAttribute(149, "onchange", EventCallback.Factory.CreateBinder<AccrualTypes>(this, value => { selected.Type = value; }, selected.Type));
            builder.SetUpdatesAttributeName("value");
            // Offers every value of AccrualTypes, in enum order.
            foreach (AccrualTypes type in Enum.GetValues(typeof(AccrualTypes)))
            {
                builder.OpenElement(150, "option");
                builder.AddAttribute(151, "value", type);
                builder.AddContent(152, XAccrualTypes.ToText(type));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(153, " ");

            builder.OpenElement(154, "div");
            builder.AddAttribute(155, "class", "input-group mb-3 no-gutters");
            builder.AddMarkupContent(156, prepend("Период выплат"));
            builder.OpenElement(157, "input");
            builder.AddAttribute(158, "type", "number");
            builder.AddAttribute(159, "class", "form-control col-sm text-right");
            builder.AddAttribute(160, "placeholder", "Количество");
            builder.AddAttribute(161, "aria-label", "Количество периодов выплат");
            builder.AddAttribute(162, "step", "1");
            // Formatted and parsed with the invariant culture, which matches the number format of
            // an HTML number input.
            builder.AddAttribute(163, "value", BindConverter.FormatValue(selected.PeriodCount, CultureInfo.InvariantCulture));
            builder.AddAttribute(164, "onchange", EventCallback.Factory.CreateBinder(this, value => { selected.PeriodCount = value; }, selected.PeriodCount, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(165, " ");
            builder.OpenElement(166, "div");
            builder.AddAttribute(167, "class", "input-group-append col-sm");
            builder.OpenElement(168, "select");
            builder.AddAttribute(169, "class", "form-control input-group-text col-sm justify-content-end");
            builder.AddAttribute(170, "value", BindConverter.FormatValue<templates.TimePeriods>(selected.Period));
            builder.AddAttribute(171, "onchange", EventCallback.Factory.CreateBinder<templates.TimePeriods>(this, value => { selected.Period = value; }, selected.Period));
            builder.SetUpdatesAttributeName("value");
            // Period options show the enum member names as they are, not translated text.
            foreach (templates.TimePeriods period in Enum.GetValues(typeof(templates.TimePeriods)))
            {
                builder.OpenElement(172, "option");
                builder.AddAttribute(173, "value", period);
                builder.AddContent(174, period.ToString());
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(175, " ");

            builder.OpenElement(176, "div");
            builder.AddAttribute(177, "class", "input-group mb-3 no-gutters");
            builder.AddMarkupContent(178, prepend("Время старта периодических выплат"));
            // The date editor binds through Date, DateChanged and DateExpression, the three
            // parameters of Blazor's two-way component binding.
            builder.OpenComponent<DxDateEdit<DateTime>>(179);
            builder.AddComponentParameter(180, "CssClass", "col-sm ml-2");
            builder.AddComponentParameter(181, "NullText", "Время старта периодических выплат");
            builder.AddComponentParameter(182, "DisplayFormat", "s");
            builder.AddComponentParameter(183, "Date", selected.StartTime);
            builder.AddComponentParameter(184, "DateChanged", EventCallback.Factory.Create<DateTime>(this, value => { selected.StartTime = value; }));
            builder.AddComponentParameter(185, "DateExpression", (Expression<Func<DateTime>>)(() => selected.StartTime));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(186, " ");

            builder.OpenElement(187, "div");
            builder.AddAttribute(188, "class", "input-group mb-3 no-gutters");
            builder.AddMarkupContent(189, prepend("Сумма"));
            builder.OpenElement(190, "div");
            builder.AddAttribute(191, "class", "input-group-append col-sm");
            builder.OpenElement(192, "span");
            builder.AddAttribute(193, "class", "input-group-text col-sm");
            // The sum is only displayed. It is passed through storage.DisplaySum with the
            // setting's currency and formatted by MoneyHtml.
            builder.AddContent(194, MoneyHtml.Html(storage.DisplaySum(selected.Sum, selected.Currency), MoneyFormatVariants.Pay, true));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(195, " ");

            builder.OpenElement(196, "div");
            builder.AddAttribute(197, "class", "input-group mb-2 no-gutters");
            builder.AddMarkupContent(198, prepend("Описание"));
            builder.OpenElement(199, "input");
            builder.AddAttribute(200, "type", "text");
            builder.AddAttribute(201, "class", "form-control col-sm pl-2");
            builder.AddAttribute(202, "placeholder", "Описание");
            builder.AddAttribute(203, "aria-label", "Описание");
            builder.AddAttribute(204, "value", BindConverter.FormatValue(selected.Description));
            builder.AddAttribute(205, "onchange", EventCallback.Factory.CreateBinder(this, value => { selected.Description = value; }, selected.Description));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(206, "div");
            builder.AddAttribute(207, "class", "d-flex mb-2 justify-content-between");
            builder.OpenElement(208, "span");
            builder.OpenElement(209, "button");
            builder.AddAttribute(210, "class", "btn btn-danger");
            // Only opens the confirmation popup. The delete itself runs from the popup footer.
            builder.AddAttribute(211, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { delVisible = true; }));
            // A setting with ID 0 has never been stored, so there is nothing to delete.
            builder.AddAttribute(212, "disabled", selected == null || selected.ID == 0);
            builder.AddMarkupContent(213, "Удалить");
            builder.CloseElement();
            builder.AddMarkupContent(214, " ");
            builder.OpenElement(215, "button");
            builder.AddAttribute(216, "class", "btn btn-success");
            // Saves the setting, its line edits included, in one repository call.
            builder.AddAttribute(217, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, save));
            builder.AddAttribute(218, "disabled", selected == null);
            builder.AddMarkupContent(219, "Сохранить");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(220, " ");
            builder.OpenElement(221, "span");
            builder.OpenElement(222, "button");
            builder.AddAttribute(223, "class", "btn btn-primary");
            builder.AddAttribute(224, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, createLine));
            // Lines stay null until the full setting has loaded; a line can be added only then.
            builder.AddAttribute(225, "disabled", selected == null || selected.Lines == null);
            builder.AddMarkupContent(226, "Добавить строку");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The line editor sits between the buttons and the line table while a line is open.
            if (edited != null)
                renderEditedLine(builder);

            builder.OpenElement(276, "table");
            builder.AddAttribute(277, "class", "table table-striped table-bordered selectable");
            builder.AddAttribute(278, "style", "width:100%");
            builder.AddMarkupContent(279, "<thead><tr><th> ID </th> <th> Получатель </th> <th> Значение </th> <th> Валюта </th> <th></th></tr></thead> ");
            builder.OpenElement(280, "tbody");
            // Lines is null only while the setting is still being fetched, so the table shows a
            // loading row.
            if (selected.Lines == null)
            {
                builder.OpenElement(281, "tr");
                builder.OpenElement(282, "td");
                builder.AddAttribute(283, "colspan", "5");
                builder.OpenComponent<Loading>(284);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                var row = 1;
                foreach (var line in selected.Lines)
                {
                    builder.OpenElement(285, "tr");
                    builder.AddAttribute(286, "role", "row");
                    // line == edited compares references, so only the object open in the editor is
                    // highlighted.
                    builder.AddAttribute(287, "class", (row % 2 == 0 ? "even" : "odd") + (line == edited ? " selected" : ""));
                    builder.AddAttribute(288, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => editLine(line)));
                    builder.OpenElement(289, "td");
                    builder.AddContent(290, line.ID);
                    builder.CloseElement();
                    builder.AddMarkupContent(291, " ");
                    builder.OpenElement(292, "td");
                    builder.AddContent(293, line.ReceiverID);
                    builder.AddContent(294, " ");
                    builder.AddContent(295, line.Receiver?.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(296, " ");
                    builder.OpenElement(297, "td");
                    // A Fixed value is shown as money in the setting's currency, not the line's
                    // own currency. A Percent value is shown with a % sign, and any other line
                    // type leaves the cell empty.
                    if (line.Type == AccrualLineTypes.Fixed)
                    {
                        builder.AddContent(298, MoneyHtml.Html(new Money(line.Value, selected.Currency), MoneyFormatVariants.Pay, true));
                    }
                    else if (line.Type == AccrualLineTypes.Percent)
                    {
                        builder.AddContent(299, line.Value);
                        builder.AddContent(300, " ");
                        builder.AddMarkupContent(301, "<strong>%</strong>");
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(302, " ");
                    builder.OpenElement(303, "td");
                    builder.AddContent(304, line.Currency?.AdminName);
                    builder.CloseElement();
                    builder.AddMarkupContent(305, " ");
                    builder.OpenElement(306, "td");
                    builder.OpenElement(307, "span");
                    builder.AddAttribute(308, "class", "oi oi-circle-x text-danger");
                    builder.AddAttribute(309, "aria-hidden", "true");
                    builder.AddAttribute(310, "title", "Удалить получателя");
                    // The click on the delete icon stops here, so the row's editLine does not
                    // open the line that has just been removed.
                    builder.AddAttribute(311, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => deleteLine(line)));
                    builder.AddEventStopPropagationAttribute(332, "onclick", true);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    row++;
                }
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the editor for edited, laid out in one flex row: type, receiver, value and
        /// currency. Receiver and currency go through the editedReceiverID and editedCurrencyID
        /// properties, so their lookup objects are filled too. The caller calls it only when edited
        /// is not null.
        /// </summary>
        private void renderEditedLine(RenderTreeBuilder builder)
        {
            builder.OpenElement(227, "div");
            builder.AddAttribute(228, "class", "d-flex");

            builder.OpenElement(229, "div");
            builder.AddAttribute(230, "class", "form-group mr-2");
            builder.AddMarkupContent(231, "<label>Тип</label> ");
            builder.OpenElement(232, "select");
            builder.AddAttribute(233, "class", "form-control");
            builder.AddAttribute(234, "value", BindConverter.FormatValue<AccrualLineTypes>(edited.Type));
            builder.AddAttribute(235, "onchange", EventCallback.Factory.CreateBinder<AccrualLineTypes>(this, value => { edited.Type = value; }, edited.Type));
            builder.SetUpdatesAttributeName("value");
            // Options show the AccrualLineTypes member names, and the binder parses the chosen one
            // back to the enum.
            foreach (AccrualLineTypes type in Enum.GetValues(typeof(AccrualLineTypes)))
            {
                builder.OpenElement(236, "option");
                builder.AddAttribute(237, "value", type);
                builder.AddContent(238, type.ToString());
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(239, " ");

            builder.OpenElement(240, "div");
            builder.AddAttribute(241, "class", "form-group mr-2");
            builder.AddMarkupContent(242, "<label>Получатель</label> ");
            builder.OpenElement(243, "select");
            builder.AddAttribute(244, "class", "form-control col-sm");
            builder.AddAttribute(245, "value", BindConverter.FormatValue(editedReceiverID));
            // Writing through the property, not to edited.ReceiverID directly, is what resolves
            // Receiver and may default the currency.
            builder.AddAttribute(246, "onchange", EventCallback.Factory.CreateBinder(this, value => { editedReceiverID = value; }, editedReceiverID));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(247, "option");
            builder.AddAttribute(248, "value", "0");
            builder.CloseElement();
            if (recipients != null)
            {
                foreach (var recipient in recipients)
                {
                    builder.OpenElement(249, "option");
                    builder.AddAttribute(250, "value", recipient.ID);
                    builder.AddContent(251, recipient.ID);
                    builder.AddContent(252, " ");
                    builder.AddContent(253, recipient.Name);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(254, " ");

            builder.OpenElement(255, "div");
            builder.AddAttribute(256, "class", "form-group mr-2");
            builder.AddMarkupContent(257, "<label>Значение</label> ");
            builder.OpenElement(258, "input");
            builder.AddAttribute(259, "type", "number");
            builder.AddAttribute(260, "class", "form-control text-right");
            builder.AddAttribute(261, "placeholder", "");
            builder.AddAttribute(262, "aria-label", "");
            // Invariant culture, as for PeriodCount, so decimals posted by the number input parse
            // on any UI culture.
            builder.AddAttribute(263, "value", BindConverter.FormatValue(edited.Value, CultureInfo.InvariantCulture));
            builder.AddAttribute(264, "onchange", EventCallback.Factory.CreateBinder(this, value => { edited.Value = value; }, edited.Value, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(265, " ");

            builder.OpenElement(266, "div");
            builder.AddAttribute(267, "class", "form-group mr-2");
            builder.AddMarkupContent(268, "<label>Валюта</label> ");
            builder.OpenElement(269, "select");
            builder.AddAttribute(270, "class", "form-control");
            builder.AddAttribute(271, "value", BindConverter.FormatValue<CurrencyIds>(editedCurrencyID));
            builder.AddAttribute(272, "onchange", EventCallback.Factory.CreateBinder<CurrencyIds>(this, value => { editedCurrencyID = value; }, editedCurrencyID));
            builder.SetUpdatesAttributeName("value");
            // With no empty option, the browser shows the first currency while CurrencyID is 0,
            // until a receiver or the user sets one.
            if (currencies != null)
            {
                foreach (var currency in currencies)
                {
                    builder.OpenElement(273, "option");
                    builder.AddAttribute(274, "value", currency.ID);
                    builder.AddContent(275, currency.AdminName);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Wraps a label into the input-group prefix markup used by the editor rows. The text goes
        /// in as raw markup, with no encoding.
        /// </summary>
        private static string prepend(string text)
        {
            return "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">" + text + "</span></div> ";
        }

        /// <summary>
        /// Renders a table-row flag as a checkbox with a tooltip. The checkbox is disabled, so the
        /// table only shows the state, and flags are changed with the switches in the editor card.
        /// The region lets the method be called several times with one base sequence number each.
        /// </summary>
        private void renderFlag(RenderTreeBuilder builder, int sequence, string title, bool value, Action<bool> setter)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "checkbox");
            builder.AddAttribute(2, "data-toggle", "tooltip");
            builder.AddAttribute(3, "title", title);
            builder.AddAttribute(4, "disabled");
            builder.AddAttribute(5, "checked", BindConverter.FormatValue(value));
            builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a Bootstrap custom checkbox whose label is tied to the input by id, so clicking
        /// the text toggles it. The region scopes the inner sequence numbers, as in renderFlag.
        /// </summary>
        private void renderSwitch(RenderTreeBuilder builder, int sequence, string id, string text, bool value, Action<bool> setter)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "custom-control custom-checkbox form-control");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "checkbox");
            builder.AddAttribute(4, "class", "custom-control-input");
            builder.AddAttribute(5, "id", id);
            builder.AddAttribute(6, "checked", BindConverter.FormatValue(value));
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(8, "<label class=\"custom-control-label ml-2\" for=\"" + id + "\">" + text + "</label>");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Shows the clicked list entry at once and closes any open line editor, then loadSet swaps
        /// in the full setting. The first render may show the entry without its lines, which appear
        /// after the fetch.
        /// </summary>
        private async Task onLineClick(AccrualDividendSetting line)
        {
            selected = line;
            edited = null;
            StateHasChanged();
            await loadSet();
        }

        /// <summary>
        /// A new setting (ID 0) has nothing stored to fetch, so it is kept as it is. The fetched
        /// object replaces selected, so the editor shows stored data and drops unsaved edits made
        /// to the previous object.
        /// </summary>
        private async Task loadSet()
        {
            if (selected != null && selected.ID != 0)
            {
                selected = await repository.GetDividendSettings(selected.ID);
                StateHasChanged();
            }
        }

        /// <summary>
        /// The new setting starts in the base currency from storage settings and with an empty
        /// Lines list, so Add line is enabled at once. Its ID stays 0 until a save returns the
        /// stored copy.
        /// </summary>
        private async Task create()
        {
            selected = new AccrualDividendSetting() { Currency = storage.Settings.BaseCurrency, CurrencyID = storage.Settings.BaseCurrency.ID, Lines = new List<AccrualDividendSettingLine>() };
            // A line being edited belongs to the previous setting.
            edited = null;
            StateHasChanged();
        }

        /// <summary>
        /// answer is cleared before the call, so the warning from a previous failure disappears
        /// while the save runs. On failure selected keeps the user's edits and the warning shows
        /// Description. sets is not reloaded here, so the table shows the change after the next
        /// refresh.
        /// </summary>
        private async Task save()
        {
            answer = null;
            answer = await repository.DividendSettingSave(selected);
            if (answer.Code == 0)
            {
                // The saved setting replaces selected, so a line being edited belongs to the
                // discarded one.
                selected = answer.Value;
                edited = null;
            }
            StateHasChanged();
        }

        /// <summary>
        /// On success selected becomes null, which empties the editor card, and the popup closes.
        /// On failure the popup stays open and the warning appears under the table. The deleted
        /// setting stays in the list until refresh replaces sets.
        /// </summary>
        private async Task delete()
        {
            answer = null;
            answer = await repository.DividendSettingDelete(selected.ID);
            if (answer.Code == 0)
            {
                selected = null;
                delVisible = false;
            }
            StateHasChanged();
        }

        public void Dispose()
        {
            refresher?.Dispose();
        }

        /// <summary>
        /// The callback and the value 5000 are passed to Templates.PageRefresh.Run, whose result is
        /// kept so Dispose can stop it.
        /// </summary>
        protected override void OnInitialized()
        {
            refresher = Templates.PageRefresh.Run(refresh, 5000);
        }

        /// <summary>
        /// The four loads run one after another and then trigger a single render, so the page never
        /// shows a half-reloaded set of lists. selected and edited are left as they are, so open
        /// edits survive a refresh.
        /// </summary>
        private async Task refresh()
        {
            sets = await repository.GetDividendSettings();
            owns = await repository.GetOwnClients();
            recipients = await repository.GetRoleMembers(storage.Settings.RecipientRole);
            currencies = await repository.GetCurrencies();
            StateHasChanged();
        }

        /// <summary>
        /// Copies Lines to a new list, appends a line with default values and assigns the list
        /// back, so this works whatever collection type Lines holds. The new line opens in the
        /// editor at once. The button is enabled only when Lines is not null.
        /// </summary>
        private async Task createLine()
        {
            var line = new AccrualDividendSettingLine();
            var lines = selected.Lines.ToList();
            lines.Add(line);
            selected.Lines = lines;
            edited = line;
            StateHasChanged();
        }

        /// <summary>
        /// With Lines null or empty the null-propagated Count() gives null or 0, the test fails and
        /// nothing changes. Otherwise the list is copied and the first entry equal to line is
        /// removed. If that line was open in the editor, the editor closes, so edited never points
        /// to a line outside selected.Lines.
        /// </summary>
        private async Task deleteLine(AccrualDividendSettingLine line)
        {
            if (selected?.Lines?.Count() > 0)
            {
                var lines = selected.Lines.ToList();
                lines.Remove(line);
                selected.Lines = lines;
                if (edited == line)
                    edited = null;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Opens the clicked line in the editor. Because edited is that same object, changes apply
        /// to the line in place.
        /// </summary>
        private async Task editLine(AccrualDividendSettingLine line)
        {
            if (line != null)
            {
                edited = line;
                StateHasChanged();
            }
        }
    }
}
