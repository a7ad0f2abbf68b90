using System.Collections.Generic;

namespace Models.Interfaces
{
    /// <summary>Values kept on this machine for the Windows user (outside the settings stored on the server).</summary>
    public interface IUserSettings
    {
        /// <summary>The stored value, or null when none is stored.</summary>
        string Get(string name);

        void Set(string name, string value);

        /// <summary>Writes the values to the store.</summary>
        void Save();
    }
}

namespace Models.DesignModels
{
    /// <summary>The user settings the XAML designer works with: held in memory, never written.</summary>
    public class DesignUserSettings : Models.Interfaces.IUserSettings
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public string Get(string name) => name != null && _values.TryGetValue(name, out var value) ? value : null;

        public void Set(string name, string value) => _values[name] = value;

        public void Save()
        {
            Saved = true;
        }

        public bool Saved { get; private set; }
    }
}
