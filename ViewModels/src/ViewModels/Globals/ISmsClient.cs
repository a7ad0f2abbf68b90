/*
 * Sends one message text from a sender to a list of recipients asynchronously, returning a
 * ResponseDTO.
 */
using CommonDTO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ViewModels.Globals
{
	public interface ISmsClient
	{
		Task<ResponseDTO> SendSms(string from, List<string> to, string message);
	}
}
