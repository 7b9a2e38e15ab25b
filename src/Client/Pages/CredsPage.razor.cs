/*
 * A Blazor page at /creds that lists payment-system credential records in a DevExpress grid and
 * edits them in a form inside the grid. OnInitializedAsync creates the grid's remote data source
 * for api/accounts/creds, lists every CredTypes value and loads the payment systems from the
 * repository. Until the data source exists, the page shows a loading note instead of the grid.
 * Saving and deleting both go through update, which sends the record to repository.SetCreds, keeps
 * the returned Result for the edit form, reloads the captured grid and re-renders.
 */
using System.Linq.Expressions;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using manager.client.Shared;
using manager.client.Templates;
using shared;
using templates;

namespace manager.client.Pages;

[Route("/creds")]
public class CredsPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Null until OnInitializedAsync assigns it; renderContent treats null as "still loading".
    /// </summary>
    GridDevExtremeDataSource<PaySysCreds> lines;
    /// <summary>
    /// Set by the reference capture in renderContent; update calls Reload on it, so the grid must
    /// have rendered before any save or delete.
    /// </summary>
    private DxGrid grid;
    /// <summary>
    /// Result of the most recent SetCreds call, shown by the ResultView under the edit form.
    /// </summary>
    Result result;

    [Inject]
    private HttpApiClient api { get; set; }

    [Inject]
    private LocalStorage storage { get; set; }

    [Inject]
    private IManagerRepository repository { get; set; }

    /// <summary>
    /// PageTemplate receives renderContent as its Content fragment, so the grid part is rebuilt on
    /// every render of this page.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTemplate>(0);
        builder.AddComponentParameter(1, "TitleText", "Учетные записи");
        builder.AddAttribute(2, "Content", (RenderFragment)renderContent);
        builder.CloseComponent();
    }

    private void renderContent(RenderTreeBuilder builder)
    {
        // lines is assigned only after base.OnInitializedAsync is awaited, so an early render can
        // reach this branch.
        if (lines == null)
        {
            builder.AddMarkupContent(3, "<p><em>Loading...</em></p>");
            return;
        }

        builder.OpenComponent<DxGrid>(4);
        builder.AddComponentParameter(5, "Data", lines);
        builder.AddComponentParameter(6, "PagerPosition", GridPagerPosition.Top);
        builder.AddComponentParameter(7, "EditModelSaving", EventCallback.Factory.Create<GridEditModelSavingEventArgs>(this, save));
        builder.AddComponentParameter(8, "KeyFieldName", "ID");
        builder.AddComponentParameter(9, "DataItemDeleting", EventCallback.Factory.Create<GridDataItemDeletingEventArgs>(this, delete));
        builder.AddComponentParameter(10, "PageSize", 20);
        builder.AddComponentParameter(11, "PageSizeSelectorVisible", true);
        builder.AddComponentParameter(12, "CustomizeEditModel", EventCallback.Factory.Create<GridCustomizeEditModelEventArgs>(this, customizeEditModel));
        builder.AddComponentParameter(13, "PageSizeSelectorItems", new List<int> { 15, 20, 50, 100, 200 });
        builder.AddComponentParameter(14, "ShowFilterRow", true);
        builder.AddAttribute(15, "Columns", (RenderFragment)renderColumns);
        // The template casts the grid's EditModel to PaySysCreds; for new rows customizeEditModel
        // has already set its defaults.
        builder.AddAttribute(42, "EditFormTemplate", (RenderFragment<GridEditFormTemplateContext>)(editFormContext =>
            b => renderEditForm(b, (PaySysCreds)editFormContext.EditModel)));
        builder.AddComponentReferenceCapture(124, value => grid = (DxGrid)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// The grid binds columns by field name, so each second argument must match a PaySysCreds
    /// property name exactly.
    /// </summary>
    private void renderColumns(RenderTreeBuilder builder)
    {
        addColumn(builder, "ID", "ID");
        addColumn(builder, "Название", "Name");
        addColumn(builder, "Платежка", "PaySystemID");
        addColumn(builder, "Тип", "CredType");
        addColumn(builder, "Телефон", "Phone");
        addColumn(builder, "Email", "Email");

        // The command column holds the grid's built-in row command buttons.
        builder.OpenComponent<DxGridCommandColumn>(40);
        builder.AddComponentParameter(41, "Width", "200px");
        builder.CloseComponent();
    }

    private static void addColumn(RenderTreeBuilder builder, string caption, string fieldName)
    {
        builder.OpenComponent<DxGridDataColumn>(16);
        builder.AddComponentParameter(17, "Caption", caption);
        builder.AddComponentParameter(18, "FieldName", fieldName);
        builder.CloseComponent();
    }

    /// <summary>
    /// Every input gets its current value, a callback that writes the change back into model, and
    /// an expression naming the bound property.
    /// </summary>
    private void renderEditForm(RenderTreeBuilder builder, PaySysCreds model)
    {
        builder.OpenComponent<DxFormLayout>(43);
        builder.AddAttribute(44, "ChildContent", (RenderFragment)(b =>
        {
            addTextItem(b, "Наименование", model.Name, v => model.Name = v, () => model.Name);

            addItem(b, "Тип", c =>
            {
                c.OpenComponent<DxComboBox<CredTypes, CredTypes>>(58);
                // credTypes is filled in OnInitializedAsync from the enum's values.
                c.AddComponentParameter(59, "Data", credTypes);
                c.AddComponentParameter(60, "Value", model.CredType);
                c.AddComponentParameter(61, "ValueChanged", EventCallback.Factory.Create<CredTypes>(this, v => model.CredType = v));
                c.AddComponentParameter(62, "ValueExpression", (Expression<Func<CredTypes>>)(() => model.CredType));
                c.CloseComponent();
            });

            addItem(b, "Платежка", c =>
            {
                // Items are PaySysInfo objects; the selected value is their ID field, typed as
                // PaySystemIds, and the visible text is their Name.
                c.OpenComponent<DxComboBox<PaySysInfo, PaySystemIds>>(68);
                // systems stays null if GetPaySystems did not succeed, leaving this list without
                // items.
                c.AddComponentParameter(69, "Data", systems);
                c.AddComponentParameter(70, "ValueFieldName", "ID");
                c.AddComponentParameter(71, "TextFieldName", "Name");
                c.AddComponentParameter(72, "Value", model.PaySystemID);
                c.AddComponentParameter(73, "ValueChanged", EventCallback.Factory.Create<PaySystemIds>(this, v => model.PaySystemID = v));
                c.AddComponentParameter(74, "ValueExpression", (Expression<Func<PaySystemIds>>)(() => model.PaySystemID));
                c.CloseComponent();
            });

            addTextItem(b, "Логин", model.Login, v => model.Login = v, () => model.Login);
            addTextItem(b, "Пароль", model.Password, v => model.Password = v, () => model.Password);
            addTextItem(b, "Токен", model.Token, v => model.Token = v, () => model.Token);
            addTextItem(b, "Телефон", model.Phone, v => model.Phone = v, () => model.Phone);
            addTextItem(b, "Email", model.Email, v => model.Email = v, () => model.Email);
        }));
        builder.CloseComponent();

        builder.OpenComponent<ResultView>(121);
        builder.AddComponentParameter(122, "CssClass", "mt-3");
        builder.AddComponentParameter(123, "Result", result);
        builder.CloseComponent();
    }

    private static void addItem(RenderTreeBuilder builder, string caption, RenderFragment content)
    {
        builder.OpenComponent<DxFormLayoutItem>(45);
        builder.AddComponentParameter(46, "Caption", caption);
        builder.AddComponentParameter(47, "ColSpanSm", 6);
        // The layout item's context argument is ignored; the same content fragment is returned for
        // any context.
        builder.AddAttribute(48, "ChildContent", (RenderFragment<object>)(context => content));
        builder.CloseComponent();
    }

    /// <summary>
    /// setText is wrapped into an EventCallback bound to this component, so typing updates the
    /// model and triggers a re-render.
    /// </summary>
    private void addTextItem(RenderTreeBuilder builder, string caption, string text, Action<string> setText, Expression<Func<string>> textExpression)
    {
        addItem(builder, caption, b =>
        {
            b.OpenComponent<DxTextBox>(49);
            b.AddComponentParameter(50, "Text", text);
            b.AddComponentParameter(51, "TextChanged", EventCallback.Factory.Create<string>(this, setText));
            b.AddComponentParameter(52, "TextExpression", textExpression);
            b.CloseComponent();
        });
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // The address is built by string concatenation, so BaseUrl has to end with a path
        // separator for the route to join correctly.
        lines = new GridDevExtremeDataSource<PaySysCreds>(api.Http, new Uri(api.BaseUrl + $"api/accounts/creds"));


        // Lists the CredTypes values in declaration order for the type combo box.
        credTypes = Enum.GetValues(typeof(CredTypes)).Cast<CredTypes>().ToList();

        var res = await repository.GetPaySystems();
        if (res.Success)
        {
            systems = res.Value;
        }
    }

    public void Dispose()
    {

    }

    private void save(GridEditModelSavingEventArgs e)
    {
        var line = (PaySysCreds)e.EditModel;
        update(line);
    }

    /// <summary>
    /// Deletion is a soft delete: the row is flagged Deleted and sent through the same SetCreds
    /// path as an edit.
    /// </summary>
    private void delete(GridDataItemDeletingEventArgs e)
    {
        var line = (PaySysCreds)e.DataItem;
        line.Deleted = true;
        update(line);
    }

    List<CredTypes> credTypes;
    List<PaySysInfo> systems;

    /// <summary>
    /// The steps run in order: store the server result, reload the grid from its remote source,
    /// then queue a re-render so ResultView shows the new result.
    /// </summary>
    async Task update(PaySysCreds model)
    {
        result = await repository.SetCreds(model);
        grid.Reload();
        await this.InvokeAsync(this.StateHasChanged);
    }

    protected void customizeEditModel(GridCustomizeEditModelEventArgs e)
    {
        // Only new rows get a default type; edits of existing rows keep their stored CredType.
        if (!e.IsNew) return;
        var model = (PaySysCreds)e.EditModel;
        model.CredType = CredTypes.Лозунг;
    }
}
