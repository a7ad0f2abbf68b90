/*
 * Sets phone.ConnectionMethod: a phone with a private IP that the command center can reach gets
 * AsteriskOverLan, a private-IP phone that fails that check is resolved through the Asterisk
 * service handler, and any other phone, including every phone when no command center is given,
 * gets AsteriskRemote.
 */
using System;
using AsteriskService.Services.DTO;
using Communicator.Commands;
using Models;
using ViewModels.Interfaces;

namespace ViewModels.Handlers
{
    public class PhoneConnectionIdentifier : IPhoneConnectionIdentifier
    {
        private readonly IContextCenter _currentContext;
        private readonly IPhoneCommandCenter _commandCenter;

        public PhoneConnectionIdentifier(IContextCenter currentContext, IPhoneCommandCenter commandCenter)
        {
            _currentContext = currentContext;
            _commandCenter = commandCenter;
        }

        public void IdentifyConnectionMethod(IPhoneItem phone)
        {
            // A null phone is ignored and keeps its current method.
            if (phone != null)
            {
                if (_commandCenter != null && phone.HasPrivateIP == true)
                {
                    if (_commandCenter.CheckConnection(phone.PhoneIp))
                    {
                        phone.ConnectionMethod = ConnectionMethod.AsteriskOverLan;
                    }
                    else
                    {
                        GetConnectionMethodFromService(phone);
                    }
                }
                else
                {
                    phone.ConnectionMethod = ConnectionMethod.AsteriskRemote;
                }
            }
        }

        private void GetConnectionMethodFromService(IPhoneItem phone)
        {
            ConnectionMethod method = _currentContext.CommunicatorHandler.AsteriskServiceHandler.GetConnectionMethodToPhone(phone.Extension, phone.PhoneIp);
            // Undefined is set first so that a returned value that is not a named ConnectionMethod
            // member leaves the phone Undefined rather than holding an out-of-range value.
            phone.ConnectionMethod = ConnectionMethod.Undefined;
            if (Enum.IsDefined(typeof(ConnectionMethod), method))
                phone.ConnectionMethod = method;
        }
    }
}
