using AsteriskService.Services.DTO.Events;
using Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ViewModels
{
	/// <summary>
	/// Interface to run program handler.
	/// </summary>
	public interface IRunProgramHandler : IHandler
	{
		/// <summary>
		/// Gets the programs.
		/// </summary>
		/// <value>
		/// The programs.
		/// </value>
		System.Collections.Generic.List<Models.RunProgram> RunPrograms { get; }

		/// <summary>
		/// Calls the instruction.
		/// </summary>
		/// <param name="obj">The object.</param>
		void CallEvent(CallEvent obj);

		/// <summary>
		/// ends a running instruction.
		/// </summary>
		/// <param name="obj">The object.</param>
		void EndEvent(EndEvent obj);

		/// <summary>
		/// Returns an IPhoneItem with correct informaion from a contact
		/// </summary>
		/// <param name="contact">contact</param>
		/// <param name="extension">extension of asked for phoneItem</param>
		/// <returns></returns>
		IPhoneItem GetPhoneFromContact(IContactNode contact, string extension);

		/// <summary>
		/// Runs programs to make a call
		/// </summary>
		/// <param name="runPrograms"></param>
		/// <param name="otherNumber"></param>
		/// <param name="otherName"></param>
		/// <param name="ownNumber"></param>
		/// <param name="ownName"></param>
		/// <param name="callerId"></param>
		void RunAllPrograms(IEnumerable<RunProgram> runPrograms, string otherNumber, string otherName, string ownNumber, string ownName, string callerId, Dictionary<string,string> variables);

		/// <summary>
		/// Runs a single program asynchronously
		/// </summary>
		Task RunProgramAsync(RunProgram runProgram, string otherNumber, string otherName, string ownNumber, string ownName, string callerId, Dictionary<string, string> variables);
	}
}
