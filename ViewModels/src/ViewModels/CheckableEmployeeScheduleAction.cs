using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Models;
using ViewModels.Globals;

namespace ViewModels
{
    /// <summary>
    /// A phone action offered for a scheduled state, with its check box. Checking an action unchecks
    /// its reverse action in the same list (DND on and DND off are never both chosen).
    /// </summary>
    public class CheckableEmployeeScheduleAction : ObservableObject
    {
        private bool _isChecked;

        public CheckableEmployeeScheduleAction(IGlobalProperty globalProperty, bool isChecked, EmployeeStateScheduleAction action, List<CheckableEmployeeScheduleAction> parentList)
        {
            _isChecked = isChecked;
            Action = action;
            ParentList = parentList;
        }

        public EmployeeStateScheduleAction Action { get; set; }

        private List<CheckableEmployeeScheduleAction> ParentList { get; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (!Set(ref _isChecked, value) || !value || ParentList == null) return;
                var reverseID = Action?.PhoneAction?.DTO.ReverseActionID;
                var reverse = ParentList.FirstOrDefault(o => o != this && o?.Action?.DTO.PhoneActionID == reverseID);
                if (reverse != null) reverse.IsChecked = false;
            }
        }
    }

    /// <summary>A phone of the selected contact, with its check box, in the schedule's action window.</summary>
    public class CheckablePhone
    {
        public CheckablePhone(IPhoneItem phone, bool isChecked)
        {
            IsChecked = isChecked;
            Phone = phone;
        }

        public bool IsChecked { get; set; }

        public IPhoneItem Phone { get; set; }
    }
}
