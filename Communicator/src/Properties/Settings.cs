/*
 * Holds read-only, application-scoped settings. Each property reads its value by its own name from
 * ApplicationSettingsBase, so a property's name must match its setting key. When the configuration
 * file gives no value, the DefaultSettingValue is used. The program reads every value through the
 * one shared Default instance. TokenStore and UserSettings build their file paths from
 * CommunicatorName.
 */
using System.Configuration;

namespace Communicator.Properties
{
    /// <summary>
    /// The program's settings. The addresses point at this machine's stand-ins (README.md);
    /// a deployment changes them in Communicator.exe.config.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that use from several threads is serialized.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Names the folder under the user's application data that holds the token and user
        /// settings files. Changing it makes files saved earlier no longer found.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("Communicator")]
        public string CommunicatorName => (string)this[nameof(CommunicatorName)];

        /// <summary>
        /// Kept as a string like every setting here, so callers parse it themselves.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("1")]
        public string WLoperator => (string)this[nameof(WLoperator)];

        /// <summary>
        /// The identity, gateway and log base addresses are application scoped and have no setters,
        /// so only the configuration file can change them.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("http://127.0.0.1:5080/identity")]
        public string IdentityUrl => (string)this[nameof(IdentityUrl)];

        [ApplicationScopedSetting, DefaultSettingValue("http://127.0.0.1:5080/gateway")]
        public string GatewayURL => (string)this[nameof(GatewayURL)];

        [ApplicationScopedSetting, DefaultSettingValue("http://127.0.0.1:5080/log")]
        public string LogURL => (string)this[nameof(LogURL)];

        /// <summary>Base address of the service-path look-up (CommunicatorHandler.GetPaths).</summary>
        [ApplicationScopedSetting, DefaultSettingValue("http://127.0.0.1:5080")]
        public string DiscoverURL => (string)this[nameof(DiscoverURL)];

        /// <summary>The Google sign-in and contacts addresses and OAuth client of the Google import (GoogleHandler).</summary>
        [ApplicationScopedSetting, DefaultSettingValue("communicator")]
        public string GoogleClientID => (string)this[nameof(GoogleClientID)];

        /// <summary>
        /// Like GoogleTokenURL and GooglePeopleURL, this is replaced per deployment in the
        /// configuration file and cannot be changed at run time.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("http://127.0.0.1:5080/google/auth")]
        public string GoogleAuthURL => (string)this[nameof(GoogleAuthURL)];

        [ApplicationScopedSetting, DefaultSettingValue("http://127.0.0.1:5080/google/token")]
        public string GoogleTokenURL => (string)this[nameof(GoogleTokenURL)];

        [ApplicationScopedSetting, DefaultSettingValue("http://127.0.0.1:5080/google")]
        public string GooglePeopleURL => (string)this[nameof(GooglePeopleURL)];
    }
}
