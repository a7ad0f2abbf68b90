using System;
using System.Deployment.Application;
using System.Threading.Tasks;

namespace Models
{
    /// <summary>
    /// Checks the ClickOnce deployment for updates every half hour; tells UpdateAvailableAction when one is out,
    /// and GetLatestVersion installs it and then calls RestartProgramAction. Outside ClickOnce it does nothing.
    /// </summary>
    public class ClickOnceUpdater
    {
        private static readonly Lazy<ClickOnceUpdater> _instance = new Lazy<ClickOnceUpdater>(() => new ClickOnceUpdater());
        private bool _started;

        public static ClickOnceUpdater Instance => _instance.Value;

        public Action UpdateAvailableAction { get; set; }
        public Action RestartProgramAction { get; set; }
        public TimeSpan CheckInterval { get; set; } = TimeSpan.FromMinutes(30);

        public async void StartUpdateAsync()
        {
            if (_started || !ApplicationDeployment.IsNetworkDeployed) return;
            _started = true;
            while (true)
            {
                try
                {
                    var info = await Task.Run(() => ApplicationDeployment.CurrentDeployment.CheckForDetailedUpdate());
                    if (info.UpdateAvailable)
                    {
                        UpdateAvailableAction?.Invoke();
                        return;
                    }
                }
                catch (DeploymentException) { }
                await Task.Delay(CheckInterval);
            }
        }

        /// <summary>Downloads and installs the newest version; true when one was installed.</summary>
        public Task<bool> GetLatestVersion()
        {
            return Task.Run(() =>
            {
                if (!ApplicationDeployment.IsNetworkDeployed) return false;
                bool updated = ApplicationDeployment.CurrentDeployment.Update();
                if (updated) RestartProgramAction?.Invoke();
                return updated;
            });
        }
    }
}
