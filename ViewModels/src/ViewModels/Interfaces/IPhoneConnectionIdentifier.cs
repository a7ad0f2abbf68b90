/*
 * Single-method contract that identifies the connection method for a given phone item.
 */
using Models;
using ViewModels.Handlers;

namespace ViewModels.Interfaces
{
	public interface IPhoneConnectionIdentifier
	{
		void IdentifyConnectionMethod(IPhoneItem phone);
	}
}
