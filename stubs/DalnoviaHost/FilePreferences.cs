// Stand-in for the Android head's IPreferences implementation (the phone's shared preferences):
// a small JSON file of string keys and values, so a signed-in user stays signed in across starts.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace DalnoviaHost
{
    public class FilePreferences : Dalnovia.Common.IPreferences
    {
        readonly string path;
        readonly object gate = new object();

        public FilePreferences(string path)
        {
            this.path = Path.GetFullPath(path);
        }

        public void Set(string key, string value)
        {
            lock (gate)
            {
                var values = Load();
                values[key] = value;
                Save(values);
            }
        }

        /// <summary>The stored value, or null when the key is missing.</summary>
        public string Get(string key)
        {
            lock (gate)
                return Load().TryGetValue(key, out var value) ? value : null;
        }

        public void Delete(string key)
        {
            lock (gate)
            {
                var values = Load();
                if (values.Remove(key))
                    Save(values);
            }
        }

        Dictionary<string, string> Load()
        {
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            var text = File.ReadAllText(path);
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(text) ?? new Dictionary<string, string>();
        }

        void Save(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(values, Formatting.Indented));
            File.Move(temp, path, true);
        }
    }
}
