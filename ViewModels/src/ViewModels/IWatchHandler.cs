/*
 * Handler that exposes company settings, takes an employee element on state change, and adds or
 * removes watch-list entries.
 */
using Models;
using Models.Settings;

namespace ViewModels
{
	public interface IWatchHandler : IHandler
	{
		CompanySetting CurrentCompanySetting { get; }
		void WatchEmployeeOnStateChange(EmployeeElement employee);
		void AddToWatchList(WatchEmployee watchEmployee);
		void RemoveFromWatchList(WatchEmployee watchEmployee);
	}
}
