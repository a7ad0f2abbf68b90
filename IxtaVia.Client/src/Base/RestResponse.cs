/*
 * Wraps a REST result: a success flag, the payload and a fault.
 */
using Newtonsoft.Json;

namespace IxtaVia.Client.Base
{
	public class RestResponse<T>
	{
		public bool Success;
		public T Data;
		public RestFault Fault;
	}
}
