/*
 * Checks PFSTSettings.Apply, which pages, filters and orders an in-memory list of transfers and
 * returns a table with the rows, the page and row counts and the values offered for selection
 * filters. Each test builds the same 25 transfers and a settings object with paging on, ten rows a
 * page and the given columns. It then sets a property on the settings and applies them again. The
 * filter test first passes the settings through the HTTP client's JSON serializer and back, so
 * Apply has to work on the values as they come back.
 */
using QueryDesignerCore;
using shared;
using shared.PFST;

namespace manager.tests
{
    public class PFSTSettingsTests
    {
        static readonly Currency usd = new Currency { ID = (CurrencyIds)1, SmallName = "USD" };
        static readonly Currency eur = new Currency { ID = (CurrencyIds)2, SmallName = "EUR" };

        /// <summary>
        /// IDs run from 1 to 25, with stamps one hour apart that rise with the ID. Even IDs are
        /// Payed and odd ones Error. IDs 1 to 10 are in USD and 11 to 25 in EUR. TaskID is null for
        /// multiples of five and i / 5 otherwise, so IDs 1 to 4 get 0 and 6 to 9 get 1.
        /// </summary>
        static List<Transfer> transfers() => Enumerable.Range(1, 25).Select(i => new Transfer
        {
            ID = i,
            OperationID = "op-" + i,
            Stamp = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddHours(i),
            State = i % 2 == 0 ? TransferStates.Payed : TransferStates.Error,
            CurrencyID = i <= 10 ? usd.ID : eur.ID,
            Currency = i <= 10 ? usd : eur,
            TaskID = i % 5 == 0 ? null : i / 5
        }).ToList();

        /// <summary>
        /// Columns are keyed by their FullName. With no columns given, nothing is filtered or
        /// ordered.
        /// </summary>
        static PFSTSettings settings(params PFSTColumn[] columns) => new PFSTSettings
        {
            Columns = columns.ToDictionary(c => c.FullName),
            Paged = true,
            PageSize = 10
        };

        [Fact]
        public void PagesRowsAndCountsPages()
        {
            var s = settings();
            // PageNumber counts from zero, so page 2 is the third page: rows 21 to 25. There are 3
            // pages because 25 rows at ten a page, rounded up, gives 3.
            s.PageNumber = 2;
            var table = s.Apply(transfers());
            Assert.Equal((3, 25), (table.Pages, table.Total));
            Assert.Equal(new[] { 21, 22, 23, 24, 25 }, table.Rows.Select(t => t.ID));

            // A page past the end is brought back to the last one, 2, and that corrected number is
            // written back into the settings.
            s.PageNumber = 9;
            Assert.Equal(21, s.Apply(transfers()).Rows[0].ID);
            Assert.Equal(2, s.PageNumber);

            // With paging off, every row comes back on a single page.
            s.Paged = false;
            Assert.Equal((1, 25), (s.Apply(transfers()).Pages, s.Apply(transfers()).Rows.Count));
        }

        [Fact]
        public void OrdersByOrderingColumnsInTurn()
        {
            // Currency is ordered by its SmallName ascending, so EUR rows come before USD. Stamp
            // descending then orders the rows within each currency. ID has direction None and
            // takes no part in the order.
            var s = settings(
                new PFSTColumn { Name = "Currency", OrderField = "SmallName", Ordering = true, Direction = OrderDirection.Asc },
                new PFSTColumn { Name = "Stamp", Ordering = true, Direction = OrderDirection.Descending },
                new PFSTColumn { Name = "ID", Ordering = true, Direction = OrderDirection.None });
            var rows = s.Apply(transfers()).Rows;
            // Page 0 holds the ten latest EUR rows, 25 down to 16.
            Assert.Equal(new[] { 25, 24, 23 }, rows.Take(3).Select(t => t.ID));
            // EUR (11..25) before USD (1..10), each latest first.
            s.PageNumber = 1;
            // Page 1 holds the rest of the EUR rows, 15 to 11, then the latest USD rows, 10 to 6.
            Assert.Equal(new[] { 15, 14, 13, 12, 11, 10, 9, 8, 7, 6 }, s.Apply(transfers()).Rows.Select(t => t.ID));
        }

        [Fact]
        public void FiltersByColumnsAndTreeAfterAJsonRoundTrip()
        {
            // The three column filters and the tree filter must all hold. The text filter matches
            // op-1 and op-10 to op-19 regardless of case. The one-value range keeps stamps from 12
            // hours after the base onward, inclusive, which is IDs 12 and up. Payed keeps the even
            // IDs. The tree filter keeps EUR, IDs 11 and up. Only 12, 14, 16 and 18 pass all four.
            var s = settings(
                new PFSTColumn { Name = "OperationID", Filtering = true, Filter = new PFSTFilter { Type = FilterTypes.Text, Selected = new() { "OP-1" } } },
                new PFSTColumn { Name = "Stamp", Filtering = true, Filter = new PFSTFilter { Type = FilterTypes.Range, Selected = new() { new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc) } } },
                new PFSTColumn { Name = "State", Filtering = true, Filter = new PFSTFilter { Type = FilterTypes.Select, Selected = new() { TransferStates.Payed } } });
            s.TreeFilter = new TreeFilter
            {
                OperatorType = TreeFilterType.And,
                Operands = new() { new TreeFilter { Field = "CurrencyID", FilterType = WhereFilterType.Equal, Value = eur.ID } }
            };
            // As the API stand-in gets it: values arrive as JsonElement.
            var api = new HttpApiClient(new HttpClient { BaseAddress = new Uri("http://api.manager.localhost/") });
            // Serializing and reading back gives the settings as the API receives them, including
            // the filters' Selected lists and the tree filter's Value.
            var posted = api.Deserialize<PFSTSettings>(api.Serialize(s));

            var table = posted.Apply(transfers());
            Assert.Equal(new[] { 12, 14, 16, 18 }, table.Rows.Select(t => t.ID));
        }

        [Fact]
        public void OffersDistinctValuesOfSelectionColumns()
        {
            // This CurrentSelection filter on the Currency column filters by the linked
            // CurrencyID. It offers values built from the currency's ID and SmallName.
            var s = settings(new PFSTColumn
            {
                Name = "Currency",
                Filtering = true,
                Filter = new PFSTFilter { Type = FilterTypes.CurrentSelection, ColumnLink = "CurrencyID", FieldName = "SmallName", FieldValue = "ID", Selected = new() { usd.ID } }
            });
            var table = s.Apply(transfers());
            // Only the ten USD transfers, IDs 1 to 10, pass the filter.
            Assert.Equal(10, table.Total);
            // The full list holds EUR rows too, yet a single pair is offered: USD.
            var pair = Assert.Single(table.FilterValues["Currency"]);
            Assert.Equal((usd.ID, "USD"), ((CurrencyIds)pair.Item1, pair.Item2));
            // ItemType names the value's type in a form Type.GetType resolves, so the offered
            // value can be turned back into a CurrencyIds.
            Assert.Equal(typeof(CurrencyIds), Type.GetType(pair.ItemType));
        }
    }
}
