/*
 * Carries the contact whose calendars were just refreshed, so receivers know which contact to
 * redraw after each calendar refresh.
 */
using Models;

namespace ViewModels.Messages.Calendar
{
    public class CalendarUpdateMessage
    {
         IContactNode contactElement;
         public CalendarUpdateMessage(Models.IContactNode ContactElemet)
        {
            ContactElement = ContactElemet;
        }

        public IContactNode ContactElement
        {
            get => contactElement;
            set => contactElement = value;
        }
    }
}
