/*
 * Two-value enumeration marking a call as incoming or outgoing.
 */
namespace ViewModels.Messages
{
	public enum CallType
	{
		Incoming,
		Outgoing
	}
}
