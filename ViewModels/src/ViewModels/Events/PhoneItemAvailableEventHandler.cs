/*
 * Declares the phone-item event delegate and whether an item came from an Asterisk call beginning
 * or ending.
 */
using Models;

namespace ViewModels.Events
{
	public enum PhoneItemOrigin
	{
		AsteriskCallBegin,
		AsteriskCallEnd
	}

	public delegate void PhoneItemAvailableEventHandler(object sender, PhoneItemAvailableEventArgs e);
}
