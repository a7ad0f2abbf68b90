/*
 * Adds logging to phone commands by wrapping another IPhoneCommandCenter and forwarding every call
 * to it unchanged. Call, hang-up, answer, hold, reject and transfer commands are logged through
 * AsteriskServiceHandler.LogActionOverPhone, but only after the wrapped command reports success.
 * The log entry takes the current company and the selected contact's default extension from the
 * global phone context, read at the moment each command runs. CheckConnection is passed through
 * and never logged.
 */
using Helpers;
using CommonServiceLocator;
using ViewModels.Globals;

namespace Communicator.Commands
{
    public class LoggingCommandCenter : IPhoneCommandCenter
    {
        /// <summary>
        /// The wrapped command center that does the actual work; it is set only in the constructor.
        /// </summary>
        IPhoneCommandCenter _commandCenter;
        readonly IGlobalPhoneControl _globalPhoneControl;

        public LoggingCommandCenter(IPhoneCommandCenter commandCenter)
        {
            _commandCenter = commandCenter;
            // This is resolved once, when the object is built, so the service locator must already
            // be configured before any LoggingCommandCenter is created.
            _globalPhoneControl = ServiceLocator.Current.GetInstance<IGlobalPhoneControl>();
        }
        /// <summary>
        /// Every access walks the global context again, so entries always go to the handler of the
        /// context that is current when the command runs; a null anywhere in this chain throws.
        /// </summary>
        private ViewModels.AsteriskServiceHandler AsteriskServiceHandler => _globalPhoneControl.GlobalProperty.CurrentContext.CommunicatorHandler.AsteriskServiceHandler;

        public bool MakeCall(string ipAddress, string number)
        {
            // The wrapped command runs first. A false result is returned with no log entry, and an
            // exception thrown while logging reaches the caller after the command has already run.
            bool result = _commandCenter.MakeCall(ipAddress, number);
            if (result)
            {
                // The arguments are the company id, the action name, the selected contact's
                // default extension, the dialled number (empty for commands without one), the
                // fixed source tag "SnomCommand" and a detail value.
                AsteriskServiceHandler.LogActionOverPhone(_globalPhoneControl.GlobalProperty.CurrentCompany.Id, "MakeCall", _globalPhoneControl.GlobalProperty.SelectedContact.DefaultExtension.Extension, number, "SnomCommand", nameof(MakeCall));
            }

            return result;
        }
        public bool HangUpCall(string ipAddress)
        {
            bool result = _commandCenter.HangUpCall(ipAddress);
            if (result)
            {
                // The detail "CANCEL" matches the key that SnomCommandCenter.HangUpCall sends.
                AsteriskServiceHandler.LogActionOverPhone(_globalPhoneControl.GlobalProperty.CurrentCompany.Id, "HangUpCall", _globalPhoneControl.GlobalProperty.SelectedContact.DefaultExtension.Extension, "", "SnomCommand", "CANCEL");
            }

            return result;
        }
        public bool AnswerCall(string ipAddress, bool headset)
        {
            bool result = _commandCenter.AnswerCall(ipAddress, headset);
            if (result)
            {
                // The detail records which key was used to pick up the call, HEADSET or OFFHOOK,
                // following the headset flag.
                AsteriskServiceHandler.LogActionOverPhone(_globalPhoneControl.GlobalProperty.CurrentCompany.Id, "AnswerCall", _globalPhoneControl.GlobalProperty.SelectedContact.DefaultExtension.Extension, "", "SnomCommand", headset ? "HEADSET" : "OFFHOOK");
            }

            return result;
        }
        public bool HoldCall(string ipAddress)
        {
            bool result = _commandCenter.HoldCall(ipAddress);
            if (result)
            {
                AsteriskServiceHandler.LogActionOverPhone(_globalPhoneControl.GlobalProperty.CurrentCompany.Id, "HoldCall", _globalPhoneControl.GlobalProperty.SelectedContact.DefaultExtension.Extension, "", "SnomCommand", nameof(HoldCall));
            }

            return result;
        }
        public bool RejectCall(string ipAddress)
        {
            bool result = _commandCenter.RejectCall(ipAddress);
            if (result)
            {
                AsteriskServiceHandler.LogActionOverPhone(_globalPhoneControl.GlobalProperty.CurrentCompany.Id, "RejectCall", _globalPhoneControl.GlobalProperty.SelectedContact.DefaultExtension.Extension, "", "SnomCommand", nameof(RejectCall));
            }

            return result;
        }       
        public bool CheckConnection(string ipAdress)
        {
            // This is a plain pass-through; connection checks leave no log entry.
            return _commandCenter.CheckConnection(ipAdress);
        }
        public bool StartAttendedTransfer(string ipAddress, string number)
        {
            bool result = _commandCenter.StartAttendedTransfer(ipAddress, number);
            if (result)
            {
                // nameof on a member of SnomCommandCenter yields only the member name, so the
                // detail is the same text as the action name.
                AsteriskServiceHandler.LogActionOverPhone(_globalPhoneControl.GlobalProperty.CurrentCompany.Id, "StartAttendedTransfer", _globalPhoneControl.GlobalProperty.SelectedContact.DefaultExtension.Extension, number, "SnomCommand", nameof(SnomCommandCenter.StartAttendedTransfer));
            }

            return result;
        }

        public bool CompleteAttendedTransfer(string ipAddress)
        {
            bool result = _commandCenter.CompleteAttendedTransfer(ipAddress);
            if (result)
            {
                AsteriskServiceHandler.LogActionOverPhone(_globalPhoneControl.GlobalProperty.CurrentCompany.Id, "CompleteAttendedTransfer", _globalPhoneControl.GlobalProperty.SelectedContact.DefaultExtension.Extension, "", "SnomCommand", nameof(SnomCommandCenter.CompleteAttendedTransfer));
            }

            return result;
        }

        public bool CancelAttendedTransfer(string ipAddress)
        {
            bool result = _commandCenter.CancelAttendedTransfer(ipAddress);
            if (result)
            {
                AsteriskServiceHandler.LogActionOverPhone(_globalPhoneControl.GlobalProperty.CurrentCompany.Id, "CancelAttendedTransfer", _globalPhoneControl.GlobalProperty.SelectedContact.DefaultExtension.Extension, "", "SnomCommand", nameof(SnomCommandCenter.CancelAttendedTransfer));
            }

            return result;
        }

        public bool TransferCall(string ipAddress, string number)
        {
            bool result = _commandCenter.TransferCall(ipAddress, number);
            if (result)
            {
                AsteriskServiceHandler.LogActionOverPhone(_globalPhoneControl.GlobalProperty.CurrentCompany.Id, "TransferCall", _globalPhoneControl.GlobalProperty.SelectedContact.DefaultExtension.Extension, number, "SnomCommand", nameof(SnomCommandCenter.TransferCall));
            }

            return result;
        }
    }
}
