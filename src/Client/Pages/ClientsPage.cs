/*
 * Lists clients in a DevExpress grid that pages and filters through a GridDevExtremeDataSource
 * pointed at the api/Clients/Query endpoint. OnInitializedAsync first reads the signed-in user and
 * then creates that source; until then the tab shows a loading note. Clicking a row navigates to
 * that client's page by its ID, and the refresh button reloads the grid through the captured
 * reference. A second tab with the user-roles view is added only for managers and administrators.
 */
using shared;
using DevExpress.Blazor;
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;
using templates;

namespace manager.client.Pages;
[Route("/clients")]
public class ClientsPage : ComponentBase, IDisposable {
    [Inject]
    IManagerRepository repository { get; set; }
    [Inject]
    shared.HttpApiClient api { get; set; }
    [Inject]
    LocalStorage storage { get; set; }


    /// <summary>
    /// Typed as object because it goes straight to the grid's Data parameter. It is null until
    /// OnInitializedAsync creates the source, and the null check in BuildRenderTree shows the
    /// loading text until then.
    /// </summary>
    object lines;
    /// <summary>
    /// Assigned by the reference capture when the DxGrid renders; refresh uses it to make the grid
    /// request its data again.
    /// </summary>
    DxGrid grid;
    bool loglineVisible = false;
    QueryClient opened = null;
    /// <summary>
    /// Bridges the grid's object-typed SelectedDataItem to the QueryClient field. The setter uses
    /// an as cast, so any value that is not a QueryClient, including null, clears the selection.
    /// </summary>
    private object Opened {
        get {
            return opened;
        }
        set {
            opened = value as shared.QueryClient;
        }
    }




    protected async override Task OnInitializedAsync() {
        // Opened directly, the page comes up before the sign-in state and roles are read.
        await storage.ReadUser();
        // The endpoint URI is built by plain string concatenation, so BaseUrl needs a trailing
        // slash for api/Clients/Query to be appended as a path. Because this runs after ReadUser,
        // the grid appears only once the user has been read.
        lines = new GridDevExtremeDataSource<QueryClient>(api.Http, new Uri(api.BaseUrl + "api/Clients/Query"));
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Reads the ID field of the clicked row by its visible index and asks the repository to
    /// navigate to client/{id}, the route that ClientPage serves.
    /// </summary>
    void showLine(GridRowClickEventArgs e) {
        var id = e.Grid.GetRowValue(e.VisibleIndex, "ID");
        repository.Go($"client/{id}");
    }

    public void Dispose() {
    }

    /// <summary>
    /// Makes the grid request its data again from the data source assigned to lines.
    /// </summary>
    void refresh() {
        grid.Reload();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<PageTemplate>(0);
        builder.AddAttribute(1, "TitleText", @"Клиенты");
        builder.AddAttribute(2, "Actions", (RenderFragment)((builder2) => {
            builder2.OpenElement(3, "button");
            builder2.AddAttribute(4, "class", "btn btn-primary");
            builder2.AddAttribute(5, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, refresh));
            builder2.AddMarkupContent(6, "Обновить");
            builder2.CloseElement();
        }));
        builder.AddAttribute(7, "Tabs", (RenderFragment)((builder2) => {
            builder2.OpenComponent<TabNode>(8);
            builder2.AddComponentParameter(9, "Title", "Клиенты");
            builder2.AddAttribute(10, "ChildContent", (RenderFragment)((builder3) => {
                if(lines == null) {
                    builder3.AddMarkupContent(11, @"<p><em>Loading...</em></p>");
                } else {
                    builder3.OpenComponent<DxGrid>(12);
                    builder3.AddComponentParameter(13, "Data", lines);
                    builder3.AddComponentParameter(14, "PagerPosition", GridPagerPosition.Bottom);
                    builder3.AddComponentParameter(15, "AllowSelectRowByClick", true);
                    builder3.AddComponentParameter(16, "RowClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<DevExpress.Blazor.GridRowClickEventArgs>(this, showLine));
                    // The default page size of 20 is one of the selector items, so the selector
                    // starts on a listed value.
                    builder3.AddComponentParameter(17, "PageSize", 20);
                    builder3.AddComponentParameter(18, "PageSizeSelectorVisible", true);
                    builder3.AddComponentParameter(19, "PageSizeSelectorItems", new List<int> { 15, 20, 50, 100, 200 });
                    builder3.AddComponentParameter(20, "ShowFilterRow", true);
                    // Selection flows both ways through Opened, whose setter keeps only
                    // QueryClient values.
                    builder3.AddComponentParameter(21, "SelectedDataItem", Opened);
                    builder3.AddComponentParameter(22, "SelectedDataItemChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<object>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Opened = __value, Opened)));
                    builder3.AddAttribute(23, "Columns", (RenderFragment)((builder4) => {
                        builder4.OpenComponent<DxGridDataColumn>(24);
                        builder4.AddComponentParameter(25, "Caption", "ID");
                        builder4.AddComponentParameter(26, "FieldName", "ID");
                        builder4.CloseComponent();
                        builder4.AddMarkupContent(27, "\n                        ");
                        builder4.OpenComponent<DxGridDataColumn>(28);
                        builder4.AddComponentParameter(29, "Caption", "Имя");
                        builder4.AddComponentParameter(30, "FieldName", "Name");
                        // Text columns filter by substring match; the ID and Created columns use
                        // the grid's default filter operator.
                        builder4.AddComponentParameter(31, "FilterRowOperatorType", GridFilterRowOperatorType.Contains);
                        builder4.CloseComponent();
                        builder4.AddMarkupContent(32, "\n                        ");
                        builder4.OpenComponent<DxGridDataColumn>(33);
                        builder4.AddComponentParameter(34, "Caption", "Пользователь");
                        builder4.AddComponentParameter(35, "FieldName", "UserName");
                        builder4.AddComponentParameter(36, "FilterRowOperatorType", GridFilterRowOperatorType.Contains);
                        builder4.CloseComponent();
                        builder4.AddMarkupContent(37, "\n                        ");
                        builder4.OpenComponent<DxGridDataColumn>(38);
                        builder4.AddComponentParameter(39, "Caption", "Почта");
                        builder4.AddComponentParameter(40, "FieldName", "Email");
                        builder4.AddComponentParameter(41, "FilterRowOperatorType", GridFilterRowOperatorType.Contains);
                        builder4.CloseComponent();
                        builder4.AddMarkupContent(42, "\n                        ");
                        builder4.OpenComponent<DxGridDataColumn>(43);
                        builder4.AddComponentParameter(44, "Caption", "Создан");
                        builder4.AddComponentParameter(45, "FieldName", "Created");
                        builder4.AddComponentParameter(46, "Width", "12em");
                        builder4.AddAttribute(47, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)((context) => {
                            return (builder5) => {
                                // The cast assumes the Created value arrives as a DateTime;
                                // XDateTime.View produces the displayed text.
                                builder5.AddContent(48, XDateTime.View((DateTime)context.Value));
                            };
                        }));
                        builder4.CloseComponent();
                        builder4.AddMarkupContent(49, "\n                        ");
                        builder4.OpenComponent<DxGridDataColumn>(50);
                        builder4.AddComponentParameter(51, "Caption", "Рефка");
                        builder4.AddComponentParameter(52, "FieldName", "ReferralName");
                        builder4.AddComponentParameter(53, "FilterRowOperatorType", GridFilterRowOperatorType.Contains);
                        builder4.CloseComponent();
                    }));
                    builder3.AddComponentReferenceCapture(54, (__value) => grid = (DxGrid)__value);
                    builder3.CloseComponent();
                }
            }));
            builder2.CloseComponent();
            // Role membership comes from the settings filled by ReadUser. ComponentBase renders
            // again when OnInitializedAsync completes, so the tab appears after the user is read
            // even if an earlier render left it out.
            if(storage.Settings.Roles.Contains("Managers") ||
               storage.Settings.Roles.Contains("Administrators")) {
                builder2.OpenComponent<TabNode>(55);
                builder2.AddComponentParameter(56, "Title", "Пользователи");
                builder2.AddAttribute(57, "ChildContent", (RenderFragment)((builder3) => {
                    builder3.OpenElement(58, "div");
                    builder3.AddAttribute(59, "class", "w-100");
                    builder3.OpenComponent<manager.client.Shared.UserRolesView>(60);
                    builder3.CloseComponent();
                    builder3.CloseElement();
                }));
                builder2.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }
}
