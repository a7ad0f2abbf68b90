/*
 * Outcomes of a login attempt: success or one of four failure reasons.
 */
namespace ViewModels
{
	public enum LoginResult
	{
		Success,
		WrongLoginInfo,
		NoConnectionToServer,
		NoAccess,
		InvalidDateTime
	}
}
