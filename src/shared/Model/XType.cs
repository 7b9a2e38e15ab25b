namespace Domain.Model
{
    /// <summary>
    /// Kinds of property types, as the table header chooses its filter input by them.
    /// </summary>
    public static class XType
    {
        /// <summary>
        /// The chain of properties a dotted name walks from the type, e.g. "InCurrency.ID" on Exchange
        /// gives InCurrency, then ID.
        /// </summary>
        public static List<System.Reflection.PropertyInfo> GetPropertyPath(Type type, string name)
        {
            var path = new List<System.Reflection.PropertyInfo>();
            foreach (var part in name.Split('.'))
            {
                var prop = type.GetProperty(part) ?? throw new ArgumentException($"{type.Name} has no property {part}");
                path.Add(prop);
                type = prop.PropertyType;
            }
            return path;
        }

        static Type plain(Type type) => Nullable.GetUnderlyingType(type) ?? type;

        public static bool IsBoolean(Type type) => plain(type) == typeof(bool);

        public static bool IsNumeric(Type type)
        {
            switch (Type.GetTypeCode(plain(type)))
            {
                case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16:
                case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
                    return !plain(type).IsEnum;
                default:
                    return false;
            }
        }

        public static bool IsString(Type type) => type == typeof(string);

        public static bool IsDateTime(Type type) => plain(type) == typeof(DateTime);

        /// <summary>A record of the project's own (Currency, PaySysInfo ...), chosen from a list of values.</summary>
        public static bool IsDomainClass(Type type) =>
            type.IsClass && type != typeof(string) && (type.Namespace?.StartsWith("shared") ?? false);
    }
}
