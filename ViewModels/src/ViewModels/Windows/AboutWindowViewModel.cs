/*
 * About: the product, its version (the ClickOnce version when deployed so) and the copyright.
 */
using System;
using System.Deployment.Application;
using System.Reflection;
using GalaSoft.MvvmLight;
using ViewModels.Globals;

namespace ViewModels
{
    /// <summary>
    /// Every value is read on access; nothing is cached.
    /// </summary>
    public class AboutWindowViewModel : ViewModelBase
    {
        public AboutWindowViewModel(IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;
        }

        public IGlobalProperty GlobalProperty { get; }

        public string ProductName => GlobalProperty.WlProductName;

        /// <summary>
        /// Uses the ClickOnce deployment version when the app runs network-deployed. Otherwise it
        /// uses the entry assembly's version, or the executing assembly's when there is no entry
        /// assembly.
        /// </summary>
        public string Version => (ApplicationDeployment.IsNetworkDeployed
            ? ApplicationDeployment.CurrentDeployment.CurrentVersion
            : (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version).ToString();

        /// <summary>
        /// The year comes from the local clock at each read.
        /// </summary>
        public string CopyRight => $"Copyright {GlobalProperty.WlCompany} © {DateTime.Now.Year}";
    }
}
