/*
 * Keeps named string values for the Windows user. The constructor reads the JSON file once into a
 * dictionary, and Get and Set work only on that dictionary in memory. Changes are lost unless Save
 * writes them back. A missing file, or one holding JSON null, starts the dictionary empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Communicator.Properties;
using Models.Interfaces;
using Newtonsoft.Json;

namespace Communicator.Impl
{
    /// <summary>
    /// The Windows user's own values, kept as JSON in a file under the user's application data.
    /// </summary>
    public class UserSettings : IUserSettings
    {
        private readonly string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            Settings.Default.CommunicatorName, "usersettings.json");
        /// <summary>
        /// Also serves as the lock for Get, Set and the serialization in Save.
        /// </summary>
        private readonly Dictionary<string, string> values;

        public UserSettings()
        {
            values = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        public string Get(string name)
        {
            // A null name gives null instead of the exception TryGetValue would throw, and an
            // unknown name also gives null.
            lock (values)
                return name != null && values.TryGetValue(name, out string value) ? value : null;
        }

        public void Set(string name, string value)
        {
            lock (values)
                values[name] = value;
        }

        public void Save()
        {
            string json;
            lock (values)
                json = JsonConvert.SerializeObject(values, Formatting.Indented);
            // The file is written outside the lock, from the JSON taken while it was held.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, json);
        }
    }
}
