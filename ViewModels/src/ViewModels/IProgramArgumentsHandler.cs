namespace ViewModels
{
	public interface IProgramArgumentsHandler : IHandler
	{
		/// <summary>
		/// Runs the arguments.
		/// </summary>
		void RunArguments();

		/// <summary>
		/// Gets the communicator path.
		/// </summary>
		/// <returns>Returns path to comunciator</returns>
		string GetCommunicatorPath();

		/// <summary>
		/// Gets the asterisk path.
		/// </summary>
		/// <returns>Returns path to asterisk.</returns>
		string GetAsteriskPath();

		/// <summary>
		/// Returns path to see users chat logs
		/// </summary>
		/// <returns>Path</returns>
		string GetChatPath();
	}
}
