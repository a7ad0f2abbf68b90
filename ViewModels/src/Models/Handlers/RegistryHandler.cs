using System;
using System.IO;
using System.Reflection;
using ViewModels.Globals;

namespace Models.Handlers
{
    /// <summary>Where Windows finds this program: the ClickOnce start-menu shortcut named after the settings folder.</summary>
    public class RegistryHandler
    {
        private readonly IGlobalProperty _globalProperty;
        private readonly string _settingsFolder;

        public RegistryHandler(IGlobalProperty globalProperty, string settingsFolder)
        {
            _globalProperty = globalProperty;
            _settingsFolder = settingsFolder;
        }

        /// <summary>The program to start (on restart or with Windows): the .appref-ms shortcut, else this executable.</summary>
        public string GetStartupProgramName()
        {
            string programs = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            string shortcut = _settingsFolder + ".appref-ms";

            string app = Path.Combine(programs, _globalProperty.WlCompany ?? string.Empty, shortcut);
            if (!File.Exists(app))
                app = Path.Combine(programs, _settingsFolder, shortcut);
            if (!File.Exists(app))
                app = Assembly.GetEntryAssembly().Location;

            return app;
        }
    }
}
