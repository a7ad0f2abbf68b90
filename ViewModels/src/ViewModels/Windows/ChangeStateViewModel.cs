/*
 * Change a state now: the user's own (the default) or a colleague's, when the user may.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Helpers;
using Models;
using ViewModels.Globals;

namespace ViewModels
{
    /// <summary>
    /// The chosen contact defaults to the user's own. Choosing another resets the chosen state and
    /// refreshes the list of states and the permission flag.
    /// </summary>
    public class ChangeStateViewModel : ViewModelBase
    {
        private EmployeeElement _contact;
        private EmployeeState _selectedState;
        private RelayCommand _changeStateCommand, _closeCommand;

        public ChangeStateViewModel(IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;
        }

        public IGlobalProperty GlobalProperty { get; }

        /// <summary>Whose state changes; none means the user's own.</summary>
        public EmployeeElement Contact
        {
            // The fallback is applied on every read, so setting null returns to the user's own
            // contact.
            get => _contact ?? GlobalProperty.SelectedContact;
            set
            {
                _contact = value;
                // Cleared because the old choice may be missing from the new States list, which
                // leaves out the contact's current state.
                SelectedState = null;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(States));
                RaisePropertyChanged(nameof(CanChangeState));
            }
        }

        /// <summary>The states to change to: not the current one (states 0 and 1 are not chosen by hand).</summary>
        public List<EmployeeState> States => GlobalProperty.CurrentContext.DataContext.EmployeeStates
            .Where(s => s.ID > 1 && s.ID != Contact?.StateEntry?.State?.ID).OrderBy(s => s.ID).ToList();

        public EmployeeState SelectedState { get => _selectedState; set => Set(ref _selectedState, value); }

        /// <summary>
        /// An own contact is matched by ID against GlobalProperty.Employee. Any other contact needs
        /// the CanChangeExternalState right.
        /// </summary>
        public bool CanChangeState => Contact != null && (Contact.ID == GlobalProperty.Employee?.ID || GlobalProperty.HaveAccess(Functions.CanChangeExternalState));

        public Action CloseWindowAction { get; set; }

        /// <summary>
        /// The window closes only when ChangeState returns true; a refused or failed change keeps
        /// it open.
        /// </summary>
        public RelayCommand ChangeStateCommand => _changeStateCommand ??= new RelayCommand(() => { if (ChangeState(SelectedState)) CloseWindowAction?.Invoke(); }, () => SelectedState != null && CanChangeState);
        public RelayCommand CloseCommand => _closeCommand ??= new RelayCommand(() => CloseWindowAction?.Invoke());

        /// <summary>
        /// Returns false for a null state, a missing right, a false answer from the handler, or an
        /// exception, which is logged.
        /// </summary>
        public bool ChangeState(EmployeeState state)
        {
            if (state == null || !CanChangeState)
                return false;
            try
            {
                return GlobalProperty.CurrentContext.CommunicatorHandler.SetEmployeeState(Contact.ID, state.ID);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "ChangeStateViewModel.ChangeState()");
                return false;
            }
        }
    }
}
