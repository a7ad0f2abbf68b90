using Communicator.Services.DTO;
using Helpers;
using ViewModel;

namespace ViewModels
{
	/// <summary>
	/// Interface that all handlers needs to implement
	/// </summary>
	public interface IHandler : System.IDisposable
	{
		/// <summary>
		/// Method that launches the handler, and will start the handler. 
		/// </summary>
		void Start();	
	}
}
