using Chat.Services.Contracts;
using Communicator.Commands;
using Communicator.Services.DTO;
using Helpers;
using Models;
using Company = Models.Company;
using MessageTemplate = Models.MessageTemplate;
using Models.Settings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ViewModels;
using Employee = Communicator.Services.DTO.Employee;

namespace ViewModels.Globals
{
	/// <summary>
	/// IGlobalProperty, interface to GlobalProperty. 
	/// </summary>
	public interface IGlobalProperty
	{

		bool isRefreshInProgress { set; get; }
		EmployeeElement SelectedContact { get; set; }
		Company CurrentCompany { get; set; }
		IPhoneCommandCenter CommandCenter { get; set; }
		Employee Employee { get; set; }
		IContextCenter CurrentContext { get; }
		CommunicatorMode Mode { get; set; }
		Dictionary<string, string> SetVariables { get; set; }
		bool SearchOnMetaData { get; set; }
		bool SearchOnTitle { get; set; }
		bool SearchOnName { get; set; }
		bool SearchOnEmail { get; set; }
		bool SearchOnNumber { get; set; }
		string SearchTxt { get; set; }
		bool SearchIsEnable { get; set; }
		IEnumerable<IGroupNode> Elements { get; }
		IEnumerable<IGroupNode> ConfrenceGroups { get; }
		int SearchCount { get; set; }
		bool IsBigSearch { get; }
		string RedialNumber { set; get; }
		string Username { set; get; }
		string Password { set; get; }
		bool Autologin { set; get; }
		bool HasChanges { get; set; }
		bool IsLoadingComplated { set; get; }
		IPhoneItem SelectedPhoneItem { get; set; }
		IGroupNode SelectedGroup { get; set; }
		string Title { get; set; }
		string WlCompany { set; get; }
		string WlProductName { set; get; }
		bool ConnectionToPhone { set; get; }
		EmployeeElement SwitchboardSelectedContactElement { set; get; }
		ContactElement ContactToEdit { set; get; }
		IEnumerable<MessageTemplate> MessageTemplates { get; }
		IEnumerable<MessageTemplate> LocationBasedMessageTemplates { get; }
		ObservableCollection<Models.Functions> CurrentFunctions { get; set; }
		IEnumerable<StateTemplate> PrivateStateTemplateCollection { get; }
		IEnumerable<StateTemplate> GlobalStateTemplateCollection { get; }
		bool AlternativePhoneControl { get; }
		bool HandleAllTransfersOnBackend { get; }
		Chat.Services.DTO.ChatMember.StateEnum ChatStatus { get; set; }
		bool IsVirtualizing { get; set; }

		/// <summary>
		/// Updates the elements.
		/// </summary>
		void UpdateElements();
		/// <summary>
		/// Updates the confrences.
		/// </summary>
		void UpdateConfrences();
		/// <summary>
		/// Sets the default phone item.
		/// </summary>
		/// <param name="item">The item.</param>
		void SetDefaultPhoneItem(IPhoneItem item);
		/// <summary>
		/// Checks the type of the phone.
		/// </summary>
		void CheckPhoneType();
		void SetupSoftphone(string companyID, string extension);
		void Dispose();
		void RaisePropertyChangedMessageTemplate();
		bool HaveAccess(Models.Functions function);
		/// <summary>
		/// Replaces all tags for SMS/Email body
		/// </summary>
		/// <param name="sourceText"></param>
		/// <returns></returns>
		string ReplaceTagsForSMSandEmail(string sourceText);

		/// <summary>
		/// replaces all tags in a string
		/// </summary>
		/// <param name="text">Text to replace tags</param>
		/// <param name="callerNumber">Number to callerId</param>
		/// <param name="callerName">Name of callerId</param>
		/// <param name="callerId">Callerid</param>
		/// <param name="datetime">Date and time the message is sendt</param>
		/// <returns></returns>
		string ReplaceTags(string text, string callerNumber, string callerName, string callerId, System.DateTime datetime);
		string ReplaceTags(string text, System.DateTime datetime);
		string GetDescription<T>(T EnumValue);
		List<string> GetAllDescriptions<T>();
		T GetFirstValueFromDescription<T>(string describtion);
		void SaveStateTemplates();
		void RaiseStateTemplateCollections();
		void RaiseIsVirtualizing();
		void UpdateConnectionMethod();
		void UpdateConnectionMethod(IPhoneItem phone, IPhoneCommandCenter commandCenter);
		Task<IHttpRequestResult> RunConfiguredWebRequestAsync(WebRequestInfo wri);
		Task<IHttpRequestResult<TResult>> RunConfiguredWebRequestAsync<TResult>(WebRequestInfo wri);
	}
}
