/*
 * Startable handler whose one extra task imports Google contacts asynchronously.
 */
using System.Threading.Tasks;

namespace ViewModels
{
	public interface IGoogleHandler : IHandler
	{		
		Task ImportGoogleContacts();
	}
}
