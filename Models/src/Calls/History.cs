using System;
using System.Linq;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight;

namespace Models
{
    /// <summary>An earlier call (a CDR) with the party of a call: Src called Dst.</summary>
    public class CallerHistory : ObservableObject, ICallerHistory
    {
        private readonly IDataContext _dataContext;
        private readonly bool _hideUserNumber;
        private EmployeeElement _contactElement;

        public CallerHistory(CDR cdr, string callerNumber, IDataContext dataContext, bool replaceUserPhoneNumberWithCompanyName)
        {
            DTO = cdr;
            _dataContext = dataContext;
            _hideUserNumber = replaceUserPhoneNumberWithCompanyName;
            IsIncoming = callerNumber != null ? cdr.Src == callerNumber : !IsOwnPhone(dataContext, cdr.Src);
        }

        public CDR DTO { get; }
        public bool IsIncoming { get; }
        public string CallerPhoneNumber => DTO.Src;
        /// <summary>The number called.</summary>
        public string Phonenumber => DTO.Dst;
        public DateTime Starttime => DTO.Starttime?.ToLocalTime() ?? DateTime.MinValue;
        public TimeSpan Duration => TimeSpan.FromSeconds(DTO.Duration);

        /// <summary>The employee who took the call.</summary>
        public EmployeeElement ContactElement { get => _contactElement; set => Set(ref _contactElement, value); }

        /// <summary>The caller shown: for an employee's own outgoing call the company's name stands for the number when the user may not see it.</summary>
        public string CallerDisplayName =>
            !IsIncoming && _hideUserNumber ? _dataContext?.CurrentCompany?.Name : (string.IsNullOrEmpty(DTO.SrcName) ? DTO.Src : DTO.SrcName);

        internal static bool IsOwnPhone(IDataContext dataContext, string number) =>
            number != null && dataContext != null && dataContext.PhoneItems.Any(p => !p.IsCustomPhone && (p.Extension == number || p.Mobile == number));
    }

    /// <summary>A line of a phone's call log.</summary>
    public class CallHistoryItem : ObservableObject
    {
        private readonly IDataContext _dataContext;
        private readonly bool _hideUserNumber;
        private bool _outgoingCall;

        public CallHistoryItem(CDR cdr, IDataContext dataContext, bool replaceUserPhoneNumberWithCompanyName)
        {
            DTO = cdr;
            _dataContext = dataContext;
            _hideUserNumber = replaceUserPhoneNumberWithCompanyName;
        }

        public CDR DTO { get; }
        public string LogTag2 { get; set; }
        public bool OutgoingCall { get => _outgoingCall; set { Set(ref _outgoingCall, value); RaisePropertyChanged(string.Empty); } }
        public DateTime? StartTime => DTO.Starttime?.ToLocalTime();
        public TimeSpan Duration => TimeSpan.FromSeconds(DTO.Duration);
        public bool Answered => DTO.Status != "NO ANSWER";

        /// <summary>The other party's number: the one called on an outgoing call, the caller's on an incoming one.</summary>
        public string DialNumber => OutgoingCall ? DTO.Dst : DTO.Src;

        /// <summary>The number shown; an outgoing call's own number is hidden behind the company name when so set.</summary>
        public string DisplayNumber => !OutgoingCall && _hideUserNumber && CallerHistory.IsOwnPhone(_dataContext, DTO.Src) ? _dataContext.CurrentCompany?.Name : DialNumber;

        public IPhoneItem PhoneItem
        {
            get
            {
                IPhoneItem phone = null;
                if (DialNumber != null) _dataContext?.AllPhonesDictionary.TryGetValue(DialNumber, out phone);
                return phone;
            }
        }

        /// <summary>The other party's name: the owner of a known phone, else the name the exchange logged, else null.</summary>
        public string TryGetName
        {
            get
            {
                var phone = PhoneItem;
                string name = phone?.TryGetParent?.Name ?? phone?.Name;
                if (string.IsNullOrEmpty(name)) name = OutgoingCall ? DTO.DstName : DTO.SrcName;
                return string.IsNullOrEmpty(name) ? null : name;
            }
        }

        /// <summary>True when the call was made from the given extension (or mobile).</summary>
        public bool IsOutGoingCall(string extension, string mobile)
        {
            return (!string.IsNullOrEmpty(extension) && DTO.Src == extension) || (!string.IsNullOrEmpty(mobile) && DTO.Src == mobile);
        }
    }
}
