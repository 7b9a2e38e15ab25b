/*
 * Renders the user settings page with two tabs. The first tab shows the app version, a select for
 * the display currency, an embedded management frame and an error panel. The second tab lists each
 * loaded setting with its number, integer, string and time values. Settings are read from the
 * injected LocalStorage, while currency names come from the repository in OnInitializedAsync.
 * Choosing a currency goes through the displayCurrency property, whose setter starts
 * setDisplayCurrency; that method saves the setting, reloads the settings on success and stores
 * the response in answer for the error panel.
 */
using System.Reflection;
using manager.client.Shared;
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using shared;
using templates;
namespace manager.client.Pages;

[Route("/settings")]
public class SettingsPage : ComponentBase
{

    /// <summary>
    /// Response of the last save. It is null until the first currency change, and it holds a
    /// wrapped exception when a save throws.
    /// </summary>
    private Result<Settings> answer;
    
    [Inject] IManagerRepository repository { get; set; }

    [Inject] LocalStorage storage { get; set; }

    /// <summary>
    /// Null until loadCurrencies succeeds. Until then the select has no options, not even the
    /// placeholder.
    /// </summary>
    private Dictionary<CurrencyIds, string>? currencies;
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageTemplate>(0);
        __builder.AddComponentParameter(1, "TitleText", "Настройки пользователя");
        __builder.AddAttribute(2, "Tabs", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<TabNode>(3);
            __builder2.AddComponentParameter(4, "Title", "Настройки");
            __builder2.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenElement(6, "div");
                __builder3.AddAttribute(7, "class", "row d-flex flex-fill");
                __builder3.OpenElement(8, "div");
                __builder3.AddAttribute(9, "class", "col-sm-6");
                __builder3.OpenElement(10, "div");
                __builder3.AddAttribute(11, "class", "card");
                __builder3.OpenElement(12, "div");
                __builder3.AddAttribute(13, "class", "card-body");
                __builder3.OpenElement(14, "div");
                __builder3.AddAttribute(15, "class", "my-3");
                __builder3.AddMarkupContent(16, "\n                                Версия: ");
                // Informational version of the executing assembly; nothing is rendered when that
                // attribute is absent.
                __builder3.AddContent(17, version);
                __builder3.CloseElement();
                // Shows the loading indicator until storage holds the settings.
                if ((storage?.Settings==null))
                {
                    __builder3.OpenComponent<Loading>(18);
                    __builder3.CloseComponent();
                }
                else
                {
                    __builder3.OpenElement(19, "div");
                    __builder3.AddAttribute(20, "class", "input-group mb-3 no-gutters");
                    __builder3.AddMarkupContent(21, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Валюта отображения стоимости</span></div>\n                                    ");
                    __builder3.OpenElement(22, "select");
                    __builder3.AddAttribute(23, "class", "form-control col-sm");
                    // This value attribute, the onchange binder and SetUpdatesAttributeName
                    // together make a two-way binding. The select shows displayCurrency, and a
                    // change is written back through its setter.
                    __builder3.AddAttribute(24, "value", BindConverter.FormatValue(displayCurrency));
                    __builder3.AddAttribute(25, "onchange", EventCallback.Factory.CreateBinder(this, __value => displayCurrency = __value, displayCurrency));
                    __builder3.SetUpdatesAttributeName("value");
                    if (currencies != null)
                    {
                        __builder3.OpenElement(26, "option");
                        // default(CurrencyIds) equals the getter's fallback of 0, so this
                        // placeholder is the option shown when no display currency is stored.
                        __builder3.AddAttribute(27, "value", default(CurrencyIds));
                        __builder3.AddMarkupContent(28, "Не выбрана");
                        __builder3.CloseElement();
                        foreach(var cur in currencies)
                        {
                        
                        __builder3.OpenElement(29, "option");
                        __builder3.AddAttribute(30, "value", cur.Key);
                        // Also marks the option whose key equals the current value as selected.
                        __builder3.AddAttribute(31, "selected", cur.Key==displayCurrency);
                        __builder3.AddContent(32, cur.Value);
                        __builder3.CloseElement();
                        
                    }}
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                }
                // The frame is rendered whether or not the settings have loaded.
                __builder3.AddMarkupContent(33, "<iframe src=\"/manage/index\" width=\"100%\" height=\"700\" style=\"border: 0px none;\"></iframe>");
                __builder3.CloseElement();
                __builder3.CloseElement();
                __builder3.CloseElement();
                __builder3.AddMarkupContent(34, "\n                ");
                __builder3.OpenElement(35, "div");
                __builder3.AddAttribute(36, "class", "col-sm-6");
                __builder3.OpenComponent<ErrorResultMessage>(37);
                // The panel is given answer, so it reflects the outcome of the latest save.
                __builder3.AddComponentParameter(38, "Response", answer);
                __builder3.AddComponentParameter(39, "Css", "mb-3");
                __builder3.CloseComponent();
                __builder3.CloseElement();
                __builder3.CloseElement();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(40, "\n        ");
            __builder2.OpenComponent<TabNode>(41);
            __builder2.AddComponentParameter(42, "Title", "Список");
            __builder2.AddAttribute(43, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenElement(44, "table");
                __builder3.AddAttribute(45, "id", "tableSettings");
                __builder3.AddAttribute(46, "class", "table table-striped table-bordered small");
                __builder3.AddAttribute(47, "style", "width:100%");
                __builder3.AddMarkupContent(48, "<thead><tr><th>ID</th>\n                        <th>Число</th>\n                        <th>Целое</th>\n                        <th>Строка</th>\n                        <th>Время</th></tr></thead>\n                ");
                __builder3.OpenElement(49, "tbody");
                // Also false for an empty dictionary, so having no settings shows the loading row
                // rather than an empty table.
                if ((storage?.Settings?.Settings?.Count>0))
                {
                    // Striping counter: the first row is "odd", the second "even".
                    int i = 1;
                    foreach(var set in storage.Settings.Settings.Values)
                    {
                        __builder3.OpenElement(50, "tr");
                        __builder3.AddAttribute(51, "role", "row");
                        __builder3.AddAttribute(52, "class", i%2==0 ? "even" : "odd");
                        __builder3.OpenElement(53, "td");
                        __builder3.AddContent(54, set.ID);
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(55, "\n                                ");
                        __builder3.OpenElement(56, "td");
                        __builder3.AddContent(57, set.DecimalValue);
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(58, "\n                                ");
                        __builder3.OpenElement(59, "td");
                        __builder3.AddContent(60, set.IntValue);
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(61, "\n                                ");
                        __builder3.OpenElement(62, "td");
                        __builder3.AddContent(63, set.StringValue);
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(64, "\n                                ");
                        __builder3.OpenElement(65, "td");
                        __builder3.AddContent(66, set.TimeValue);
                        __builder3.CloseElement();
                        __builder3.CloseElement();
                        i++;
                    }
                    
                }
                else
                {
                    __builder3.OpenElement(67, "tr");
                    __builder3.OpenElement(68, "td");
                    // Spans all five header columns.
                    __builder3.AddAttribute(69, "colspan", "5");
                    __builder3.OpenComponent<Loading>(70);
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                }
                __builder3.CloseElement();
                __builder3.CloseElement();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    private CurrencyIds displayCurrency
    {
        // Falls back to 0 when the settings, their DisplayBaseCurrency entry or its ID is missing.
        get => storage?.Settings?.DisplayBaseCurrency?.ID??0;
        // The bound select calls it on every change; the save runs on and re-renders when done.
        set => _ = setDisplayCurrency(value);
    }

    private String? version
    {
        get
        {
            // Read on every render. It returns null when the assembly has no informational version
            // attribute.
            var asm = Assembly.GetExecutingAssembly();
            if (asm == null) return null;
            var attr = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            return attr?.InformationalVersion;
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // The first render happens before this finishes, so the select starts with no options.
        await loadCurrencies();
    }

    protected async Task setDisplayCurrency(CurrencyIds currency)
    {
        try
        {
            // Assumes the "DisplayBaseCurrency" key already exists in the loaded settings; a
            // missing key throws and is shown in the error panel.
            var set = storage.Settings.Settings["DisplayBaseCurrency"];
            // Changes the cached setting object in place before sending it. The full settings are
            // reloaded only when the save succeeds.
            set.IntValue = (int)currency;
            answer = await storage.SetSetting(set);
            if (answer.Code == 0)
            {
                // Reloads the settings so the displayCurrency getter reads the value that was just
                // saved.
                await storage.UpdateSettings();
                
            }
            // Re-renders in both cases, so the error panel also shows a non-zero code.
            StateHasChanged();
        }
        catch (Exception e)
        {
           Console.WriteLine(e.Message);
           // Wraps the exception in a result so the error panel shows it the same way as a failed
           // response.
           answer = new Result<Settings>(e);
           StateHasChanged();
        }
    }

    protected async Task loadCurrencies()
    {
        try
        {
            // Failures are only logged, and currencies stays null.
            currencies = await repository.GetCurrencyList(true);
            StateHasChanged();
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }
}
