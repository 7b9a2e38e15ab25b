// Stand-in for DevExpress Blazor (a commercial component library not served here): helpers the
// stand-in's grids and list editors share to read, convert, compare and copy data items.
using System.Collections;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Components.Forms;

namespace DevExpress.Blazor.Internal
{
    /// <summary>
    /// Reads values of data items by field name ("Name", or a path such as "Domain.Name"),
    /// converts them between types, compares them for sorting and filtering, and creates or
    /// copies items for edit forms.
    /// </summary>
    public static class FieldValues
    {
        /// <summary>
        /// The value of a public property or field of the item, following a dotted path. Names are
        /// matched exactly first, then ignoring case. Null when the item, a step or the member is
        /// missing.
        /// </summary>
        public static object Get(object item, string fieldPath)
        {
            if (item == null || string.IsNullOrEmpty(fieldPath))
            {
                return null;
            }
            object current = item;
            foreach (var part in fieldPath.Split('.'))
            {
                if (current == null)
                {
                    return null;
                }
                var member = findMember(current.GetType(), part);
                if (member is PropertyInfo property)
                {
                    current = property.GetValue(current);
                }
                else if (member is FieldInfo field)
                {
                    current = field.GetValue(current);
                }
                else
                {
                    return null;
                }
            }
            return current;
        }

        private static MemberInfo findMember(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            var properties = type.GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0).ToList();
            var fields = type.GetFields(flags);
            return (MemberInfo)properties.FirstOrDefault(p => p.Name == name)
                ?? (MemberInfo)fields.FirstOrDefault(f => f.Name == name)
                ?? (MemberInfo)properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The text a cell or an option shows for a value: empty for null, else the value in the current culture.</summary>
        public static string ToText(object value)
        {
            if (value == null)
            {
                return "";
            }
            return Convert.ToString(value, CultureInfo.CurrentCulture) ?? "";
        }

        /// <summary>
        /// Converts a value to the target type: null gives the type's default, a value already of
        /// that type is kept, enums are made from their names or numbers, other simple types go
        /// through Convert with the invariant culture. Throws when no conversion exists.
        /// </summary>
        public static object ConvertTo(object value, Type target)
        {
            var underlying = Nullable.GetUnderlyingType(target) ?? target;
            if (value == null || (value is string empty && empty.Length == 0 && underlying != typeof(string)))
            {
                return target.IsValueType && Nullable.GetUnderlyingType(target) == null ? Activator.CreateInstance(target) : null;
            }
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            if (underlying.IsEnum)
            {
                if (value is string name)
                {
                    return Enum.Parse(underlying, name, true);
                }
                return Enum.ToObject(underlying, Convert.ChangeType(value, Enum.GetUnderlyingType(underlying), CultureInfo.InvariantCulture));
            }
            if (value is Enum)
            {
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture);
            }
            if (underlying == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (underlying == typeof(Guid))
            {
                return Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            if (underlying == typeof(DateTimeOffset))
            {
                return DateTimeOffset.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
        }

        /// <summary>Like ConvertTo, but answers false instead of throwing.</summary>
        public static bool TryConvertTo(object value, Type target, out object result)
        {
            try
            {
                result = ConvertTo(value, target);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Sort order of two values: nulls first, then values of one comparable type by their own
        /// order, else their texts ignoring case.
        /// </summary>
        public static int Compare(object a, object b)
        {
            if (a == null || b == null)
            {
                return a == null ? (b == null ? 0 : -1) : 1;
            }
            if (a.GetType() == b.GetType() && a is IComparable comparable)
            {
                return comparable.CompareTo(b);
            }
            return string.Compare(ToText(a), ToText(b), StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// True when a field value passes a filter-row filter. An empty filter passes everything.
        /// Contains looks for the filter's text in the value's text, ignoring case. GreaterOrEqual
        /// converts the filter to the value's type (a typed "Warning" becomes the enum member) and
        /// compares; where that fails it compares the texts.
        /// </summary>
        public static bool Matches(object fieldValue, object filter, GridFilterRowOperatorType operatorType)
        {
            if (filter == null || (filter is string text && string.IsNullOrWhiteSpace(text)))
            {
                return true;
            }
            switch (operatorType)
            {
                case GridFilterRowOperatorType.GreaterOrEqual:
                    if (fieldValue == null)
                    {
                        return false;
                    }
                    if (TryConvertTo(filter is string s ? s.Trim() : filter, fieldValue.GetType(), out var typed) && typed != null)
                    {
                        return Compare(fieldValue, typed) >= 0;
                    }
                    return string.Compare(ToText(fieldValue), ToText(filter), StringComparison.CurrentCultureIgnoreCase) >= 0;
                default:
                    return ToText(fieldValue).IndexOf(ToText(filter).Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0;
            }
        }

        /// <summary>
        /// The type of the items a data object holds: the row type of a remote data source, else
        /// T of the IEnumerable&lt;T&gt; it implements, else the type of its first item.
        /// </summary>
        public static Type ItemType(object data)
        {
            if (data is IGridRemoteDataSource remote)
            {
                return remote.ItemType;
            }
            if (data == null || data is string)
            {
                return null;
            }
            var type = data.GetType();
            var enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? type
                : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            if (enumerable != null && enumerable.GetGenericArguments()[0] != typeof(object))
            {
                return enumerable.GetGenericArguments()[0];
            }
            return (data as IEnumerable)?.Cast<object>().FirstOrDefault(i => i != null)?.GetType();
        }

        /// <summary>A new item of the type, made with its parameterless constructor.</summary>
        public static object Create(Type type)
        {
            if (type == null)
            {
                throw new InvalidOperationException("The grid cannot tell which type of item to create: give it typed data.");
            }
            return Activator.CreateInstance(type);
        }

        private static readonly MethodInfo memberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>A shallow copy of the item: a new object with the same field values.</summary>
        public static object Copy(object item)
        {
            return item == null ? null : memberwiseClone.Invoke(item, null);
        }

        /// <summary>Tells a form's EditContext (when an editor sits in one) that the bound field changed.</summary>
        public static void NotifyFieldChanged<T>(EditContext editContext, Expression<Func<T>> expression)
        {
            if (editContext == null || expression == null)
            {
                return;
            }
            try
            {
                editContext.NotifyFieldChanged(FieldIdentifier.Create(expression));
            }
            catch (ArgumentException)
            {
                // The expression names no field (a constant, a method call): nothing to tell.
            }
        }
    }
}
