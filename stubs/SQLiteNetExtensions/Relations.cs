// Stand-in for SQLiteNetExtensions' read/write operations: loads and saves the rows behind OneToMany/OneToOne properties through a sqlite-net connection.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensionsAsync.Extensions.Exceptions;

namespace SQLiteNetExtensions.Extensions
{
    internal static class Relations
    {
        internal class Relation
        {
            public PropertyInfo Property;
            public RelationshipAttribute Attribute;
            public bool Many;
            public Type Other;
            public PropertyInfo ForeignKey;
            public bool KeyOnOwner;
            public bool Cascades(CascadeOperation op) => (Attribute.CascadeOperations & op) == op;
        }

        static readonly ConcurrentDictionary<Type, List<Relation>> cache = new ConcurrentDictionary<Type, List<Relation>>();

        internal static List<Relation> Of(Type type) => cache.GetOrAdd(type, Build);

        static List<Relation> Build(Type type)
        {
            var list = new List<Relation>();
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var attr = p.GetCustomAttribute<RelationshipAttribute>(true);
                if (attr == null) continue;
                var rel = new Relation { Property = p, Attribute = attr };
                // Every relationship but OneToMany is read as one linked row, so ManyToMany and
                // TextBlob do not get the library's intermediate table or serialized text column.
                if (attr is OneToManyAttribute)
                {
                    rel.Many = true;
                    rel.Other = p.PropertyType.IsArray ? p.PropertyType.GetElementType() : p.PropertyType.GetGenericArguments().FirstOrDefault();
                    if (rel.Other == null) throw Wrong(type, p, "is not a list");
                    rel.ForeignKey = attr.ForeignKey != null ? rel.Other.GetProperty(attr.ForeignKey) : KeyPointingTo(rel.Other, type);
                }
                else
                {
                    rel.Other = p.PropertyType;
                    var own = attr.ForeignKey != null ? type.GetProperty(attr.ForeignKey) : KeyPointingTo(type, rel.Other);
                    if (own != null) { rel.ForeignKey = own; rel.KeyOnOwner = true; }
                    else rel.ForeignKey = attr.ForeignKey != null ? rel.Other.GetProperty(attr.ForeignKey) : KeyPointingTo(rel.Other, type);
                }
                if (rel.ForeignKey == null) throw Wrong(type, p, "has no foreign key " + (attr.ForeignKey ?? "marked [ForeignKey]"));
                list.Add(rel);
            }
            return list;
        }

        static PropertyInfo KeyPointingTo(Type holder, Type target) =>
            holder.GetProperties().FirstOrDefault(k => k.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType.IsAssignableFrom(target) == true);

        static Exception Wrong(Type type, PropertyInfo p, string why) =>
            new IncorrectRelationshipException($"{type.Name}.{p.Name} {why}");

        internal static object Key(SQLiteConnection c, object e)
        {
            var pk = c.GetMapping(e.GetType()).PK;
            if (pk == null) throw new IncorrectRelationshipException(e.GetType().Name + " has no primary key");
            return pk.GetValue(e);
        }

        static string Column(SQLiteConnection c, Type t, PropertyInfo p) => c.GetMapping(t).FindColumnWithPropertyName(p.Name).Name;

        internal static void Set(PropertyInfo p, object target, object value)
        {
            var t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
            if (value != null && !t.IsInstanceOfType(value))
                value = t == typeof(Guid) ? Guid.Parse(value.ToString()) : t == typeof(string) ? value.ToString() : Convert.ChangeType(value, t);
            if (value == null && p.PropertyType.IsValueType && Nullable.GetUnderlyingType(p.PropertyType) == null)
                value = Activator.CreateInstance(p.PropertyType);
            p.SetValue(target, value);
        }

        static IEnumerable<object> Items(Relation r, object e)
        {
            var v = r.Property.GetValue(e);
            if (v == null) return Enumerable.Empty<object>();
            return r.Many ? ((IEnumerable)v).Cast<object>().Where(o => o != null) : new[] { v };
        }

        // ---- reading ----

        internal static void LoadAll(SQLiteConnection c, object e, bool recursive, Dictionary<string, object> seen, bool onlyCascade = false)
        {
            seen = seen ?? new Dictionary<string, object>();
            seen[Id(c, e)] = e;
            foreach (var r in Of(e.GetType()))
                if (!onlyCascade || r.Cascades(CascadeOperation.CascadeRead))
                    Load(c, e, r, recursive, seen);
        }

        internal static void Load(SQLiteConnection c, object e, Relation r, bool recursive, Dictionary<string, object> seen)
        {
            var map = c.GetMapping(r.Other);
            bool deeper = recursive && r.Cascades(CascadeOperation.CascadeRead);
            if (r.Many)
            {
                var key = Key(c, e);
                var rows = key == null ? new List<object>()
                    : c.Query(map, $"select * from \"{map.TableName}\" where \"{Column(c, r.Other, r.ForeignKey)}\" = ?", key);
                IList list;
                if (r.Property.PropertyType.IsArray) list = Array.CreateInstance(r.Other, rows.Count);
                else list = (IList)Activator.CreateInstance(r.Property.PropertyType.IsInterface ? typeof(List<>).MakeGenericType(r.Other) : r.Property.PropertyType);
                for (int i = 0; i < rows.Count; i++)
                {
                    var row = Track(c, rows[i], deeper, seen);
                    if (list.IsFixedSize) list[i] = row; else list.Add(row);
                }
                r.Property.SetValue(e, list);
            }
            else
            {
                object row;
                if (r.KeyOnOwner)
                {
                    var fk = r.ForeignKey.GetValue(e);
                    row = fk == null ? null : c.Find(fk, map);
                }
                else
                {
                    var key = Key(c, e);
                    row = key == null ? null
                        : c.Query(map, $"select * from \"{map.TableName}\" where \"{Column(c, r.Other, r.ForeignKey)}\" = ? limit 1", key).FirstOrDefault();
                }
                r.Property.SetValue(e, row == null ? null : Track(c, row, deeper, seen));
            }
        }

        static string Id(SQLiteConnection c, object e) => e.GetType().FullName + "|" + (c.GetMapping(e.GetType()).PK?.GetValue(e) ?? RuntimeHelpers.GetHashCode(e));

        static object Track(SQLiteConnection c, object row, bool deeper, Dictionary<string, object> seen)
        {
            var id = Id(c, row);
            if (seen.TryGetValue(id, out var known)) return known;
            seen[id] = row;
            if (deeper) LoadAll(c, row, true, seen, onlyCascade: true);
            return row;
        }

        // ---- writing ----

        internal enum Mode { Insert, InsertOrReplace, Update }

        internal static void Write(SQLiteConnection c, object e, Mode mode, bool recursive, HashSet<object> done)
        {
            if (!done.Add(e)) return;
            var rels = Of(e.GetType()).Where(r => !r.Attribute.ReadOnly).ToList();
            var childMode = mode == Mode.Update ? Mode.InsertOrReplace : mode;
            foreach (var r in rels.Where(r => r.KeyOnOwner))
            {
                var other = r.Property.GetValue(e);
                if (other == null) continue;
                if (recursive && r.Cascades(CascadeOperation.CascadeInsert)) Write(c, other, childMode, true, done);
                else if (mode != Mode.Update && r.Cascades(CascadeOperation.CascadeInsert)) Row(c, other, childMode, done);
                Set(r.ForeignKey, e, Key(c, other));
            }
            if (mode == Mode.Update) c.Update(e);
            else if (mode == Mode.InsertOrReplace) c.InsertOrReplace(e);
            else c.Insert(e);
            var key = Key(c, e);
            foreach (var r in rels.Where(r => !r.KeyOnOwner))
            {
                var map = c.GetMapping(r.Other);
                var items = Items(r, e).ToList();
                foreach (var item in items)
                {
                    Set(r.ForeignKey, item, key);
                    if (recursive && r.Cascades(CascadeOperation.CascadeInsert)) Write(c, item, childMode, true, done);
                    else if (mode != Mode.Update && r.Cascades(CascadeOperation.CascadeInsert)) Row(c, item, childMode, done);
                    else c.Execute($"update \"{map.TableName}\" set \"{Column(c, r.Other, r.ForeignKey)}\" = ? where \"{map.PK.Name}\" = ?", r.ForeignKey.GetValue(item), Key(c, item));
                }
                // Children no longer held by the owner lose their link to it.
                if (r.Property.GetValue(e) == null) continue;
                var kept = items.Select(i => Key(c, i)).ToList();
                var fk = Column(c, r.Other, r.ForeignKey);
                c.Execute($"update \"{map.TableName}\" set \"{fk}\" = NULL where \"{fk}\" = ?" + (kept.Count > 0 ? $" and \"{map.PK.Name}\" not in ({string.Join(",", kept.Select(_ => "?"))})" : ""),
                    new[] { key }.Concat(kept).ToArray());
            }
        }

        // Without recursion a cascading child is written itself, but not its own relationships.
        static void Row(SQLiteConnection c, object e, Mode mode, HashSet<object> done)
        {
            if (!done.Add(e)) return;
            if (mode == Mode.Insert) c.Insert(e);
            else c.InsertOrReplace(e);
        }

        internal static void Delete(SQLiteConnection c, object e, bool recursive, HashSet<object> done)
        {
            if (!done.Add(e)) return;
            if (recursive)
                foreach (var r in Of(e.GetType()).Where(r => !r.Attribute.ReadOnly && r.Cascades(CascadeOperation.CascadeDelete)))
                    foreach (var item in Items(r, e).ToList())
                        Delete(c, item, true, done);
            c.Delete(e);
        }

        internal static void DeleteIds(SQLiteConnection c, Type t, IEnumerable<object> ids)
        {
            var map = c.GetMapping(t);
            foreach (var chunk in ids.Where(i => i != null).Chunk(500))
                c.Execute($"delete from \"{map.TableName}\" where \"{map.PK.Name}\" in ({string.Join(",", chunk.Select(_ => "?"))})", chunk);
        }

        internal static Relation Named(Type t, string property) =>
            Of(t).FirstOrDefault(r => r.Property.Name == property)
            ?? throw new IncorrectRelationshipException($"{t.Name}.{property} is not a relationship");
    }
}
