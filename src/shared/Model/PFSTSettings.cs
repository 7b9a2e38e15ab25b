/*
 * Runs a table request against an in-memory list. TreeFilter narrows the rows first, then each
 * filtering column narrows them further. Selection columns are offered their distinct values, the
 * ordering columns sort the result, and paging cuts out one page. Columns name row properties by
 * dotted paths, which RowPath resolves by reflection and reads with nulls passed through. RowPath
 * also converts posted filter values, which arrive as JsonElement, to the property's type. Apply
 * writes the clamped page number back into the settings that it returns with the table.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using QueryDesignerCore;

namespace shared.PFST
{
    /// <summary>
    /// The state of a table that a list endpoint is asked with: paging, the columns with their
    /// ordering and filters, and a fixed filter tree. Apply carries it out on a list of records.
    /// </summary>
    public class PFSTSettings
    {
        /// <summary>Columns by their FullName, in the order the table added them.</summary>
        public Dictionary<string, PFSTColumn> Columns { get; set; }
        public int PageSize { get; set; }
        /// <summary>0-based page number.</summary>
        public int PageNumber { get; set; }
        public bool MultiOrder { get; set; }
        /// <summary>Without paging, all rows come as one page.</summary>
        public bool Paged { get; set; }
        public Dictionary<string, string> Parameters { get; set; }
        public TreeFilter TreeFilter { get; set; }

        static readonly FilterTypes[] selectionTypes =
        {
            FilterTypes.Select, FilterTypes.Selection, FilterTypes.CurrentSelection,
            FilterTypes.Reference, FilterTypes.Entity, FilterTypes.Link
        };

        /// <summary>
        /// Filters (TreeFilter, then each filtering column), orders (each ordering column in column
        /// order) and pages the rows, and offers the distinct values of selection columns as
        /// FilterValues. A page number past the end gives the last page. A column whose name is
        /// not a property path of T throws ArgumentException.
        /// </summary>
        public PFSTTable<T> Apply<T>(IEnumerable<T> source)
        {
            // rows keeps the list before any column filter is applied. Selection columns other
            // than CurrentSelection take their offered values from it, so a filter on one column
            // does not hide the other columns' choices.
            var rows = TreeFilter == null ? source.ToList() : source.Where(r => TreeFilter.Match(r)).ToList();
            var columns = Columns?.Values.ToList() ?? new List<PFSTColumn>();

            var filtered = rows;
            // A column filters only when it has at least one non-null selected value. Columns
            // combine as AND, each narrowing the previous list; the selected values within one
            // column combine as OR inside matches.
            foreach (var column in columns.Where(c => c.Filtering && c.Filter?.Selected?.Any(s => s != null) == true))
                filtered = filtered.Where(r => matches(column, r)).ToList();

            var filterValues = new Dictionary<string, List<FilterPair>>();
            foreach (var column in columns.Where(c => c.Filtering && c.Filter != null && selectionTypes.Contains(c.Filter.Type)))
            {
                var path = RowPath.Get(typeof(T), column.FullName);
                var type = path.Last().PropertyType;
                // Values are offered only for enums, nullable enums and classes other than string.
                // A string, int, decimal, DateTime or int? column gets no FilterValues entry.
                if (type == typeof(string) || !(type.IsEnum || type.IsClass || Nullable.GetUnderlyingType(type)?.IsEnum == true))
                    continue;
                var from = column.Filter.Type == FilterTypes.CurrentSelection ? filtered : rows;
                // Pairs are made distinct by the Key of the offered item, keeping the first, then
                // sorted by display text in the current culture.
                filterValues[column.FullName] = from.Select(r => RowPath.Read(r, path)).Where(v => v != null)
                    .Select(v => pair(column.Filter, v))
                    .GroupBy(p => RowPath.Key(p.Item1)).Select(g => g.First())
                    .OrderBy(p => p.Item2, StringComparer.CurrentCulture).ToList();
            }

            IOrderedEnumerable<T> ordered = null;
            // The first ordering column sorts the rows and each later one only breaks ties.
            // Comparer<object>.Default puts nulls first in ascending order and fails on key values
            // that are not IComparable.
            foreach (var column in columns.Where(c => c.Ordering && c.Direction != OrderDirection.NONE))
            {
                var path = RowPath.Get(typeof(T), column.OrderPath);
                Func<T, object> key = r => RowPath.Read(r, path);
                bool desc = column.Direction == OrderDirection.DESC;
                if (ordered == null)
                    ordered = desc ? filtered.OrderByDescending(key, Comparer<object>.Default) : filtered.OrderBy(key, Comparer<object>.Default);
                else
                    ordered = desc ? ordered.ThenByDescending(key, Comparer<object>.Default) : ordered.ThenBy(key, Comparer<object>.Default);
            }
            var result = ordered?.ToList() ?? filtered;

            var table = new PFSTTable<T>
            {
                Settings = this,
                Total = result.Count,
                FilterValues = filterValues
            };
            if (Paged && PageSize > 0)
            {
                // This is ceiling division: 45 rows with a PageSize of 20 give 3 pages.
                table.Pages = (result.Count + PageSize - 1) / PageSize;
                // A page number past the end becomes the last page: with 45 rows, PageNumber 7
                // becomes 2, which returns rows 40 to 44. With no rows, Pages is 0, Min gives -1
                // and Max raises it to 0, so an empty page comes back.
                PageNumber = Math.Max(0, Math.Min(PageNumber, table.Pages - 1));
                table.Rows = result.Skip(PageNumber * PageSize).Take(PageSize).ToList();
            }
            else
            {
                // When the request is unpaged, or PageSize is zero or negative, every row comes
                // back as the single page.
                table.Pages = 1;
                table.Rows = result;
            }
            return table;
        }

        static bool matches(PFSTColumn column, object row)
        {
            // The path is resolved on the row's runtime type, not on T.
            var path = RowPath.Get(row.GetType(), string.IsNullOrEmpty(column.Filter.ColumnLink) ? column.FullName : column.Filter.ColumnLink);
            var type = path.Last().PropertyType;
            var value = RowPath.Read(row, path);
            var selected = column.Filter.Selected;
            // For a Range filter, both bounds are inclusive and a null bound is open. For example,
            // selected [10, null] matches 10 and above. A row whose value is null never matches.
            if (column.Filter.Type == FilterTypes.Range)
            {
                var low = RowPath.Convert(selected[0], type);
                var high = selected.Count > 1 ? RowPath.Convert(selected[1], type) : null;
                return value != null
                    && (low == null || Comparer<object>.Default.Compare(value, low) >= 0)
                    && (high == null || Comparer<object>.Default.Compare(value, high) <= 0);
            }
            // Contains-matching applies only to string properties. On any other property type,
            // Text and String fall through to the equality check below.
            if (type == typeof(string) && (column.Filter.Type == FilterTypes.Text || column.Filter.Type == FilterTypes.String))
                return selected.Where(s => s != null).Any(s => ((string)value)?.Contains(RowPath.Convert(s, type) as string ?? "", StringComparison.CurrentCultureIgnoreCase) == true);
            // Every other filter kind matches when the value equals any selected value after that
            // value is converted to the property's type.
            return selected.Where(s => s != null).Any(s => RowPath.Same(value, RowPath.Convert(s, type)));
        }

        static FilterPair pair(PFSTFilter filter, object value)
        {
            // Without FieldValue, the value itself is offered; without FieldName, it is labelled
            // by its ToString.
            var item = string.IsNullOrEmpty(filter.FieldValue) ? value : RowPath.Read(value, RowPath.Get(value.GetType(), filter.FieldValue));
            var text = string.IsNullOrEmpty(filter.FieldName) ? value.ToString() : RowPath.Read(value, RowPath.Get(value.GetType(), filter.FieldName))?.ToString();
            return new FilterPair(item, text);
        }
    }

    /// <summary>
    /// Reads dotted property paths on records and brings posted values (JsonElement after a
    /// round trip) to a property's type.
    /// </summary>
    static class RowPath
    {
        static readonly JsonSerializerOptions json = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReferenceHandler = ReferenceHandler.IgnoreCycles,
            Converters = { new DateTimeConverter(), new JsonStringEnumConverter() }
        };

        /// <summary>
        /// Each segment is matched case-insensitively on the type reached so far. A null or empty
        /// path asks for a property named "" and throws like any unknown name.
        /// </summary>
        public static List<PropertyInfo> Get(Type type, string path)
        {
            var chain = new List<PropertyInfo>();
            foreach (var name in (path ?? "").Split('.'))
            {
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                    ?? throw new ArgumentException($"{type.Name} has no property {name} (path {path})");
                chain.Add(property);
                type = property.PropertyType;
            }
            return chain;
        }

        public static object Read(object row, List<PropertyInfo> path)
        {
            foreach (var property in path)
            {
                if (row == null)
                    return null;
                row = property.GetValue(row);
            }
            return row;
        }

        public static object Convert(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            // A JSON string is unwrapped to text and converted below, except when the target is
            // DateTime. Numbers, booleans, objects and DateTime strings are deserialized straight
            // to the target type with the shared options.
            if (value is JsonElement element)
            {
                if (element.ValueKind == JsonValueKind.Null || element.ValueKind == JsonValueKind.Undefined)
                    return null;
                if (element.ValueKind == JsonValueKind.String && target != typeof(DateTime))
                    value = element.GetString();
                else
                    return JsonSerializer.Deserialize(element.GetRawText(), target, json);
            }
            if (value == null || target.IsInstanceOfType(value))
                return value;
            if (target.IsEnum)
                return value is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, value);
            if (value is IConvertible)
                return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>Equal values; records (classes other than string) are equal by their ID, or else by their JSON.</summary>
        public static bool Same(object a, object b)
        {
            if (a == null || b == null)
                return a == null && b == null;
            var type = a.GetType();
            if (type.IsValueType || type == typeof(string))
                return a.Equals(b);
            return Key(a) == Key(b);
        }

        public static string Key(object value)
        {
            if (value == null)
                return "";
            var type = value.GetType();
            if (type.IsValueType || type == typeof(string))
                return type.FullName + ":" + value;
            var id = type.GetProperty("ID", BindingFlags.Public | BindingFlags.Instance);
            // A class with a public ID property is keyed as its type's full name, "#", and the ID,
            // so two instances with the same ID count as the same choice. Any other class is keyed
            // by its JSON, with cycles written as null.
            return id != null ? type.FullName + "#" + id.GetValue(value) : JsonSerializer.Serialize(value, type, json);
        }
    }
}
