/*
 * Hub contract gathering the Google, communicator, Outlook, light, settings, watch, program,
 * arguments and calendar handlers with the data context, current settings and queue-agent manager.
 * LoadContext takes a company and a refresh flag, and the light handler can be activated and
 * deactivated on its own.
 */
using System.Windows.Controls;
using ViewModel.Messenger;
using ViewModels.Globals;

namespace ViewModels
{
	public interface IContextCenter
	{
		/// <summary>
		/// The only settable member, linking the context to the global property set.
		/// </summary>
		IGlobalProperty GlobalProperty { get; set; }
		Models.IDataContext DataContext { get; }
		IGoogleHandler GoogleHandler { get; }
		ICommunicatorHandler CommunicatorHandler { get; }
		IOutlookHandler OutlookHandler { get; }
		ILightHandler LightHandler { get; }
		ISettingsHandler SettingsHandler { get; }
		IWatchHandler WatchHandler { get; }
		IRunProgramHandler RunProgramHandler { get; }
		IProgramArgumentsHandler ProgramArgumentsHandler { get; }
		ICalendarHandler CalendarHandler { get; }
		Models.Settings.CommunicatorSetting CurrentSettings { get; }
		QueueAgentsManager ManageQueueAgentsFluent { get; }

		void LoadContext(Models.Company company, bool isRefresh);
		bool SendMailLocal(string email, string subject, string body);
		void Dispose();
		/// <summary>
		/// Activates the light handler. 
		/// </summary>
		void ActivateLightHandler();
		/// <summary>
		/// Deactivates the light handler. 
		/// </summary>
		void DeactivateLightHandler();
	}
}
