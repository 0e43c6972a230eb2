// Stand-in for Silverlight's IsolatedStorageSettings: a key/value store per application
// (and per site), kept in a JSON file under Silverlight.Hosting.Storage.Folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Silverlight.Hosting;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        static IsolatedStorageSettings application, site;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly string file;

        IsolatedStorageSettings(string file)
        {
            this.file = file;
            Load();
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return application ?? (application = new IsolatedStorageSettings(Storage.FileFor("application"))); }
        }

        public static IsolatedStorageSettings SiteSettings
        {
            get { return site ?? (site = new IsolatedStorageSettings(Storage.FileFor("site"))); }
        }

        /// <summary>Forgets the loaded stores (the host's next start reads them again).</summary>
        internal static void Reset()
        {
            application = site = null;
        }

        public int Count { get { return values.Count; } }
        public ICollection Keys { get { return values.Keys; } }

        public object this[string key]
        {
            get
            {
                object v;
                if (!values.TryGetValue(key, out v)) throw new KeyNotFoundException(key);
                return v;
            }
            set { values[key] = value; }
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return values.Remove(key);
        }

        public void Save()
        {
            var stored = new Dictionary<string, string[]>();
            foreach (var kv in values)
            {
                // Keys holding null are left out of the file, so they are gone after a reload.
                // Silverlight's store, which serializes the whole dictionary, keeps them.
                if (kv.Value == null) continue;
                // Each value is stored as System.Text.Json text beside its type name. Silverlight
                // uses DataContractSerializer, so what round-trips can differ.
                stored[kv.Key] = new[] { kv.Value.GetType().AssemblyQualifiedName, JsonSerializer.Serialize(kv.Value, kv.Value.GetType()) };
            }
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonSerializer.Serialize(stored));
        }

        void Load()
        {
            if (!File.Exists(file)) return;
            var stored = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file));
            foreach (var kv in stored)
            {
                var type = Type.GetType(kv.Value[0]);
                if (type != null) values[kv.Key] = JsonSerializer.Deserialize(kv.Value[1], type);
            }
        }
    }
}

namespace Silverlight.Hosting
{
    /// <summary>Where isolated storage lives: a folder set by the host (default: the user's data folder).</summary>
    public static class Storage
    {
        static string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "silverlight-host");

        public static string Folder
        {
            get { return folder; }
            set
            {
                folder = value;
                System.IO.IsolatedStorage.IsolatedStorageSettings.Reset();
            }
        }

        internal static string FileFor(string store)
        {
            return Path.Combine(folder, store + ".json");
        }
    }
}
