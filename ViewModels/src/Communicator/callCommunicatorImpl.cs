/*
 * Normalizes a dialled number and asks the phone control to call it. Digits are kept, each '+'
 * becomes "00", and any other character is dropped, so "+45 12-34" becomes "00451234", which is
 * sent in a PhoneControlMakeCallMessage. Deriving from MarshalByRefObject lets the object be
 * called across application domain boundaries.
 */
using System;
using System.Linq;
using System.Text;
using GalaSoft.MvvmLight.Messaging;
using ViewModels.Messages;

namespace Communicator
{
    public class callCommunicatorImpl : MarshalByRefObject, CommonInterface.ICommunicator
    {
        #region Method area
        public void onDial(string number)
        {
            StringBuilder builder = new StringBuilder();
            foreach (char digit in number.ToArray())
            {
                if (char.IsDigit(digit))
                    builder.Append(digit);
                else
                    if (digit == '+')
                    builder.Append("00");
            }
            string validNumber = builder.ToString();

            Messenger.Default.Send(new PhoneControlMakeCallMessage(validNumber));
        }



        #endregion Method area



    }
}
