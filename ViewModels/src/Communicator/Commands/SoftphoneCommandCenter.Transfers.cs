/*
 * Transfers for the softphone, meaning the selected contact's default extension, go through the
 * current context's Asterisk service handler. Phone and talk item are looked up again on every
 * call, from the service locator. Each method returns false without contacting the exchange when
 * it finds no phone or no channel; otherwise it returns what the handler reports.
 */
using System.Linq;
using CommonServiceLocator;
using Models;
using Models.Tree.Interfaces;
using ViewModels;
using ViewModels.Globals;

namespace Communicator.Commands
{
    /// <summary>
    /// The softphone is the user's default extension on the exchange: its transfers go through the Asterisk service.
    /// </summary>
    public partial class SoftphoneCommandCenter
    {
        private static IGlobalProperty GlobalProperty => ServiceLocator.Current.GetInstance<IGlobalPhoneControl>().GlobalProperty;
        private static AsteriskServiceHandler AsteriskServiceHandler => GlobalProperty.CurrentContext.CommunicatorHandler.AsteriskServiceHandler;
        /// <summary>
        /// Null whenever softphoneViewModel is null, so every transfer method then returns false.
        /// </summary>
        private IPhoneItem Phone => softphoneViewModel == null ? null : GlobalProperty.SelectedContact?.DefaultExtension;
        private ITalkItem TalkItem => Phone?.TalkItems.FirstOrDefault();

        public bool StartAttendedTransfer(string ipAddress, string number)
        {
            // An attended transfer starts from the channel of the phone's first talk item.
            return TalkItem?.Channel != null && AsteriskServiceHandler.StartAttendedTransferCall(TalkItem.Channel, number);
        }

        public bool CompleteAttendedTransfer(string ipAddress)
        {
            // Completing and cancelling address the transfer by the extension, not by a channel.
            return Phone != null && AsteriskServiceHandler.CompleteAttendedTransferCall(Phone.Extension);
        }

        public bool CancelAttendedTransfer(string ipAddress)
        {
            return Phone != null && AsteriskServiceHandler.CancelAttendedTransferCall(Phone.Extension);
        }

        public bool TransferCall(string ipAddress, string number)
        {
            // A blind transfer moves the other party's channel, not this phone's own channel.
            return TalkItem?.OtherChannel != null && AsteriskServiceHandler.TransferCall(TalkItem.OtherChannel, number, Phone.Name);
        }
    }
}
