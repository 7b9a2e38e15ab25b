/*
 * Defines a table column component that registers itself with the cascading table and holds the
 * column's sort and filter state in a PFSTColumn. OnInitialized hands the column to
 * table.AddColumn. If the table returns an already registered column, that object is adopted.
 * Otherwise the column built lazily from the parameters gets the Direction parameter. The typed
 * inputs (number, string, time, bool) write their value into Filter.Selected[0] and then call
 * table.FilterChanged. filterConfig and resetFilterValue set the backing fields directly, so
 * loading or clearing a value does not start that chain. Clicking the header cycles the sort
 * direction and reports it through table.OrderChanged.
 */
namespace manager.client.Shared;

using Domain.Model;
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using shared;
using shared.PFST;
using System.Reflection;
using System.Text.Json;

public class ColumnTemplateBase : LayoutComponentBase, IColumnTemplate
{
    [Parameter]
    public string Area { get; set; }
    [Parameter]
    public string Name { get; set; }
    [Parameter]
    public string Header { get; set; }
    [Parameter]
    public bool Filtering { get; set; }
    [Parameter]
    public bool Ordering { get; set; }
    [Parameter]
    public OrderDirection Direction { get; set; }
    [Parameter]
    public string OrderField { get; set; }
    [Parameter]
    public FilterTypes FilterType { get; set; }
    [Parameter]
    public string FilterColumnLink { get; set; }
    [Parameter]
    public string FilterFieldName { get; set; }
    [Parameter]
    public string FilterFieldValue { get; set; }
    [Parameter]
    public string Class { get; set; }
    [Parameter]
    public string ColSpan { get; set; }
    [Parameter]
    public string RowSpan { get; set; }
    [Parameter]
    public bool Visible { get; set; } = true;

    [CascadingParameter]
    protected ITableTemplate table { get; set; }

    /// <summary>
    /// Stays null until the Data getter first runs or a column shared by the table is adopted;
    /// getClass and click treat null as "not orderable".
    /// </summary>
    protected PFSTColumn data;
    /// <summary>
    /// Supplied from outside through SetFilterValues; for enum or domain-class columns,
    /// values[0].ItemType names the type that the JSON in stringValue is deserialized into.
    /// </summary>
    protected List<FilterPair> values { get; set; }
    /// <summary>
    /// Type of the last property on the path, resolved by filterConfig; it decides which typed
    /// input setFilterValue reads.
    /// </summary>
    protected Type type { get; set; }
    protected List<PropertyInfo> path { get; set; }
    private decimal numberval;
    /// <summary>
    /// Every assignment, even of the same value, runs setFilterValue and so notifies the table.
    /// </summary>
    protected decimal numberValue
    {
        get => numberval;
        set
        {
            numberval = value;
            setFilterValue();
        }
    }
    protected string stringval = "";
    protected string stringValue
    {
        get => stringval;
        set
        {
            stringval = value;
            setFilterValue();
        }
    }
    private DateTime timeval;
    protected DateTime timeValue
    {
        get => timeval;
        set
        {
            timeval = value;
            setFilterValue();
        }
    }
    private bool? boolval;
    protected bool? boolValue
    {
        get => boolval;
        set
        {
            boolval = value;
            setFilterValue();
        }
    }
    /// <summary>
    /// Built on first read from the parameters, with Direction forced to NONE; OnInitialized
    /// applies the Direction parameter afterwards. A blank Header falls back to FullName, and a
    /// Filter object exists only when Filtering is true.
    /// </summary>
    public PFSTColumn Data
    {
        get
        {
            if (this.data == null)
            {
                data = new PFSTColumn()
                {
                    Area = Area,
                    Name = Name,
                    Filtering = Filtering,
                    Ordering = Ordering,
                    OrderField = OrderField,
                    Direction = OrderDirection.NONE
                };
                data.Header = String.IsNullOrWhiteSpace(Header) ? data.FullName : Header;
                if (data.Filtering)
                {
                    data.Filter = new()
                    {
                        Type = FilterType,
                        ColumnLink = FilterColumnLink,
                        FieldName = FilterFieldName,
                        FieldValue = FilterFieldValue
                    };
                    filterConfig();
                }

            }
            return data;
        }
        // Ignores null; a shared column replaces the local one, and filterConfig reloads the typed
        // fields from its current selection before rerendering.
        private set
        {
            if (value != null)
            {
                data = value;
                filterConfig();
                StateHasChanged();
            }
        }
    }

    /// <summary>
    /// Needs both the table and data, because the property path is resolved from table.Type. It
    /// checks numeric, string, DateTime and bool in that order, and otherwise falls back to
    /// ToString into stringval. For example, an int column with Selected[0] = 5 sets numberval to
    /// 5m.
    /// </summary>
    protected virtual void filterConfig()
    {
        if (table == null || data == null) return;
        this.path = XType.GetPropertyPath(table.Type, data.FullName);
        type = this.path.Last().PropertyType;
        if (data.Filter?.Selected != null && data.Filter?.Selected.Count > 0)
        {
            if (XType.IsNumeric(type))
            {
                numberval = (decimal)Convert.ChangeType(data.Filter.Selected[0], typeof(decimal));
                return;
            }
            if (XType.IsString(type))
            {
                stringval = (string)data.Filter.Selected[0];
                return;
            }
            if (XType.IsDateTime(type))
            {
                timeval = (DateTime)data.Filter.Selected[0];
                return;
            }
            if (XType.IsBoolean(type))
            {
                boolval = (bool?)data.Filter.Selected[0];
                return;
            }
            stringval = data.Filter.Selected[0].ToString();
        }
    }
    /// <summary>
    /// Makes sure Selected has a slot 0 before writing it. A previously null list becomes [null]
    /// and is then overwritten by the converted input.
    /// </summary>
    protected void setFilterValue()
    {
        if (data.Filter.Selected == null)
            data.Filter.Selected = new();
        if (data.Filter.Selected.Count == 0)
            data.Filter.Selected.Add(null);
        if (XType.IsNumeric(type))
        {
            // Converted back to the property's own numeric type, e.g. 5.0m becomes int 5 for an
            // int or int? column.
            data.Filter.Selected[0] = Convert.ChangeType(numberValue, Nullable.GetUnderlyingType(type) ?? type);
        }
        else if (XType.IsString(type))
        {
            data.Filter.Selected[0] = stringValue;
        }
        else if (XType.IsDateTime(type))
        {
            data.Filter.Selected[0] = timeValue;
        }
        else if (XType.IsBoolean(type))
        {
            // A null bool means "no filter", so the whole selection list is dropped rather than
            // storing null.
            if (boolValue == null)
                data.Filter.Selected = null;
            else
                data.Filter.Selected[0] = boolValue == true;
        }
        else if (type.IsEnum || XType.IsDomainClass(type))
        {
            // A blank value clears the filter through resetFilterValue, which notifies the table
            // itself; control still falls through to the FilterChanged call below.
            if (String.IsNullOrWhiteSpace(this.stringValue)) resetFilterValue();
            else
            {
                var subtype = Type.GetType(this.values[0].ItemType);
                data.Filter.Selected[0] = JsonSerializer.Deserialize(stringValue, subtype);
            }
        }
        table.FilterChanged(this);
    }
    /// <summary>
    /// Clears the backing fields rather than the properties, so the setters do not call
    /// setFilterValue again and recurse.
    /// </summary>
    protected virtual void resetFilterValue()
    {
        data.Filter.Selected = null;
        numberval = 0;
        stringval = null;
        boolval = null;
        timeval = DateTime.MinValue;
        StateHasChanged();
        table.FilterChanged(this);
    }
    protected override void OnInitialized()
    {
        if (table != null)
        {
            // AddColumn returns null for a new column, or the existing column object to share when
            // one is already registered.
            var same = table.AddColumn(this);
            if (same == null)
            {
                Data.Direction = Direction;
            }
            else Data = same;
        }
    }
    /// <summary>
    /// Replaces the option list and rerenders; enum or domain-class filters need it filled before a
    /// non-blank stringValue is set.
    /// </summary>
    public void SetFilterValues(List<FilterPair> values)
    {
        this.values = values;
        StateHasChanged();
    }
    /// <summary>
    /// Returns an empty string when the column is not built or not orderable.
    /// </summary>
    protected string getClass()
    {
        string result = "";
        if (data != null && data.Ordering)
        {
            switch (data.Direction)
            {
                case OrderDirection.NONE:
                    result += "sorting";
                    break;
                case OrderDirection.ASC:
                    result += "sorting_asc";
                    break;
                case OrderDirection.DESC:
                    result += "sorting_desc";
                    break;
            }
        }
        return result;
    }
    /// <summary>
    /// The sort direction cycles NONE → ASC → DESC. With MultiOrder it then returns to NONE, so the
    /// column can leave the ordering. Without it, DESC goes back to ASC, so a clicked column always
    /// keeps a direction.
    /// </summary>
    protected virtual async Task click()
    {
        if (data != null && data.Ordering)
        {
            bool multi = table.Settings.MultiOrder;
            switch (data.Direction)
            {
                case OrderDirection.NONE:
                    data.Direction = OrderDirection.ASC;
                    break;
                case OrderDirection.ASC:
                    data.Direction = OrderDirection.DESC;
                    break;
                case OrderDirection.DESC:
                    if (multi)
                        data.Direction = OrderDirection.NONE;
                    else
                        data.Direction = OrderDirection.ASC;
                    break;
            }
            await table.OrderChanged(this);
        }
    }
    /// <summary>
    /// Cycles null → true → false → null. Each step goes through the boolValue setter, so the
    /// filter is updated, and null removes it.
    /// </summary>
    protected virtual void boolClick()
    {
        if (boolValue == null)
            boolValue = true;
        else
        {
            if (boolValue.Value)
                boolValue = false;
            else boolValue = null;
        }
    }
}
