using BackendService.WCF.DataService.Contracts;
using Communicator.Services.Contracts;
using Communicator.Services.Contracts.CallBack;
namespace ViewModels
{
	public interface ISettingsHandler : IHandler
	{
		/// <summary>
		/// Gets or sets the current settings.
		/// </summary>
		/// <value>
		/// The current settings.
		/// </value>
		Models.Settings.CommunicatorSetting CurrentSettings { get; set; }
		/// <summary>
		/// Gets or sets the service.
		/// </summary>
		/// <value>
		/// The service.
		/// </value>
		IWCFClient<ICommunicatorDataService, CommunicatorCallback> Service { get; set; }
		/// <summary>
		/// Lists the loaded settings from database.
		/// </summary>
		/// <param name="group">The group.</param>
		void ListLoadedSettingsFromDB(Communicator.Services.DTO.SettingGroup group);
		/// <summary>
		/// Handles the settings after login.
		/// </summary>
		/// <returns></returns>
		bool HandleSettingsAfterLogin();
		/// <summary>
		/// Saves the settings.
		/// </summary>
		void SaveSettings();
		/// <summary>
		/// Deletes all settings.
		/// </summary>
		void DeleteAllSettings();
	}
}
