// Stand-in for the servers' database: seed data plus everything uploaded, kept in memory and in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorveLor.Server
{
    public class Store
    {
        readonly object _lock = new object();
        readonly string _file;
        public JObject Seed { get; }
        // type name -> id -> entity
        readonly Dictionary<string, Dictionary<string, JObject>> _entities = new(StringComparer.OrdinalIgnoreCase);
        // users, devices, refresh tokens, logs: one list per name
        readonly Dictionary<string, JArray> _lists = new(StringComparer.OrdinalIgnoreCase);

        static readonly Dictionary<string, string> Aliases = new(StringComparer.OrdinalIgnoreCase)
        {
            ["WoundcareProgress"] = "WoundcareProgres",
            ["WoundcareWoundProgress"] = "WoundcareWoundProgres",
            ["Medicines"] = "Medicine",
            ["scheduled-bookings"] = "ScheduledBooking",
        };

        public Store(string seedFile, string dataDir)
        {
            Directory.CreateDirectory(dataDir);
            _file = Path.Combine(dataDir, "store.json");
            Seed = JObject.Parse(File.ReadAllText(seedFile));
            foreach (var p in ((JObject)Seed["Entities"]).Properties())
                foreach (JObject e in p.Value)
                    Put(p.Name, e, save: false);
            _lists["Users"] = (JArray)Seed["Users"].DeepClone();
            if (File.Exists(_file))
            {
                var saved = JObject.Parse(File.ReadAllText(_file));
                foreach (var p in ((JObject)saved["Entities"]).Properties())
                    foreach (var e in ((JObject)p.Value).Properties())
                        Put(p.Name, (JObject)e.Value, save: false);
                foreach (var p in ((JObject)saved["Lists"]).Properties())
                    _lists[p.Name] = (JArray)p.Value;
            }
        }

        public static string TypeName(string t) => Aliases.TryGetValue(t, out var a) ? a : t;

        public static string IdOf(JObject e) => (e.GetValue("Id", StringComparison.OrdinalIgnoreCase) ?? e.GetValue("messageId", StringComparison.OrdinalIgnoreCase))?.ToString().ToLowerInvariant();

        public JObject Put(string type, JObject e, bool save = true)
        {
            lock (_lock)
            {
                type = TypeName(type);
                if (string.IsNullOrEmpty(IdOf(e)) || IdOf(e) == Guid.Empty.ToString()) e["Id"] = Guid.NewGuid();
                if (!_entities.TryGetValue(type, out var d)) _entities[type] = d = new Dictionary<string, JObject>();
                e["ServerCreated"] = true;
                d[IdOf(e)] = e;
                if (save) Save();
                return e;
            }
        }

        public bool Remove(string type, Guid id)
        {
            lock (_lock)
            {
                var ok = _entities.TryGetValue(TypeName(type), out var d) && d.Remove(id.ToString());
                if (ok) Save();
                return ok;
            }
        }

        public JObject Get(string type, Guid? id)
        {
            lock (_lock)
                return id != null && _entities.TryGetValue(TypeName(type), out var d) && d.TryGetValue(id.ToString(), out var e) ? (JObject)e.DeepClone() : null;
        }

        public List<JObject> All(string type, Func<JObject, bool> where = null)
        {
            lock (_lock)
                return _entities.TryGetValue(TypeName(type), out var d)
                    ? d.Values.Where(e => where == null || where(e)).Select(e => (JObject)e.DeepClone()).ToList()
                    : new List<JObject>();
        }

        public JArray List(string name)
        {
            lock (_lock)
            {
                if (!_lists.TryGetValue(name, out var l)) _lists[name] = l = new JArray();
                return l;
            }
        }

        public void Add(string name, JToken item)
        {
            lock (_lock) { List(name).Add(item); Save(); }
        }

        public void Take(string name, Func<JToken, bool> which)
        {
            lock (_lock) { foreach (var t in List(name).Where(which).ToList()) t.Remove(); Save(); }
        }

        public void Save()
        {
            lock (_lock)
            {
                var ents = new JObject();
                foreach (var kv in _entities) ents[kv.Key] = new JObject(kv.Value.Select(e => new JProperty(e.Key, e.Value)));
                var root = new JObject { ["Entities"] = ents, ["Lists"] = new JObject(_lists.Select(l => new JProperty(l.Key, l.Value))) };
                File.WriteAllText(_file + ".tmp", root.ToString(Formatting.None));
                File.Move(_file + ".tmp", _file, true);
            }
        }
    }

    public static class JExt
    {
        public static JToken P(this JObject o, string name) => o?.GetValue(name, StringComparison.OrdinalIgnoreCase);
        public static string S(this JObject o, string name) => o.P(name)?.Type is null or JTokenType.Null ? null : o.P(name).ToString();
        public static Guid? G(this JObject o, string name) => Guid.TryParse(o.S(name), out var g) ? g : null;
        public static bool Is(this JObject o, string name, Guid? id) => id != null && o.G(name) == id;
    }
}
