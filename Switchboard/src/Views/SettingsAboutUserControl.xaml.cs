using System;
using System.Deployment.Application;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Controls;
using ViewModels;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for SettingsAboutUserControl.xaml
    /// </summary>
    public partial class SettingsAboutUserControl : UserControl
    {
        public string CopyRightText
        {
            get 
            {
                // With no DataContext the company part is empty, and the line keeps only the fixed
                // words and the year.
                string company = DataContext!=null ? (DataContext as SettingsViewModel).GlobalProperty.WlCompany : ""; ; 
                return "Copyright " + company +" © " + DateTime.Now.Year.ToString();  
            }
        }

        public SettingsAboutUserControl()
        {
            InitializeComponent();
            string strProductVersion = "";

            bool boolVersionAccessable = false;

            // CurrentDeployment throws when the application is not network deployed. The empty
            // catch then leaves the flag false, and the assembly version is used instead.
            try
            {
                if (!Debugger.IsAttached)
                    if (ApplicationDeployment.CurrentDeployment != null)
                        boolVersionAccessable = true;
            }
            catch
            {
            }

            if (boolVersionAccessable)
            {
                Version version = ApplicationDeployment.CurrentDeployment.CurrentVersion;
                strProductVersion = version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString() + "." + version.Revision.ToString();
            }
            else
            {
                // The full name is parsed back into an AssemblyName to read its Version, which is
                // formatted as Major.Minor.Build.Revision, as in the deployed case.
                string strEXEVersion = System.Reflection.Assembly.GetExecutingAssembly().FullName;
                AssemblyName anEXEName = new AssemblyName(strEXEVersion);
                strProductVersion = anEXEName.Version.Major.ToString() + "." + anEXEName.Version.Minor.ToString() + "." + anEXEName.Version.Build.ToString() + "." + anEXEName.Version.Revision.ToString();
            }

            // Both texts are set once in the constructor, so a DataContext assigned later does not
            // change them.
            CopyRight.Text = CopyRightText;
            Version.Text = strProductVersion;
        }
    }
}
