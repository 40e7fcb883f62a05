// Stand-in for Unity's WWW, Caching and AssetBundle: files and file:// URLs are read, http(s) is fetched with HttpClient;
// the result lands on the main thread in a later frame. WWW_REWRITE="FROM=TO" swaps a URL prefix first.
// A bundle is a text file naming its placeholder models (each with a sphere collider round it), one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient Http = new HttpClient();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        byte[] data = Array.Empty<byte>();
        AssetBundle bundle;
        bool bundleRead;

        public WWW(string url)
        {
            this.url = url;
            string u = url ?? "";
            string rule = Environment.GetEnvironmentVariable("WWW_REWRITE");
            int eq = rule?.IndexOf('=') ?? -1;
            if (eq > 0 && u.StartsWith(rule.Substring(0, eq), StringComparison.Ordinal))
                u = rule.Substring(eq + 1) + u.Substring(eq);
            if (u.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || u.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                Task.Run(() => Fetch(u));
                return;
            }
            if (u.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                u = u.Substring(7);
            int q = u.IndexOf('?');
            string path = q >= 0 ? u.Substring(0, q) : u;
            Engine.RunOnMainThread(() =>
            {
                try
                {
                    Finish(File.ReadAllBytes(path), null);
                }
                catch (Exception)
                {
                    Finish(null, "Couldn't open file " + path);
                }
            });
        }

        public string url { get; }
        public bool isDone { get; private set; }
        /// <summary>
        /// Jumps from 0 straight to 1 when the result lands, unlike Unity's WWW, which reports the
        /// downloaded fraction in between.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public string error { get; private set; }
        public byte[] bytes => data;
        public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
        public override bool keepWaiting => !isDone;

        public AssetBundle assetBundle
        {
            get
            {
                if (isDone && !bundleRead)
                {
                    bundleRead = true;
                    bundle = error == null ? AssetBundle.Parse(data, url) : null;
                }
                return bundle;
            }
        }

        /// <summary>
        /// The version is ignored and nothing is cached, unlike Unity, which keeps the downloaded
        /// bundle and reuses it for the same URL and version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

        public void Dispose() => cancel.Cancel();

        async Task Fetch(string u)
        {
            byte[] body = null;
            string err;
            try
            {
                using (HttpResponseMessage r = await Http.GetAsync(u, cancel.Token))
                {
                    err = r.IsSuccessStatusCode ? null : (int)r.StatusCode + " " + r.ReasonPhrase;
                    body = await r.Content.ReadAsByteArrayAsync(cancel.Token);
                }
            }
            catch (Exception e)
            {
                err = e.Message;
            }
            Engine.RunOnMainThread(() => Finish(body, err));
        }

        void Finish(byte[] body, string err)
        {
            data = err == null && body != null ? body : Array.Empty<byte>();
            error = err;
            isDone = true;
        }
    }

    public static class Caching
    {
        /// <summary>
        /// Does nothing and always reports success, since this stub caches nothing to clear.
        /// </summary>
        public static bool ClearCache() => true;
    }

    public class AssetBundle : Object
    {
        readonly List<string> names = new List<string>();
        readonly Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();
        GameObject holder;
        bool unloaded;

        AssetBundle()
        {
        }

        // Null for data that is not a list of names (empty or binary).
        internal static AssetBundle Parse(byte[] data, string source)
        {
            if (data == null || data.Length == 0 || Array.IndexOf(data, (byte)0) >= 0)
                return null;
            var b = new AssetBundle { name = Path.GetFileNameWithoutExtension((source ?? "").Split('?')[0]) };
            foreach (string line in Encoding.UTF8.GetString(data).TrimStart('\uFEFF').Split('\n'))
                if (line.Trim().Length > 0)
                    b.names.Add(line.Trim());
            return b;
        }

        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? Parse(File.ReadAllBytes(path), path) : null;

        public string[] GetAllAssetNames() => names.ConvertAll(n => n.ToLowerInvariant()).ToArray();

        // The placeholder prefab: the named object with one "Model" child at scale 0.1 carrying a sphere collider of radius 1.5
        // round the model, kept under an inactive holder.
        public Object LoadAsset(string name)
        {
            string n = unloaded ? null : names.Find(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase));
            if (n == null)
                return null;
            if (loaded.TryGetValue(n, out GameObject prefab) && prefab)
                return prefab;
            if (!holder)
            {
                holder = new GameObject(this.name + " (AssetBundle)");
                holder.SetActive(false);
            }
            prefab = new GameObject(n);
            prefab.transform.SetParent(holder.transform);
            var model = new GameObject("Model");
            model.transform.SetParent(prefab.transform);
            model.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            model.AddComponent<SphereCollider>().radius = 1.5f;
            return loaded[n] = prefab;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            unloaded = true;
            if (unloadAllLoadedObjects)
            {
                foreach (GameObject prefab in loaded.Values)
                    Destroy(prefab);
                if (holder)
                    Destroy(holder);
            }
            loaded.Clear();
            Destroy(this);
        }
    }
}
