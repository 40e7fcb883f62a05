// Stand-in for the Firebase Realtime Database for Unity (Firebase.Database): one JSON tree in
// CLOUD_STANDIN_DIR/database.json shared by every instance on this machine; listeners poll it each frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        private const string File = "database.json";
        private static readonly FirebaseDatabase instance = new FirebaseDatabase();
        private static readonly object sync = new object();
        private static readonly List<Watcher> watchers = new List<Watcher>();
        private static readonly List<string[]> removeOnQuit = new List<string[]>();
        private static bool offline;

        private class Watcher
        {
            public DatabaseReference Reference;
            public EventHandler<ValueChangedEventArgs> Handler;
            public bool Fired;
            public string Last;
        }

        static FirebaseDatabase()
        {
            Engine.Tick += Poll;
            Engine.Quitting += () =>
            {
                string[][] paths;
                lock (sync)
                {
                    paths = removeOnQuit.ToArray();
                    removeOnQuit.Clear();
                }
                if (paths.Length > 0)
                {
                    CloudStore.Update(File, root => paths.Aggregate(root, (tree, path) => Put(tree, path, 0, null)));
                }
            };
            Engine.Resetting += () =>
            {
                lock (sync)
                {
                    offline = false;
                    watchers.Clear();
                    removeOnQuit.Clear();
                }
            };
        }

        public static FirebaseDatabase DefaultInstance
        {
            get { return instance; }
        }

        public DatabaseReference RootReference
        {
            get { return new DatabaseReference(new string[0]); }
        }

        public DatabaseReference GetReference(string path)
        {
            return RootReference.Child(path);
        }

        /// <summary>
        /// Only sets a flag, which an engine reset clears. Until then, every read, write and
        /// OnDisconnect call gives a faulted task, and listeners stop hearing changes. Firebase
        /// instead keeps writes made offline locally and sends them when it reconnects.
        /// </summary>
        public void GoOffline()
        {
            offline = true;
        }

        // Runs an operation as the server would: a completed task while online, a faulted one while offline.
        internal static Task<T> Call<T>(Func<T> operation)
        {
            if (offline)
            {
                return Task.FromException<T>(new InvalidOperationException("The database is offline."));
            }
            try
            {
                return Task.FromResult(operation());
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }

        internal static Task Write(string[] path, JsonNode value)
        {
            return Call(() => CloudStore.Update(File, root => Put(root, path, 0, value)));
        }

        internal static JsonNode Read(string[] path)
        {
            return Get(CloudStore.Update(File, null), path);
        }

        internal static void RemoveOnQuit(string[] path)
        {
            lock (sync)
            {
                removeOnQuit.Add(path);
            }
        }

        internal static void Watch(DatabaseReference reference, EventHandler<ValueChangedEventArgs> handler, bool add)
        {
            lock (sync)
            {
                if (add)
                {
                    watchers.Add(new Watcher { Reference = reference, Handler = handler });
                }
                else
                {
                    watchers.RemoveAll(w => w.Reference.Path.SequenceEqual(reference.Path) && w.Handler == handler);
                }
            }
        }

        private static JsonNode Put(JsonNode node, string[] path, int index, JsonNode value)
        {
            if (index == path.Length)
            {
                return CloudStore.Normalize(value);
            }
            var obj = node as JsonObject ?? new JsonObject();
            obj.TryGetPropertyValue(path[index], out var child);
            obj.Remove(path[index]);
            var changed = Put(child, path, index + 1, value);
            if (changed != null)
            {
                obj[path[index]] = changed;
            }
            return obj.Count == 0 ? null : obj;
        }

        internal static JsonNode Get(JsonNode node, IEnumerable<string> path)
        {
            foreach (var key in path)
            {
                node = node is JsonObject obj && obj.TryGetPropertyValue(key, out var child) ? child : null;
            }
            return node;
        }

        // Each frame (while online) a listener whose value is new to it hears it.
        private static void Poll()
        {
            Watcher[] current;
            lock (sync)
            {
                current = watchers.ToArray();
            }
            if (current.Length == 0 || offline)
            {
                return;
            }
            var root = CloudStore.Update(File, null);
            foreach (var w in current)
            {
                var node = Get(root, w.Reference.Path);
                var json = node == null ? null : node.ToJsonString();
                if (w.Fired && json == w.Last)
                {
                    continue;
                }
                lock (sync)
                {
                    if (!watchers.Contains(w))
                    {
                        continue;
                    }
                }
                w.Fired = true;
                w.Last = json;
                Engine.Guard(() => w.Handler(w.Reference, new ValueChangedEventArgs(new DataSnapshot(w.Reference, node))));
            }
        }
    }

    public class DatabaseReference
    {
        internal readonly string[] Path;

        internal DatabaseReference(string[] path)
        {
            Path = path;
        }

        public string Key
        {
            get { return Path.Length == 0 ? null : Path[Path.Length - 1]; }
        }

        /// <summary>
        /// Splits on '/' and drops empty segments without checking the keys' characters. Firebase
        /// throws on keys holding '.', '#', '$', '[' or ']'.
        /// </summary>
        public DatabaseReference Child(string pathString)
        {
            return new DatabaseReference(Path.Concat(pathString.Split('/', StringSplitOptions.RemoveEmptyEntries)).ToArray());
        }

        public Task SetValueAsync(object value)
        {
            return FirebaseDatabase.Write(Path, value == null ? null : JsonSerializer.SerializeToNode(value, value.GetType()));
        }

        public Task SetRawJsonValueAsync(string json)
        {
            return FirebaseDatabase.Write(Path, JsonNode.Parse(json));
        }

        public Task RemoveValueAsync()
        {
            return FirebaseDatabase.Write(Path, null);
        }

        public Task<DataSnapshot> GetValueAsync()
        {
            return FirebaseDatabase.Call(() => new DataSnapshot(this, FirebaseDatabase.Read(Path)));
        }

        public OnDisconnect OnDisconnect()
        {
            return new OnDisconnect(Path);
        }

        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add { FirebaseDatabase.Watch(this, value, true); }
            remove { FirebaseDatabase.Watch(this, value, false); }
        }
    }

    // Operations the server runs when this client goes away (here: when the app quits).
    public class OnDisconnect
    {
        private readonly string[] path;

        internal OnDisconnect(string[] path)
        {
            this.path = path;
        }

        public Task RemoveValue()
        {
            return FirebaseDatabase.Call(() =>
            {
                FirebaseDatabase.RemoveOnQuit(path);
                return true;
            });
        }
    }

    public class DataSnapshot
    {
        private readonly JsonNode node;

        internal DataSnapshot(DatabaseReference reference, JsonNode node)
        {
            Reference = reference;
            this.node = node;
        }

        public DatabaseReference Reference { get; private set; }
        public string Key { get { return Reference.Key; } }
        public bool Exists { get { return node != null; } }
        public long ChildrenCount { get { return node is JsonObject obj ? obj.Count : 0; } }

        /// <summary>
        /// Children come in the stored JSON object's order, not sorted by key as Firebase gives
        /// them. Put moves a rewritten key to the end of its object.
        /// </summary>
        public IEnumerable<DataSnapshot> Children
        {
            get
            {
                var obj = node as JsonObject;
                return obj == null ? new DataSnapshot[0] : obj.Select(p => new DataSnapshot(Reference.Child(p.Key), p.Value)).ToArray();
            }
        }

        public object Value
        {
            get { return ToValue(node); }
        }

        public DataSnapshot Child(string path)
        {
            var child = Reference.Child(path);
            return new DataSnapshot(child, FirebaseDatabase.Get(node, child.Path.Skip(Reference.Path.Length)));
        }

        public string GetRawJsonValue()
        {
            return node == null ? null : node.ToJsonString();
        }

        // As Firebase gives values: objects as Dictionary<string, object>, whole numbers as long, others as double.
        private static object ToValue(JsonNode n)
        {
            if (n is JsonObject obj)
            {
                return obj.ToDictionary(p => p.Key, p => ToValue(p.Value));
            }
            if (n == null)
            {
                return null;
            }
            switch (n.GetValueKind())
            {
                case JsonValueKind.String:
                    return n.GetValue<string>();
                case JsonValueKind.Number:
                    var text = n.ToJsonString();
                    return long.TryParse(text, out var whole) ? whole : (object)double.Parse(text, CultureInfo.InvariantCulture);
                default:
                    return n.GetValueKind() == JsonValueKind.True;
            }
        }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        internal ValueChangedEventArgs(DataSnapshot snapshot)
        {
            Snapshot = snapshot;
        }

        public DataSnapshot Snapshot { get; private set; }
    }
}
