using Communicator.Services.Contracts.CallBack;
using Communicator.Services.DTO;

namespace ViewModels
{
	public delegate void LightChanged(string oldHex, string newHex);
	/// <summary>
	/// Interface to LightHandler
	/// </summary>
	public interface ILightHandler : IHandler
	{
		/// <summary>
		/// Occurs when [light changed event].
		/// </summary>
		event LightChanged LightChangedEvent;
	}
}
