/*
 * Startable handler that imports Outlook contacts asynchronously, reporting success as a bool.
 */
using Microsoft.Office.Interop.Outlook;
using Models;
using System.Threading.Tasks;

namespace ViewModels
{
	public interface IOutlookHandler : IHandler
	{
		Task<bool> ImportOutlookContactsAsync();
	}
}
