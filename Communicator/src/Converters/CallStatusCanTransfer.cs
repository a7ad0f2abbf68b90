/*
 * Maps a call status to whether the call may be transferred, for one-way binding to a flag. Only
 * established calls and the two hold states count as transferable. Ringing, outgoing and
 * conference states do not.
 */
using System;
using System.Windows.Data;
using Models;

namespace Communicator.Converters
{
    class CallStatusCanTransfer : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not an EnumCallStatus, including null, makes the cast throw, and the
            // catch returns false.
            try
            {
                EnumCallStatus enumCallStatus = (EnumCallStatus)value;

                // This starts as false, so any status not named in the switch also yields false.
                bool tmp = false;
                switch (enumCallStatus)
                {
                    case EnumCallStatus.Offering:
                        tmp = false;

                        break;
                    case EnumCallStatus.Alerting:
                        tmp = false;

                        break;
                    case EnumCallStatus.IncommingConference:
                        tmp = false;

                        break;
                    case EnumCallStatus.OutgoingCall:
                        tmp = false;
                        break;

                    // A connected call, or one in either hold state, is the only case that allows
                    // a transfer.
                    case EnumCallStatus.Established:
                        tmp = true;
                        break;

                    case EnumCallStatus.Held:
                        tmp = true;
                        break;

                    case EnumCallStatus.Hold:
                        tmp = true;
                        break;

                    case EnumCallStatus.AutomaticConference:
                        tmp = false;
                        break;
                }
                return tmp;
            }
            catch (Exception)
            {
                return false;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
