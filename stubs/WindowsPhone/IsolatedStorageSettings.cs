// Stands in for Silverlight's IsolatedStorageSettings: values kept as JSON in a file of the
// application's isolated store, written by Save and read back when an application first uses them.
using System.Collections.Generic;
using System.Text.Json;
using System.Windows;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };
        private static IsolatedStorageSettings settings;
        private static Application owner;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                // A new Application starts a fresh instance read back from the file, so values
                // added but not saved are lost; Silverlight keeps one instance for the app's whole
                // life.
                if (owner != Application.Current)
                {
                    owner = Application.Current;
                    settings = Load();
                }
                return settings;
            }
        }

        private static IsolatedStorageSettings Load()
        {
            var loaded = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(FileName))
                {
                    using (var file = store.OpenFile(FileName, FileMode.Open))
                    {
                        foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(file))
                        {
                            loaded.values[pair.Key] = pair.Value;
                        }
                    }
                }
            }
            return loaded;
        }

        public void Add(string key, object value)
        {
            values.Add(key, value);
        }

        public bool Remove(string key)
        {
            return values.Remove(key);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            value = default;
            if (!values.TryGetValue(key, out object found))
            {
                return false;
            }
            if (found is JsonElement json)
            {
                // Values read from the file stay JsonElement until the first TryGetValue, which
                // fixes their type to T; Silverlight restores them with the types they were saved
                // with.
                values[key] = found = json.Deserialize<T>(Options);
            }
            value = (T)found;
            return true;
        }

        public void Save()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var file = store.CreateFile(FileName))
            {
                JsonSerializer.Serialize(file, values, Options);
            }
        }
    }
}
