/*
 * Carries either a phone item with an optional number, or an action with no contact. All three
 * public constructors funnel into the private Constructor helper, which sets the properties, and
 * any argument a constructor does not take is passed in as null. Every property stays writable
 * afterwards, so receivers can check which properties are null to tell which kind of message they
 * got.
 */
using System;
using Models;

namespace ViewModels.Messages
{
    public class SMSOpenSMSWindowMessage
    {
        private void Constructor(IPhoneItem contact, string number, Action openSmsWindowAction)
        {
            OpenSmsWindowAction = openSmsWindowAction;

            Number = number;
            Contact = contact;
        }

        public SMSOpenSMSWindowMessage(IPhoneItem contact)
        {
            Constructor(contact, null, null);
        }

        public SMSOpenSMSWindowMessage(IPhoneItem contact, string number)
        {
            Constructor(contact, number, null);
        }

        public SMSOpenSMSWindowMessage(Action openSmsWindowAction)
        {
            Constructor(null, null, openSmsWindowAction);
        }

        public Action OpenSmsWindowAction { get; set; }
        public string Number { get; set; }
        public IPhoneItem Contact { get; set; }
    }
}
