// Stand-in plumbing for the cloud services (Firebase Realtime Database, ARCore cloud anchors): JSON files in
// CLOUD_STANDIN_DIR, read and rewritten under an exclusive lock file so several processes can share them.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace Firebase
{
    internal static class CloudStore
    {
        internal static string Dir
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("CLOUD_STANDIN_DIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "spacecraftar-cloud") : dir;
            }
        }

        // Reads the file's tree and, unless change is null, replaces it by change(tree); returns the (new) tree.
        internal static JsonNode Update(string file, Func<JsonNode, JsonNode> change)
        {
            var dir = Dir;
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, file);
            for (int attempt = 0; ; attempt++)
            {
                FileStream lockFile;
                try
                {
                    lockFile = new FileStream(path + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (attempt < 2000)
                {
                    Thread.Sleep(5);
                    continue;
                }
                using (lockFile)
                {
                    var text = File.Exists(path) ? File.ReadAllText(path) : "";
                    var root = Normalize(text.Trim().Length == 0 ? null : JsonNode.Parse(text));
                    if (change == null)
                    {
                        return root;
                    }
                    root = Normalize(change(root));
                    var temp = path + ".tmp";
                    File.WriteAllText(temp, root == null ? "{}" : root.ToJsonString());
                    File.Move(temp, path, true);
                    return root;
                }
            }
        }

        // Firebase's shape: no nulls, no empty objects (a node without children does not exist), arrays as index-keyed objects.
        internal static JsonNode Normalize(JsonNode node)
        {
            if (node is JsonArray array)
            {
                var obj = new JsonObject();
                var items = array.ToList();
                array.Clear();
                for (int i = 0; i < items.Count; i++)
                {
                    obj[i.ToString()] = items[i];
                }
                node = obj;
            }
            if (node is JsonObject o)
            {
                foreach (var pair in o.ToList())
                {
                    var child = Normalize(pair.Value);
                    if (child != pair.Value)
                    {
                        o.Remove(pair.Key);
                        if (child != null)
                        {
                            o[pair.Key] = child;
                        }
                    }
                }
                return o.Count == 0 ? null : o;
            }
            return node == null || node.GetValueKind() == JsonValueKind.Null ? null : node;
        }
    }
}
