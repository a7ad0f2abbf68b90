/*
 * Carries out phone commands on a softphone view model instead of a device on the network. The
 * view model is obtained once, in the constructor, by sending a LoadSoftphoneAsyncMessage for the
 * given company and extension and reading back what a recipient put into it. Each command forwards
 * to that view model and ignores the address argument. If no view model was returned, every
 * command returns false.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ViewModels;
using ViewModels.Messages;
using GalaSoft.MvvmLight.Messaging;
using System.Net.NetworkInformation;

namespace Communicator.Commands
{
    public partial class SoftphoneCommandCenter : ObservableObject, IPhoneCommandCenter
    {
        private SoftphoneViewModel softphoneViewModel;

        public SoftphoneCommandCenter(string companyID, string extension)
        {

            var loadSoftphoneAsyncMessage = new LoadSoftphoneAsyncMessage(companyID, extension);
            Messenger.Default.Send(loadSoftphoneAsyncMessage);
            // Messenger.Send runs its recipients synchronously, so they have finished by this
            // point. If none of them set viewModel, the field stays null and every command returns
            // false.
            softphoneViewModel = loadSoftphoneAsyncMessage.viewModel;


        }
        /// <summary>
        /// The address parameter is ignored; only the number is passed to the view model.
        /// </summary>
        public bool MakeCall(string IpAddress, string Number)
        {
            if (softphoneViewModel != null)
                return softphoneViewModel.MakeCall(Number);
            return false;
        }

        public bool HangUpCall(string IpAddress)
        {
            if (softphoneViewModel != null)
                return softphoneViewModel.HangUpCall();
            return false;
        }

        public bool AnswerCall(string IPaddress, bool headset)
        {
            if (softphoneViewModel != null)
            {
                // Both branches make the same call, so the headset flag does not change the
                // behaviour.
                if (headset)
                {
                    return softphoneViewModel.AnswerCall();
                }
                else
                {
                    return softphoneViewModel.AnswerCall();
                }
            }
            return false;
        }

        public bool HoldCall(string ipAddress)
        {
            if (softphoneViewModel != null)
                return softphoneViewModel.HoldCall();
        
            return false;
        }

        public bool RejectCall(string ipAdress)
        {
            if (softphoneViewModel != null)
                return softphoneViewModel.RejectCall();

            return false;
        }

        /// <summary>
        /// This only pings the address. A ping that does not succeed, or any exception, gives
        /// false.
        /// </summary>
        public bool CheckConnection(string ipAdress)
        {
            try
            {
                System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping();
                PingReply reply = pingSender.Send(ipAdress);
                if (reply.Status == IPStatus.Success) return true;
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// This returns false for every address.
        /// </summary>
        public bool IsPhoneExists(string ipAddress)
        {
            return false;
        }
    }
}
