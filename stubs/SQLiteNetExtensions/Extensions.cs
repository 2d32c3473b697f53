// Stands in for SQLiteNetExtensionsAsync.Extensions: loads and writes the relationships marked with the attributes
// of Attributes.cs on sqlite-net. A one-to-many list is read through the child's [ForeignKey] column; on insert and
// update (with CascadeInsert) the children are written again under the parent's key. A many-to-one property is read
// through this row's [ForeignKey] column.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class WriteOperations
    {
        /// <summary>
        /// Children in a CascadeInsert one-to-many list are inserted on every call here, with no
        /// recursive flag. In SQLiteNetExtensions this method takes a recursive argument, and
        /// inserts cascade only when it is true.
        /// </summary>
        public static Task InsertWithChildrenAsync<T>(this SQLiteAsyncConnection conn, T element) =>
            conn.RunInTransactionAsync(c => { c.Insert(element); Relations.WriteChildren(c, element, false); });

        public static Task InsertAllWithChildrenAsync<T>(this SQLiteAsyncConnection conn, IEnumerable<T> elements) =>
            conn.RunInTransactionAsync(c => { foreach (var e in elements) { c.Insert(e); Relations.WriteChildren(c, e, false); } });

        /// <summary>
        /// This stub deletes the parent's child rows and inserts the list again. It leaves
        /// many-to-one foreign keys as they are. SQLiteNetExtensions instead sets the foreign keys
        /// from the related objects and inserts no child rows.
        /// </summary>
        public static Task UpdateWithChildrenAsync<T>(this SQLiteAsyncConnection conn, T element) =>
            conn.RunInTransactionAsync(c => { c.Update(element); Relations.WriteChildren(c, element, true); });
    }

    public static class ReadOperations
    {
        public static Task GetChildrenAsync<T>(this SQLiteAsyncConnection conn, T element) =>
            conn.RunInTransactionAsync(c => Relations.ReadChildren(c, element));

        public static async Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection conn, Expression<Func<T, bool>> filter = null) where T : new()
        {
            var query = conn.Table<T>();
            var list = await (filter == null ? query : query.Where(filter)).ToListAsync();
            await conn.RunInTransactionAsync(c => list.ForEach(e => Relations.ReadChildren(c, e)));
            return list;
        }
    }

    static class Relations
    {
        static IEnumerable<(PropertyInfo Prop, RelationshipAttribute Attr)> Of(Type t) =>
            t.GetProperties().Select(p => (p, p.GetCustomAttribute<RelationshipAttribute>())).Where(x => x.Item2 != null);

        static PropertyInfo ForeignKey(Type owner, Type target) =>
            owner.GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>()?.ForeignType == target)
            ?? throw new InvalidOperationException($"{owner.Name} has no [ForeignKey(typeof({target.Name}))] property");

        static Type ItemType(Type listType) => listType.IsArray ? listType.GetElementType() : listType.GetGenericArguments()[0];

        static string Column(SQLiteConnection c, Type t, PropertyInfo p) => c.GetMapping(t).Columns.First(col => col.PropertyName == p.Name).Name;

        internal static void ReadChildren(SQLiteConnection c, object element)
        {
            var type = element.GetType();
            foreach (var (prop, attr) in Of(type))
            {
                if (attr is OneToManyAttribute)
                {
                    var childType = ItemType(prop.PropertyType);
                    var fk = ForeignKey(childType, type);
                    var childMap = c.GetMapping(childType);
                    var rows = c.Query(childMap, $"select * from \"{childMap.TableName}\" where \"{Column(c, childType, fk)}\" = ?", c.GetMapping(type).PK.GetValue(element));
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(childType));
                    rows.ForEach(r => list.Add(r));
                    if (prop.PropertyType.IsArray)
                    {
                        var array = Array.CreateInstance(childType, list.Count);
                        list.CopyTo(array, 0);
                        prop.SetValue(element, array);
                    }
                    else prop.SetValue(element, list);
                }
                else if (attr is ManyToOneAttribute)
                {
                    var key = ForeignKey(type, prop.PropertyType).GetValue(element);
                    prop.SetValue(element, key == null ? null : c.Find(key, c.GetMapping(prop.PropertyType)));
                }
            }
        }

        internal static void WriteChildren(SQLiteConnection c, object element, bool replace)
        {
            var type = element.GetType();
            foreach (var (prop, attr) in Of(type).Where(x => x.Attr is OneToManyAttribute && !x.Attr.ReadOnly && x.Attr.CascadeOperations.HasFlag(CascadeOperation.CascadeInsert)))
            {
                var childType = ItemType(prop.PropertyType);
                var fk = ForeignKey(childType, type);
                var key = c.GetMapping(type).PK.GetValue(element);
                if (replace)
                    c.Execute($"delete from \"{c.GetMapping(childType).TableName}\" where \"{Column(c, childType, fk)}\" = ?", key);
                foreach (var child in (IEnumerable)prop.GetValue(element) ?? Array.Empty<object>())
                {
                    fk.SetValue(child, Convert.ChangeType(key, fk.PropertyType));
                    c.Insert(child, childType);
                }
            }
        }
    }
}
