/*
 * Lets a window edit a CustomOverviewInfo and, on save, announce it through the default messenger
 * together with a new OverviewCustomViewModel placed at Column and Row. The window must set
 * Column, Row and CloseWindowAction before saving. Both commands close the window through that
 * action.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Models.Overview;
using ViewModels.Globals;
using ViewModels.Messages;

namespace ViewModels
{
    /// <summary>Edits a custom overview cell (new or placed) and puts it on the wall at Column/Row when saved.</summary>
    public class EditCustomOverviewViewModel : ViewModelBase
    {
        private CustomOverviewInfo _selectedCustomOverviewInfo;
        private RelayCommand _saveCommand, _cancelCommand;

        public EditCustomOverviewViewModel(IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;
            CustomOverviewSetting = new CustomOverviewSettingViewModel();
            CustomOverviewSetting.SetupConstructor(this);
        }

        public IGlobalProperty GlobalProperty { get; set; }
        public CustomOverviewSettingViewModel CustomOverviewSetting { get; }

        public CustomOverviewInfo SelectedCustomOverviewInfo
        {
            get => _selectedCustomOverviewInfo;
            set => Set(ref _selectedCustomOverviewInfo, value);
        }

        /// <summary>The wall cell the custom overview goes to (set by the window from its cell).</summary>
        public int Column { get; set; }
        public int Row { get; set; }

        public Action CloseWindowAction { get; set; }

        /// <summary>
        /// Saving is enabled only while the selection is non-null and its name is not blank.
        /// </summary>
        public RelayCommand SaveCommand => _saveCommand ??= new RelayCommand(Save, () => !string.IsNullOrWhiteSpace(SelectedCustomOverviewInfo?.Name));
        public RelayCommand CancelCommand => _cancelCommand ??= new RelayCommand(() => CloseWindowAction?.Invoke());

        public void Save()
        {
            // Save can be called directly, bypassing CanExecute, so a null selection is guarded
            // here.
            if (SelectedCustomOverviewInfo == null) return;
            // OverviewViewModel.OnAddOverviewCustom uses this view model unless the same info
            // object is already on the wall.
            var message = new OverviewAddOverviewCustomMessage(SelectedCustomOverviewInfo)
            {
                ViewModel = new OverviewCustomViewModel(SelectedCustomOverviewInfo) { Column = Column, Row = Row }
            };
            Messenger.Default.Send(message);
            // The default messenger sends synchronously, so the wall has already stored the cell
            // when the window closes.
            CloseWindowAction?.Invoke();
        }
    }
}
