using System;
using GalaSoft.MvvmLight;
using Models;
using Models.Overview;

namespace ViewModels
{
    /// <summary>A contact placed in a cell of the overview wall.</summary>
    public class OverviewContact
    {
        public OverviewContact(IContactNode contact, int column, int row)
        {
            Contact = contact;
            Column = column;
            Row = row;
        }

        public IContactNode Contact { get; }
        public int Column { get; set; }
        public int Row { get; set; }
    }

    /// <summary>The view model of a contact cell: the contact and the layout script its cell is drawn from.</summary>
    public class OverviewContactViewModel : ViewModelBase
    {
        private string _script;
        private bool _useUserLayout;

        public OverviewContactViewModel(OverviewContact overviewContact)
        {
            OverviewContact = overviewContact;
        }

        public OverviewContact OverviewContact { get; }
        public IContactNode Contact => OverviewContact.Contact;

        /// <summary>Set by the cell's control: redraws the cell from the script.</summary>
        public Action GenerateGridAction { get; set; }

        public string Script
        {
            get => _script;
            set { if (Set(ref _script, value)) GenerateGridAction?.Invoke(); }
        }

        public bool UseUserLayout
        {
            get => _useUserLayout;
            set { if (Set(ref _useUserLayout, value)) GenerateGridAction?.Invoke(); }
        }
    }

    /// <summary>The view model of a custom cell: its settings, place and layout script.</summary>
    public class OverviewCustomViewModel : ViewModelBase
    {
        private int _column, _row;
        private string _script;

        public OverviewCustomViewModel(CustomOverviewInfo customOverviewInfo)
        {
            CustomOverviewInfo = customOverviewInfo;
        }

        public CustomOverviewInfo CustomOverviewInfo { get; }
        public string Title => CustomOverviewInfo.Name;
        public int Column { get => _column; set => Set(ref _column, value); }
        public int Row { get => _row; set => Set(ref _row, value); }

        /// <summary>Set by the script editor: redraws its preview from the script.</summary>
        public Action GenerateGridAction { get; set; }

        public string Script
        {
            get => _script;
            set { if (Set(ref _script, value)) GenerateGridAction?.Invoke(); }
        }

        public void RaiseTitle() => RaisePropertyChanged(nameof(Title));
    }
}
