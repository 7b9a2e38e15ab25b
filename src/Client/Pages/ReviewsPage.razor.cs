/*
 * Provides an admin page that lists customer reviews in a paged, sortable table and edits the
 * selected review in a panel beside it. Both a periodic refresher started at initialization and
 * the table's own settings changes call refresh, which loads one page from the repository into the
 * table once the table reference has been captured during rendering. Clicking a row stores that
 * review in selected, which the editor renders and binds to. Saving and the row checkbox both send
 * a review through update, while delete runs only from the confirmation popup. The answer field
 * keeps the last update or delete result so the editor can show it.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using manager.client.Shared;
using manager.client.Templates;
using shared;
using shared.PFST;
using templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using DevExpress.Blazor;
using QueryDesignerCore;

namespace manager.client.Pages
{
    [Route("/reviews")]
    [Route("/reviews/{id}")]
    public class ReviewsPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// Route segment from /reviews/{id}; it is read only in OnInitialized, so a later change to
        /// it on the same component instance does not refilter the table.
        /// </summary>
        [Parameter] public string? id { get; set; }
        [Inject] private IManagerRepository repository { get; set; }

        /// <summary>
        /// Kept so Dispose can release the periodic refresh when the page goes away.
        /// </summary>
        private PageRefresh refresher;
        /// <summary>
        /// Assigned by the component reference capture in renderContent, so it is null until the
        /// first render has completed.
        /// </summary>
        private TableTemplate<Review> table { get; set; }
        /// <summary>
        /// Review shown in the editor, where null hides the editor. After a row click this is the
        /// table's own row object, so editor edits change that row in place until the next refresh
        /// replaces the rows.
        /// </summary>
        private Review? selected { get; set; }

        /// <summary>
        /// Result of the last update or delete, handed to ErrorResultMessage in the editor.
        /// </summary>
        private Result<Review> answer;

        public void Dispose()
        {
            refresher?.Dispose();
        }

        protected override void OnInitialized()
        {
            // For /reviews/42 this builds an ID equals 42 filter and sets reviewId to 42. For
            // /reviews/abc, or no id, TryParse fails, reviewId stays 0 and no filter is built.
            if ( int.TryParse(id, out reviewId) )
            {
                treeFilter = new TreeFilter()
                {
                    Field = "ID",
                    FilterType = WhereFilterType.Equal,
                    Value = reviewId
                };
            }

            // The returned handle is stored so Dispose can stop calls to refresh.
            refresher = PageRefresh.Run( refresh, 3000 );
        }


        /// <summary>
        /// Any value above zero turns the ID filter on in refresh. Zero or a negative parse result
        /// lists every review.
        /// </summary>
        int reviewId;

        public async Task refresh()
        {
            try
            {
                // Early calls from the refresher can arrive before the table exists; they do
                // nothing.
                if ( table == null )
                    return;

                // The filter is written into the table settings on every call, so it is set again
                // even after the table replaces or edits its settings.
                if ( reviewId > 0 )
                    table.Settings.TreeFilter = treeFilter;
                else
                    table.Settings.TreeFilter = null;

                // This local shadows the answer field, so polling never overwrites the update or
                // delete result shown in the editor.
                var answer = await repository.GetReviews( table.Settings );
                // A nonzero code keeps the previously loaded rows and shows no message.
                if ( answer.Code == 0 )
                {
                    table.Table = answer.Value;
                    StateHasChanged();
                }
            }
            catch ( Exception e )
            {
                // The exception is logged and swallowed, so the caller never sees it.
                Console.WriteLine( "Table refresh error " + e.Message + e.StackTrace );
            }
        }

        private async Task onSelect( Review review )
        {
            selected = review;
            StateHasChanged();
        }

        /// <summary>
        /// Maps the nullable moderation flag to a plain bool for the editor checkbox. It reads
        /// false when nothing is selected or the flag is null, and setting it with nothing selected
        /// is ignored.
        /// </summary>
        private bool passed
        {
            get => selected?.PassModeration == true;
            set
            {
                if ( selected != null )
                    selected.PassModeration = value;
            }
        }

        private async Task moderate( Review review )
        {
            // A null flag counts as false, so the transitions are null to true, true to false and
            // false to true.
            review.PassModeration = !review.PassModeration.GetValueOrDefault();

            // The returned review is not used here; the row already holds the toggled value, and
            // the next refresh reloads it.
            await update( review );
        }

        private async Task create()
        {
            // The new review has ID 0, which keeps the editor's delete button disabled until a
            // save returns a stored copy.
            selected = new Review() { Stars = 5 };
            StateHasChanged();
        }

        QueryDesignerCore.TreeFilter treeFilter { get; set; }

        /// <summary>
        /// Drives the DxPopup's Visible parameter and is written back through its VisibleChanged
        /// callback.
        /// </summary>
        bool delConfirmVisible { get; set; } = false;

        private async Task delete()
        {
            try
            {
                // The popup is hidden before the await, so it closes even if the call fails.
                delConfirmVisible = false;

                // Clears the previous result so a thrown exception leaves no stale message. In
                // that case answer stays null.
                answer = null;

                answer = await repository.ReviewDelete( selected.ID );
                // Code 0 clears selected, which removes the editor. Any other code keeps the
                // editor open, and answer carries the result to ErrorResultMessage. The table row
                // stays until the next refresh.
                if ( answer.Code == 0 )
                {
                    Console.WriteLine( $"Delete error {answer.Code} {answer.Description}" );
                    selected = null;
                }
            }
            catch ( Exception e )
            {
                Console.WriteLine( "Delete error " + e.Message + e.StackTrace );
            }

            StateHasChanged();
        }

        private async Task save()
        {
            // Replaces selected with the repository's copy on success. On failure it keeps the
            // same object, so unsaved edits are not lost.
            selected = await update( selected );
            StateHasChanged();
        }

        private async Task<Review> update( Review review )
        {
            try
            {
                answer = null;

                // The address is cleared on the passed object itself, so the change is also
                // visible in the table row it came from.
                review.ClientAddress = null;
                answer = await repository.ReviewUpdate( review );
                if ( answer.Code == 0 )
                {
                    // On success, the server's copy is returned.
                    return answer.Value;
                }
            }
            catch ( Exception e )
            {
                Console.WriteLine( "Save error " + e.Message + e.StackTrace );
            }
            // Reached on a nonzero code or an exception; in both cases the caller gets back the
            // object it passed in.
            return review;
        }

        /// <summary>
        /// The render tree is built by hand. Its sequence numbers are literals that stay unique
        /// across all the fragments below, because Blazor diffs by sequence number; reusing one, or
        /// computing them at runtime, breaks matching between renders.
        /// </summary>
        protected override void BuildRenderTree( RenderTreeBuilder builder )
        {
            builder.OpenComponent<PageTemplate>( 0 );
            builder.AddComponentParameter( 1, "TitleText", "Отзывы клиентов" );
            builder.AddAttribute( 2, "Content", (RenderFragment)renderContent );
            builder.CloseComponent();

            // The confirmation popup sits outside the page template, so it is always in the tree
            // and only its visibility changes.
            builder.OpenComponent<DxPopup>( 168 );
            builder.AddComponentParameter( 169, "HeaderText", "Удаление отзыва" );
            builder.AddComponentParameter( 170, "CssClass", "big-popup h-85" );
            builder.AddComponentParameter( 171, "ShowFooter", true );
            builder.AddComponentParameter( 172, "Visible", delConfirmVisible );
            builder.AddComponentParameter( 173, "VisibleChanged", EventCallback.Factory.Create<bool>( this, ( bool value ) => { delConfirmVisible = value; } ) );
            builder.AddAttribute( 174, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)renderDeleteBody );
            builder.AddAttribute( 185, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)renderDeleteFooter );
            builder.CloseComponent();
        }

        private void renderContent( RenderTreeBuilder builder )
        {
            builder.OpenElement( 3, "div" );
            builder.AddAttribute( 4, "class", "row d-flex flex-fill" );

            builder.OpenElement( 5, "div" );
            builder.AddAttribute( 6, "class", "col-sm-6" );
            // A paged table where each review takes two rows. Head, EmptyLine, Line and Actions
            // are supplied by the fragment methods below.
            builder.OpenComponent<TableTemplate<Review>>( 7 );
            builder.AddComponentParameter( 8, "Class", "small" );
            builder.AddComponentParameter( 9, "Id", "ReviewsTable" );
            // Any paging, sorting or filter change in the table reloads data through the same
            // refresh used by the timer.
            builder.AddComponentParameter( 10, "SettingsChanged", new Func<Task>( refresh ) );
            builder.AddComponentParameter( 11, "Paged", true );
            builder.AddComponentParameter( 12, "PageSizes", "5,10,20" );
            builder.AddComponentParameter( 13, "PageFrameSize", 5 );
            builder.AddAttribute( 14, "Head", (RenderFragment)renderHead );
            builder.AddAttribute( 49, "EmptyLine", (RenderFragment)renderEmptyLine );
            builder.AddAttribute( 53, "Line", (RenderFragment<Review>)renderLine );
            builder.AddAttribute( 83, "Actions", (RenderFragment)renderActions );
            // This is the only place that sets table, and refresh depends on it.
            builder.AddComponentReferenceCapture( 88, value => table = (TableTemplate<Review>)value );
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement( 90, "div" );
            builder.AddAttribute( 91, "class", "col-sm-6 d-flex pb-3" );
            builder.OpenElement( 92, "div" );
            builder.AddAttribute( 93, "class", "card d-flex flex-fill" );
            builder.OpenElement( 94, "div" );
            builder.AddAttribute( 95, "class", "card-body d-flex flex-column" );
            // The right-hand card stays empty until a row is clicked or Create is pressed.
            if ( selected != null )
                renderEditor( builder );
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Builds two header rows. Stamp spans one row and the other three columns span two, so the
        /// second row's single Содержание cell sits under Stamp. This matches the two rows that
        /// renderLine writes for each review.
        /// </summary>
        private void renderHead( RenderTreeBuilder builder )
        {
            builder.OpenElement( 15, "tr" );

            builder.OpenComponent<ColumnTemplate>( 16 );
            builder.AddComponentParameter( 17, "Name", "Stamp" );
            builder.AddComponentParameter( 18, "Header", "Время" );
            builder.AddComponentParameter( 19, "Ordering", true );
            builder.AddComponentParameter( 20, "Direction", OrderDirection.Desc );
            builder.CloseComponent();

            builder.OpenComponent<ColumnTemplate>( 22 );
            builder.AddComponentParameter( 23, "RowSpan", "2" );
            builder.AddComponentParameter( 24, "Name", "PassModeration" );
            builder.AddComponentParameter( 25, "Header", "V" );
            builder.AddComponentParameter( 26, "Ordering", true );
            builder.AddComponentParameter( 27, "Filtering", true );
            builder.AddComponentParameter( 28, "FilterType", FilterTypes.Bool );
            builder.CloseComponent();

            builder.OpenComponent<ColumnTemplate>( 30 );
            builder.AddComponentParameter( 31, "RowSpan", "2" );
            builder.AddComponentParameter( 32, "Name", "Client" );
            builder.AddComponentParameter( 33, "Header", "Клиент" );
            builder.AddComponentParameter( 34, "Ordering", true );
            builder.AddComponentParameter( 35, "Filtering", true );
            builder.AddComponentParameter( 36, "FilterType", FilterTypes.Link );
            builder.AddComponentParameter( 37, "FilterColumnLink", "ClientID" );
            builder.AddComponentParameter( 38, "FilterFieldName", "Name" );
            builder.AddComponentParameter( 39, "FilterFieldValue", "ID" );
            builder.CloseComponent();

            builder.OpenComponent<ColumnTemplate>( 41 );
            builder.AddComponentParameter( 42, "RowSpan", "2" );
            builder.AddComponentParameter( 43, "Name", "Nick" );
            builder.AddComponentParameter( 44, "Header", "Имя" );
            builder.AddComponentParameter( 45, "Filtering", true );
            builder.AddComponentParameter( 46, "FilterType", FilterTypes.String );
            builder.CloseComponent();

            builder.CloseElement();
            builder.AddMarkupContent( 48, "<tr><th>Содержание</th></tr>" );
        }

        /// <summary>
        /// A single cell spanning all four columns, showing the Loading component.
        /// </summary>
        private void renderEmptyLine( RenderTreeBuilder builder )
        {
            builder.OpenElement( 50, "td" );
            builder.AddAttribute( 51, "colspan", "4" );
            builder.OpenComponent<Loading>( 52 );
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Writes two rows per review: the data columns, then the post text across all four
        /// columns. Clicking either row selects the review.
        /// </summary>
        private RenderFragment renderLine( Review line ) => builder =>
        {
            bool isSelected = line.ID == selected?.ID;

            builder.OpenElement( 54, "tr" );
            builder.AddAttribute( 55, "role", "row" );
            // For example, a review with a null PassModeration from client 7 gets "text-danger".
            // The same review from client 1, or any review whose flag is set, does not.
            builder.AddAttribute( 56, "class", ( isSelected ? "selected" : "" ) + " " + ( line.PassModeration == null && line.ClientID != 1 ? "text-danger" : "" ) );
            builder.AddAttribute( 57, "onclick", EventCallback.Factory.Create<MouseEventArgs>( this, () => onSelect( line ) ) );

            builder.OpenElement( 58, "td" );
            builder.AddContent( 59, XDateTime.View( line.Stamp, "dd-MM-yy HH:mm:ss" ) );
            builder.CloseElement();

            builder.OpenElement( 61, "td" );
            builder.OpenElement( 62, "input" );
            builder.AddAttribute( 63, "title", "Прошёл модерацию" );
            builder.AddAttribute( 64, "type", "checkbox" );
            builder.AddAttribute( 65, "checked", line.PassModeration.GetValueOrDefault() );
            // The event value is ignored; moderate flips the stored flag and saves at once, with
            // no need to select the row first.
            builder.AddAttribute( 66, "onchange", EventCallback.Factory.Create<ChangeEventArgs>( this, () => moderate( line ) ) );
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement( 68, "td" );
            builder.AddContent( 69, line.ClientID );
            builder.AddContent( 70, " " );
            builder.AddContent( 71, line.Client.Name );
            builder.CloseElement();

            builder.OpenElement( 73, "td" );
            builder.AddContent( 74, line.Nick );
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement( 76, "tr" );
            builder.AddAttribute( 77, "role", "row" );
            builder.AddAttribute( 78, "class", isSelected ? "selected" : "" );
            builder.AddAttribute( 79, "onclick", EventCallback.Factory.Create<MouseEventArgs>( this, () => onSelect( line ) ) );
            builder.OpenElement( 80, "td" );
            builder.AddAttribute( 81, "colspan", "4" );
            builder.AddContent( 82, line.Post );
            builder.CloseElement();
            builder.CloseElement();
        };

        private void renderActions( RenderTreeBuilder builder )
        {
            builder.OpenElement( 84, "button" );
            builder.AddAttribute( 85, "class", "btn btn-success" );
            // Opens an empty editor for a new review without touching the table.
            builder.AddAttribute( 86, "onclick", EventCallback.Factory.Create<MouseEventArgs>( this, new Func<Task>( create ) ) );
            builder.AddMarkupContent( 87, "Создать" );
            builder.CloseElement();
        }

        /// <summary>
        /// Called only when selected is not null, which is why the direct selected member accesses
        /// below do not check for null.
        /// </summary>
        private void renderEditor( RenderTreeBuilder builder )
        {
            builder.OpenElement( 96, "div" );
            builder.AddAttribute( 97, "class", "input-group mb-2 no-gutters" );
            builder.AddMarkupContent( 98, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Клиент</span></div>" );
            builder.OpenElement( 99, "div" );
            builder.AddAttribute( 100, "class", "form-control col-sm pl-2" );
            builder.AddContent( 101, selected?.Client?.ID );
            builder.AddContent( 102, " " );
            builder.AddContent( 103, selected?.Client?.Name );
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement( 105, "div" );
            builder.AddAttribute( 106, "class", "input-group mb-2 no-gutters" );
            builder.AddMarkupContent( 107, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Имя</span></div>" );
            builder.OpenElement( 108, "input" );
            builder.AddAttribute( 109, "type", "text" );
            builder.AddAttribute( 110, "class", "form-control col-sm pl-2" );
            builder.AddAttribute( 111, "placeholder", "Имя" );
            builder.AddAttribute( 112, "aria-label", "Имя" );
            builder.AddAttribute( 113, "value", BindConverter.FormatValue( selected.Nick ) );
            // CreateBinder together with SetUpdatesAttributeName is the hand-written form of
            // @bind, so the value is written back on change.
            builder.AddAttribute( 114, "onchange", EventCallback.Factory.CreateBinder( this, ( string value ) => selected.Nick = value, selected.Nick ) );
            builder.SetUpdatesAttributeName( "value" );
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement( 116, "div" );
            builder.AddAttribute( 117, "class", "input-group mb-2 no-gutters" );
            builder.AddMarkupContent( 118, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Время создания</span></div>" );
            builder.OpenComponent<DxDateEdit<DateTime>>( 119 );
            builder.AddComponentParameter( 120, "CssClass", "ml-3" );
            builder.AddComponentParameter( 121, "NullText", "Время создания" );
            builder.AddComponentParameter( 122, "DisplayFormat", "u" );
            // Date, DateChanged and DateExpression together give a two-way binding to
            // selected.Stamp. The "u" format shows the date in universal sortable form.
            builder.AddComponentParameter( 123, "Date", selected.Stamp );
            builder.AddComponentParameter( 124, "DateChanged", EventCallback.Factory.Create<DateTime>( this, ( DateTime value ) => { selected.Stamp = value; } ) );
            builder.AddComponentParameter( 125, "DateExpression", (Expression<Func<DateTime>>)( () => selected.Stamp ) );
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement( 127, "div" );
            builder.AddAttribute( 128, "class", "input-group mb-3" );
            builder.OpenElement( 129, "div" );
            builder.AddAttribute( 130, "class", "custom-control custom-checkbox form-control" );
            builder.OpenElement( 131, "input" );
            builder.AddAttribute( 132, "type", "checkbox" );
            builder.AddAttribute( 133, "class", "custom-control-input" );
            builder.AddAttribute( 134, "id", "customCheck1" );
            // Binds through passed, so a null flag shows as unchecked. Checking or unchecking only
            // changes the object until Save is pressed.
            builder.AddAttribute( 135, "checked", BindConverter.FormatValue( passed ) );
            builder.AddAttribute( 136, "onchange", EventCallback.Factory.CreateBinder( this, ( bool value ) => passed = value, passed ) );
            builder.SetUpdatesAttributeName( "checked" );
            builder.CloseElement();
            builder.AddMarkupContent( 138, "<label class=\"custom-control-label ml-2\" for=\"customCheck1\">Отзыв прошел модерацию</label>" );
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement( 140, "div" );
            builder.AddAttribute( 141, "class", "input-group mb-2 no-gutters" );
            builder.OpenElement( 142, "textarea" );
            builder.AddAttribute( 143, "rows", "8" );
            builder.AddAttribute( 144, "class", "form-control" );
            builder.AddAttribute( 145, "placeholder", "Текст отзыва" );
            builder.AddAttribute( 146, "aria-label", "" );
            builder.AddAttribute( 147, "value", BindConverter.FormatValue( selected.Post ) );
            builder.AddAttribute( 148, "onchange", EventCallback.Factory.CreateBinder( this, ( string value ) => selected.Post = value, selected.Post ) );
            builder.SetUpdatesAttributeName( "value" );
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement( 150, "div" );
            builder.AddAttribute( 151, "class", "d-flex mb-2 justify-content-right" );
            builder.OpenElement( 152, "button" );
            builder.AddAttribute( 153, "class", "btn btn-danger" );
            builder.AddAttribute( 154, "onclick", EventCallback.Factory.Create<MouseEventArgs>( this, () => { delConfirmVisible = true; } ) );
            // Opens the confirmation popup instead of deleting. It is disabled for a review whose
            // ID is 0, which has not been saved yet.
            builder.AddAttribute( 155, "disabled", selected == null || selected.ID == 0 );
            builder.AddMarkupContent( 156, "Удалить" );
            builder.CloseElement();
            builder.OpenElement( 158, "button" );
            builder.AddAttribute( 159, "class", "btn btn-success ml-2" );
            builder.AddAttribute( 160, "onclick", EventCallback.Factory.Create<MouseEventArgs>( this, () => save() ) );
            builder.AddAttribute( 161, "disabled", selected == null );
            builder.AddMarkupContent( 162, "Сохранить" );
            builder.CloseElement();
            builder.CloseElement();

            // Shows the last update or delete result, and nothing while answer is null.
            builder.OpenComponent<ErrorResultMessage>( 164 );
            builder.AddComponentParameter( 165, "Response", answer );
            builder.AddComponentParameter( 166, "Css", "mb-3" );
            builder.CloseComponent();
        }

        /// <summary>
        /// Repeats the ID, nick and text of the selected review so the user can confirm the
        /// deletion.
        /// </summary>
        private RenderFragment renderDeleteBody( IPopupElementInfo popupContext ) => builder =>
        {
            builder.OpenElement( 175, "p" );
            builder.AddMarkupContent( 176, "Вы действительно хотите удалить отзвы " );
            builder.AddContent( 177, selected?.ID );
            builder.AddContent( 178, " ?" );
            builder.CloseElement();

            builder.OpenElement( 180, "p" );
            builder.AddContent( 181, selected?.Nick );
            builder.CloseElement();

            builder.OpenElement( 183, "p" );
            builder.AddContent( 184, selected?.Post );
            builder.CloseElement();
        };

        private RenderFragment renderDeleteFooter( IPopupElementInfo popupContext ) => builder =>
        {
            builder.OpenElement( 186, "button" );
            builder.AddAttribute( 187, "class", "btn btn-danger" );
            // This button is the only path to delete, which closes the popup first.
            builder.AddAttribute( 188, "onclick", EventCallback.Factory.Create<MouseEventArgs>( this, new Func<Task>( delete ) ) );
            builder.AddAttribute( 189, "disabled", selected == null );
            builder.AddMarkupContent( 190, "Удалить" );
            builder.CloseElement();
        };
    }
}
