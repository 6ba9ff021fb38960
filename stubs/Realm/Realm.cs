// Small working replacement for Realm: objects are kept per realm file, a JSON file under the
// device's data folder, and written to it when a write commits. As in Realm, an instance serves
// only the thread that opened it, and a removed object can't be added again. Only the calls the
// app makes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Realms
{
    public class RealmObject
    {
        internal bool Removed;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class IndexedAttribute : Attribute
    {
    }

    public class RealmConfiguration
    {
        public RealmConfiguration(string optionalPath = null)
        {
            DatabasePath = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "", optionalPath ?? "default.realm");
        }

        public string DatabasePath { get; }
    }

    public class RealmException : Exception
    {
        public RealmException(string message) : base(message)
        {
        }
    }

    public class Transaction : IDisposable
    {
        readonly Realm realm;

        internal Transaction(Realm realm)
        {
            this.realm = realm;
        }

        public void Commit() => realm.Save();

        /// <summary>
        /// Does nothing, so changes made without Commit stay in the in-memory tables and reach the
        /// file at the next Save; Realm rolls back an uncommitted transaction on Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Realm
    {
        readonly string path;
        readonly JObject file;
        readonly Thread thread = Thread.CurrentThread;
        readonly Dictionary<Type, Dictionary<object, object>> tables = new Dictionary<Type, Dictionary<object, object>>();

        Realm(RealmConfiguration config)
        {
            path = config.DatabasePath;
            file = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        public static Realm GetInstance(RealmConfiguration config = null) => new Realm(config ?? new RealmConfiguration());

        public static void DeleteRealm(RealmConfiguration configuration) => File.Delete(configuration.DatabasePath);

        public Transaction BeginWrite() => new Transaction(Check());

        public void Write(Action action)
        {
            using (var transaction = BeginWrite())
            {
                action();
                transaction.Commit();
            }
        }

        /// <summary>
        /// Works outside a write transaction, as do Remove and RemoveAll, whereas Realm throws when
        /// objects are changed without one.
        /// </summary>
        public void Add<T>(T obj, bool update = false) where T : RealmObject
        {
            Check();
            var table = Table(typeof(T));
            object key = Key(obj);
            if (obj.Removed)
            {
                throw new RealmException("The object with primary key " + key + " has been removed");
            }
            if (!update && table.ContainsKey(key))
            {
                throw new RealmException("An object with primary key " + key + " already exists");
            }
            table[key] = obj;
        }

        public T Find<T>(long? primaryKey) where T : RealmObject
        {
            Check();
            return Table(typeof(T)).TryGetValue(primaryKey, out var obj) ? (T)obj : null;
        }

        /// <summary>
        /// Returns a list copied at the call, which later Add or Remove calls leave unchanged,
        /// unlike Realm's live query results.
        /// </summary>
        public IQueryable<T> All<T>() where T : RealmObject
        {
            Check();
            return Table(typeof(T)).Values.Cast<T>().ToList().AsQueryable();
        }

        public void RemoveAll<T>() where T : RealmObject
        {
            Check();
            foreach (var obj in Table(typeof(T)).Values.ToList())
            {
                Remove((RealmObject)obj);
            }
        }

        public void Remove(RealmObject obj)
        {
            Check();
            obj.Removed = true;
            Table(obj.GetType()).Remove(Key(obj));
        }

        Realm Check()
        {
            if (Thread.CurrentThread != thread)
            {
                throw new RealmException("Realm accessed from incorrect thread");
            }
            return this;
        }

        Dictionary<object, object> Table(Type type)
        {
            if (!tables.TryGetValue(type, out var table))
            {
                table = new Dictionary<object, object>();
                foreach (var item in (file[type.FullName] as JArray) ?? new JArray())
                {
                    var obj = item.ToObject(type);
                    table[Key(obj)] = obj;
                }
                tables[type] = table;
            }
            return table;
        }

        static object Key(object obj)
        {
            var key = obj.GetType().GetProperties().FirstOrDefault(p => p.GetCustomAttribute<PrimaryKeyAttribute>() != null);
            return key != null ? key.GetValue(obj) : Guid.NewGuid();
        }

        internal void Save()
        {
            foreach (var table in tables)
            {
                file[table.Key.FullName] = JArray.FromObject(table.Value.Values);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, file.ToString(Formatting.None));
        }
    }
}
