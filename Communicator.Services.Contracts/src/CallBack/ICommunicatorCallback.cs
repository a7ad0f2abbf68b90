using System.ServiceModel;
using BackendService.WCF.DataService.Contracts.Callback;
using Communicator.Services.DTO;

namespace Communicator.Services.Contracts.CallBack
{
    public interface ICommunicatorCallback : ICallback
    {
        [OperationContract(IsOneWay = true)]
        void EmployeeStateChange(EmployeeStateEntry entry);

        /// <summary>A planned state of the employee ends soon; entry.EndStrategy says what the client does.</summary>
        [OperationContract(IsOneWay = true)]
        void EmployeeStateEnd(EmployeeStateEntry entry);

        /// <summary>A phone-book contact was added or changed.</summary>
        [OperationContract(IsOneWay = true)]
        void ContactUpdate(Contact contact);

        [OperationContract(IsOneWay = true)]
        void ContactDeleted(int contactID);

        [OperationContract(IsOneWay = true)]
        void DefaultExtensionChange(DefaultExtension defaultExtension);

        /// <summary>A new version of the client is out; forceUpdate makes the update mandatory.</summary>
        [OperationContract(IsOneWay = true)]
        void Update(bool forceUpdate);
    }
}
