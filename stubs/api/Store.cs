// Stand-in for the API server's database: the records of data/*.json, kept in memory by type.
using System.Collections;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace api
{
    public class Store
    {
        readonly Dictionary<string, JsonNode> raw = new Dictionary<string, JsonNode>();
        readonly Dictionary<Type, IList> lists = new Dictionary<Type, IList>();

        /// <summary>
        /// Each file holds an object whose keys are type names (as in src/shared) and whose values are
        /// the records of that type, or a single record. Records of one type from several files are
        /// joined.
        /// </summary>
        public static Store Load(string folder)
        {
            var store = new Store();
            foreach (var file in Directory.GetFiles(folder, "*.json").OrderBy(f => f))
            {
                var doc = JsonNode.Parse(File.ReadAllText(file)).AsObject();
                foreach (var pair in doc)
                {
                    if (store.raw.TryGetValue(pair.Key, out var known) && known is JsonArray records && pair.Value is JsonArray more)
                        foreach (var record in more)
                            records.Add(record?.DeepClone());
                    else
                        store.raw[pair.Key] = pair.Value?.DeepClone();
                }
            }
            return store;
        }

        /// <summary>
        /// The records of type T, read once from the data files; changes made to the list stay for
        /// the life of the server.
        /// </summary>
        public List<T> List<T>()
        {
            lock (lists)
            {
                if (!lists.TryGetValue(typeof(T), out var list))
                {
                    list = raw.TryGetValue(typeof(T).Name, out var node) && node is JsonArray
                        ? Json.Read<List<T>>(node.ToJsonString()) : new List<T>();
                    lists[typeof(T)] = list;
                }
                return (List<T>)list;
            }
        }

        /// <summary>A single stored record of type T (settings and the like), created empty if absent.</summary>
        public T One<T>() where T : new()
        {
            lock (lists)
            {
                if (!lists.TryGetValue(typeof(T), out var list))
                {
                    var value = raw.TryGetValue(typeof(T).Name, out var node) && node is JsonObject
                        ? Json.Read<T>(node.ToJsonString()) : new T();
                    list = new List<T> { value };
                    lists[typeof(T)] = list;
                }
                return (T)list[0];
            }
        }

        public void SetOne<T>(T value)
        {
            lock (lists)
                lists[typeof(T)] = new List<T> { value };
        }

        public static long IdOf(object record)
        {
            var prop = record.GetType().GetProperty("ID", BindingFlags.Public | BindingFlags.Instance);
            return Convert.ToInt64(prop?.GetValue(record) ?? 0);
        }

        public T Find<T>(long id) => List<T>().FirstOrDefault(r => IdOf(r) == id);

        /// <summary>Stores the record: a record with ID 0 gets the next free ID, one with a known ID replaces it.</summary>
        public T Save<T>(T record)
        {
            var list = List<T>();
            lock (list)
            {
                var id = IdOf(record);
                if (id == 0)
                {
                    var prop = typeof(T).GetProperty("ID");
                    var next = list.Count == 0 ? 1 : list.Max(r => IdOf(r)) + 1;
                    prop.SetValue(record, Convert.ChangeType(next, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType));
                    list.Add(record);
                }
                else
                {
                    var index = list.FindIndex(r => IdOf(r) == id);
                    if (index < 0)
                        list.Add(record);
                    else
                        list[index] = record;
                }
            }
            return record;
        }

        public bool Delete<T>(long id)
        {
            var list = List<T>();
            lock (list)
                return list.RemoveAll(r => IdOf(r) == id) > 0;
        }
    }
}
