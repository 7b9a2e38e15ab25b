using DevExpress.Blazor;
using manager.client.Shared;
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using shared;
using templates;

namespace manager.client.Pages;

[Route("/authphoto/{id}")]
public class AuthPhotoPage : ComponentBase, IDisposable
{
    [Inject] private NavigationManager UriHelper { get; set; }
    [Inject] private IJSRuntime jsRuntime { get; set; }
    [Inject] private LocalStorage storage { get; set; }
    [Inject] private IManagerRepository repository { get; set; }
    [Inject] private HttpApiClient api { get; set; }
    [Parameter] public string id { get; set; }
    
    private AccountPhotosView accounts { get; set; }
    private manager.client.Shared.DialogPIN authAccountPIN { get; set; }
    private manager.client.Shared.DialogPIN authCancelPIN { get; set; }
    private AccountPhotoView proceedAccount { get; set; }
    
    private Result<AccountPhotoView> answer;
    private PageRefresh refresher;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are literal and fixed per source position, because the diff matches
        // frames by them. They continue across the fragment methods (3–113, 114–133, 134–169,
        // 170–174). Keep them constant and never compute them.
        builder.OpenComponent<PageTemplate>(0);
        builder.AddComponentParameter(1, "TitleText", "Авторизация по фото");
        builder.AddAttribute(2, "Content", new RenderFragment(renderContent));
        builder.CloseComponent();
        builder.AddMarkupContent(114, "\n\n");

        builder.OpenComponent<manager.client.Shared.DialogPIN>(115);
        builder.AddComponentParameter(116, "ID", "authAccount");
        builder.AddComponentParameter(117, "OnSubmit", new Func<string, Task<Result>>(authAccountContinue));
        builder.AddAttribute(118, "HeadLine", new RenderFragment(headLine =>
            headLine.AddMarkupContent(119, "\n        Введите PIN для авторизации\n    ")));
        builder.AddAttribute(120, "Content", new RenderFragment(content =>
        {
            content.OpenElement(121, "p");
            content.AddAttribute(122, "class", "dlg-main");
            content.AddMarkupContent(123, "Авторизуемый счет: ");
            // This is read whenever the dialog content renders, so it shows the account that
            // authenticate last stored in proceedAccount.
            content.AddContent(124, proceedAccount?.Account?.Record);
            content.CloseElement();
        }));
        // authAccountPIN is only set once this component has rendered. authenticate calls Open on
        // it, so it relies on that first render having happened.
        builder.AddComponentReferenceCapture(125, value => authAccountPIN = (manager.client.Shared.DialogPIN)value);
        builder.CloseComponent();
        builder.AddMarkupContent(126, "\n\n");

        builder.OpenComponent<DxPopup>(127);
        builder.AddComponentParameter(128, "HeaderText", "Изменение информации по карте");
        builder.AddComponentParameter(129, "CssClass", "big-popup h-85");
        builder.AddComponentParameter(130, "ShowFooter", true);
        builder.AddComponentParameter(131, "Visible", cardCheckVisible);
        // Keeps cardCheckVisible in step when the popup closes itself. Without it, the next render
        // would reopen the popup.
        builder.AddComponentParameter(132, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => cardCheckVisible = value));
        builder.AddAttribute(133, "BodyContentTemplate", new RenderFragment<IPopupElementInfo>(popupContext => new RenderFragment(renderCardInfo)));
        builder.AddAttribute(170, "FooterContentTemplate", new RenderFragment<IPopupElementInfo>(popupContext => new RenderFragment(footer =>
        {
            footer.OpenElement(171, "button");
            footer.AddAttribute(172, "class", "btn btn-primary");
            footer.AddAttribute(173, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, updateCardInfo));
            footer.AddMarkupContent(174, "Записать");
            footer.CloseElement();
        })));
        builder.CloseComponent();
    }

    private void renderContent(RenderTreeBuilder builder)
    {
        // A null list and an empty list both fall through to the Loading component.
        if (accounts?.Accounts?.Count > 0)
        {
            foreach (AccountPhotoView line in accounts.Accounts)
            {
                // A line without images is skipped entirely, including its authorize and refuse
                // buttons.
                if (line.Images == null)
                    continue;

                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "row");

                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "col-sm-9");
                foreach (string image in line.Images)
                {
                    builder.OpenElement(7, "a");
                    builder.AddAttribute(8, "href", api.BaseUrl + "api/support/image/" + image);
                    builder.AddAttribute(9, "target", "_blank");
                    builder.OpenElement(10, "img");
                    builder.AddAttribute(11, "class", "m-3");
                    builder.AddAttribute(12, "style", "max-width:90%;");
                    builder.AddAttribute(13, "src", api.BaseUrl + "api/support/image/" + image);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(14, "\n                        ");

                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "col-sm-3 d-flex flex-column align-items-stretch");

                builder.OpenElement(17, "label");
                builder.AddAttribute(18, "class", "control-label");
                // Ids carry the account ID so that each row's label and input stay paired when
                // several rows are shown.
                builder.AddAttribute(19, "for", "trExchangeID" + line.Account.ID);
                builder.AddMarkupContent(20, "Номер обмена");
                builder.CloseElement();
                builder.AddMarkupContent(21, "\n                            ");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "input-group mb-2");
                builder.OpenElement(24, "input");
                builder.AddAttribute(25, "id", "trExchangeID" + line.Account.ID);
                builder.AddAttribute(26, "type", "text");
                builder.AddAttribute(27, "class", "form-control");
                builder.AddAttribute(28, "disabled", "disabled");
                // Exchange belongs to the whole view, so every row shows the same value.
                builder.AddAttribute(29, "value", BindConverter.FormatValue(accounts.Exchange));
                builder.AddAttribute(30, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => accounts.Exchange = value, accounts.Exchange));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(31, "\n                            ");

                builder.OpenElement(32, "label");
                builder.AddAttribute(33, "class", "control-label");
                builder.AddAttribute(34, "for", "trRecord" + line.Account.ID);
                builder.AddMarkupContent(35, "Счет");
                builder.CloseElement();
                builder.AddMarkupContent(36, "\n                            ");
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "input-group mb-2");
                builder.OpenElement(39, "input");
                builder.AddAttribute(40, "id", "trRecord" + line.Account.ID);
                builder.AddAttribute(41, "type", "text");
                builder.AddAttribute(42, "class", "form-control");
                builder.AddAttribute(43, "disabled", "disabled");
                builder.AddAttribute(44, "value", BindConverter.FormatValue(line.Account.Record));
                builder.AddAttribute(45, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => line.Account.Record = value, line.Account.Record));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                if (line.CardCheck != null)
                {
                    builder.OpenElement(46, "div");
                    // A nonzero check code marks the block as an error. Only in that case are the
                    // code and description shown below.
                    builder.AddAttribute(47, "class", "d-flex flex-column align-items-stretch alert " + (line.CardCheck.Code != 0 ? "alert-danger" : "alert-info"));
                    // The lambda captures this iteration's line, so each alert opens its own card.
                    builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => openCardInfo(line.CardCheck)));
                    builder.OpenElement(49, "div");
                    builder.AddMarkupContent(50, "Страна: ");
                    builder.AddContent(51, line.CardCheck.CountryISO);
                    builder.CloseElement();
                    builder.AddMarkupContent(52, "\n                                    ");
                    builder.OpenElement(53, "div");
                    builder.AddMarkupContent(54, "Банк: ");
                    builder.AddContent(55, line.CardCheck.BankName);
                    builder.CloseElement();
                    if (line.CardCheck.Code != 0)
                    {
                        builder.OpenElement(56, "div");
                        builder.AddContent(57, line.CardCheck.Code);
                        builder.AddContent(58, " ");
                        builder.AddContent(59, line.CardCheck.Description);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                if (line.Account?.ExtInfo?.Count > 0)
                {
                    int number = 0;
                    foreach (AccountExtInfo info in line.Account.ExtInfo)
                    {
                        number++;
                        // number starts at 1. For account 42, the second entry gets
                        // "trRecordExt42-2".
                        string infoId = $"trRecordExt{line.Account.ID}-{number}";
                        builder.OpenElement(60, "label");
                        builder.AddAttribute(61, "class", "control-label");
                        builder.AddAttribute(62, "for", infoId);
                        builder.AddContent(63, info.Title);
                        builder.CloseElement();
                        builder.AddMarkupContent(64, "\n                                    ");
                        builder.OpenElement(65, "div");
                        builder.AddAttribute(66, "class", "input-group mb-2");
                        builder.OpenElement(67, "input");
                        builder.AddAttribute(68, "id", infoId);
                        builder.AddAttribute(69, "type", "text");
                        builder.AddAttribute(70, "class", "form-control");
                        builder.AddAttribute(71, "value", info.Content);
                        builder.AddAttribute(72, "disabled", "disabled");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }

                if (line.Account.Authorized)
                {
                    builder.AddMarkupContent(73, "<div class=\"text-success\">Авторизован</div>");
                }
                else
                {
                    builder.AddMarkupContent(74, "<div class=\"mt-3 text-danger\">Не авторизован</div>\n                                ");
                    builder.OpenElement(75, "button");
                    builder.AddAttribute(76, "class", "mt-3 btn btn-success");
                    builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => authenticate(line)));
                    builder.AddMarkupContent(78, "Авторизовать");
                    builder.CloseElement();
                    builder.AddMarkupContent(79, "\n                                ");
                    builder.OpenElement(80, "textarea");
                    builder.AddAttribute(81, "rows", "6");
                    builder.AddAttribute(82, "class", "mt-3");
                    builder.AddAttribute(83, "value", BindConverter.FormatValue(line.Message));
                    builder.AddAttribute(84, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => line.Message = value, line.Message));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.AddMarkupContent(85, "\n                                ");
                    builder.OpenElement(86, "button");
                    builder.AddAttribute(87, "class", "mt-3 btn btn-danger");
                    builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => notAuthenticate(line)));
                    builder.AddMarkupContent(89, "Отказ авторизации");
                    builder.CloseElement();
                    builder.AddMarkupContent(90, "\n                                ");
                    builder.OpenElement(91, "button");
                    builder.AddAttribute(92, "class", "mt-3 btn btn-info");
                    builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => extensionTime(line.Account)));
                    builder.AddMarkupContent(94, "Продлить попытку авторизации");
                    builder.CloseElement();
                }

                builder.OpenElement(95, "div");
                builder.AddAttribute(96, "class", "form-group mt-3");
                builder.OpenElement(97, "input");
                builder.AddAttribute(98, "type", "file");
                builder.AddAttribute(99, "class", "form-control-file");
                builder.AddAttribute(100, "name", "file");
                // uploadFile finds this input with the selector "#fileUpload" plus the account ID.
                // Both ids must be built the same way.
                builder.AddAttribute(101, "id", "fileUpload" + line.Account.ID);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(102, "\n                            ");
                builder.OpenElement(103, "button");
                builder.AddAttribute(104, "class", "mt-0 btn btn-info");
                builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => uploadFile(line)));
                builder.AddMarkupContent(106, "Загрузить фото");
                builder.CloseElement();
                builder.AddMarkupContent(107, "\n                            ");

                builder.OpenComponent<ErrorResultMessage>(108);
                // There is a single answer for the page, so the last result appears under every
                // row, not only under the row that produced it.
                builder.AddComponentParameter(109, "Response", answer);
                builder.AddComponentParameter(110, "Css", "m-3");
                builder.CloseComponent();

                builder.CloseElement();
                builder.AddMarkupContent(111, "\n                        <hr>");
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenComponent<Loading>(112);
            builder.CloseComponent();
        }
        builder.AddMarkupContent(113, "<div class=\"row\"><div class=\"col-sm-12\"><div class=\"text-right\"></div></div></div>");
    }

    private void renderCardInfo(RenderTreeBuilder builder)
    {
        // The popup body can be built before any card has been chosen. In that case it renders
        // nothing.
        if (cardInfo == null)
            return;

        builder.OpenElement(134, "div");
        builder.AddAttribute(135, "class", "input-group mb-2 no-gutters");
        builder.AddMarkupContent(136, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Префикс карты</span></div>\n                ");
        builder.OpenElement(137, "input");
        builder.AddAttribute(138, "type", "text");
        builder.AddAttribute(139, "class", "form-control col-sm");
        builder.AddAttribute(140, "disabled", "disabled");
        // The card prefix is display only. Country and bank stay editable and are saved by
        // updateCardInfo.
        builder.AddAttribute(141, "value", BindConverter.FormatValue(cardInfo.ID));
        builder.AddAttribute(142, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => cardInfo.ID = value, cardInfo.ID));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(143, "\n            ");

        builder.OpenElement(144, "div");
        builder.AddAttribute(145, "class", "input-group mb-2 no-gutters");
        builder.AddMarkupContent(146, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Код страны</span></div>\n                ");
        builder.OpenElement(147, "input");
        builder.AddAttribute(148, "type", "text");
        builder.AddAttribute(149, "class", "form-control col-sm");
        builder.AddAttribute(150, "value", BindConverter.FormatValue(cardInfo.CountryISO));
        builder.AddAttribute(151, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => cardInfo.CountryISO = value, cardInfo.CountryISO));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(152, "\n            ");

        builder.OpenElement(153, "div");
        builder.AddAttribute(154, "class", "input-group mb-2 no-gutters");
        builder.AddMarkupContent(155, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Банк</span></div>\n                ");
        builder.OpenElement(156, "input");
        builder.AddAttribute(157, "type", "text");
        builder.AddAttribute(158, "class", "form-control col-sm");
        builder.AddAttribute(159, "value", BindConverter.FormatValue(cardInfo.BankName));
        builder.AddAttribute(160, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => cardInfo.BankName = value, cardInfo.BankName));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        // The description block appears only when the text is non-blank, and it is read-only.
        if (!string.IsNullOrWhiteSpace(cardInfo.Description))
        {
            builder.OpenElement(161, "div");
            builder.AddAttribute(162, "class", "input-group no-gutters");
            builder.OpenElement(163, "textarea");
            builder.AddAttribute(164, "rows", "4");
            builder.AddAttribute(165, "class", "form-control");
            builder.AddAttribute(166, "aria-label", "");
            builder.AddAttribute(167, "disabled", "disabled");
            builder.AddAttribute(168, "value", BindConverter.FormatValue(cardInfo.Description));
            builder.AddAttribute(169, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => cardInfo.Description = value, cardInfo.Description));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    public void Dispose()
    {
        refresher?.Dispose();
    }

    protected override void OnInitialized()
    {
        // Only the timer handed to PageRefresh ever calls refresh, so accounts stays null and the
        // page shows Loading until that first call completes. The same instance is disposed in
        // Dispose.
        refresher = PageRefresh.Run(refresh, 15000);
    }

    private async Task refresh()
    {
        try
        {
            // The route id must be an integer. A non-numeric id throws here, and the catch below
            // only logs it, so the page keeps showing Loading.
            AccountPhotosView refreshedAccounts = await repository.GetAuthPhotos(int.Parse(id));

            // ExtInfo is deserialized for every line before the new view is assigned, so a render
            // never sees a half-prepared list. A null Accounts or a null Account throws, and the
            // previous data stays on screen.
            foreach (var line in refreshedAccounts.Accounts)
                line.Account.DeserializeExtInfo();
        
            accounts = refreshedAccounts;
            
            // StateHasChanged is marshalled through InvokeAsync because refresh can run outside
            // the renderer's context, for example from the refresh timer.
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception e)
        {
            Console.WriteLine($"OnInit {e.Message}");
        }
    }

    /// <summary>
    /// The bool returned by the script is ignored.
    /// </summary>
    private async Task back() => await jsRuntime.InvokeAsync<bool>("JsFunctions.goBack");
    
    private async Task authenticate(AccountPhotoView account)
    {
        // proceedAccount must be set before the dialog opens. authAccountContinue reads it without
        // a null check.
        proceedAccount = account;
        await authAccountPIN.Open();
    }
    
    private async Task<Result> authAccountContinue(string pin)
    {
        // Cleared first so that a result from an earlier action is not shown while this request is
        // pending.
        answer = null;
        proceedAccount.PIN = pin;
        
        // PIN and state are written onto the view object itself before it is sent.
        proceedAccount.State = AccountAuthStates.StatusPhotoAuthorizedConfirmed;
        
        answer = await repository.AccountAuthorize(proceedAccount);
        
        // The list is reloaded whatever the outcome. After that, proceedAccount still points to
        // the object from before the reload.
        await refresh();
        
        // The result is returned to DialogPIN through OnSubmit.
        return answer;
    }

    private async Task extensionTime(PaySysAccount account)
    {
        Result<bool> extensionAnswer = await repository.AuthAttemptExtensionTime(account.ID, accounts.Exchange);

        // The page navigates back only when the call succeeded and the value is true. Any other
        // outcome leaves the page unchanged and shows no message.
        if (extensionAnswer.Code == 0 && extensionAnswer.Value)
            await back();
    }

    private async Task notAuthenticate(AccountPhotoView account)
    {
        answer = null;
        
        account.State = AccountAuthStates.StatusAuthorizeRefused;

        answer = await repository.AccountAuthorize(account);

        // A successful refusal leaves the page. A failed one reloads the list so the error in
        // answer appears with current data.
        if (answer.Code == 0)
            await back();
        else
        {
            await refresh();
            StateHasChanged();    
        }
    }

    private async Task uploadFile(AccountPhotoView account)
    {
        // Exchange, account ID and the file input selector are passed to the script. Its result is
        // ignored, and the reload afterwards brings in any new image.
        await jsRuntime.InvokeAsync<bool>("JsFunctions.uploadPhoto", accounts.Exchange, account.Account.ID, $"#fileUpload{account.Account.ID}");
        await refresh();
    }

    private CardCheckInfo cardInfo;
    private bool cardCheckVisible = false;
    
    private async Task openCardInfo(CardCheckInfo card)
    {
        // Opening the popup only stores the card and shows it. Nothing is fetched.
        cardInfo = card;
        cardCheckVisible = true;
        StateHasChanged();
    }
    private async Task updateCardInfo()
    {
        Result updateAnswer = await repository.CardUpdate(cardInfo);
        // The popup closes only when the server reports code 0. On failure it stays open with the
        // edited values.
        if (updateAnswer.Code == 0)
            cardCheckVisible = false;
        StateHasChanged();
    }
}
