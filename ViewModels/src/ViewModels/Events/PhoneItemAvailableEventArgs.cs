using System;

namespace ViewModels.Events
{
	/// <summary>The parties of a call that began or ended, for the run programs' tags.</summary>
	public class PhoneItemAvailableEventArgs : EventArgs
	{
		public PhoneItemOrigin Origin { get; set; }
		public string CallerName { get; set; }
		public string CallerPhone { get; set; }
		public string CallerId { get; set; }
		public string OwnName { get; set; }
		public string OwnPhone { get; set; }
	}
}
