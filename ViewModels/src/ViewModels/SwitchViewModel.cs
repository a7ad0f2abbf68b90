/*
 * Exposes the current data context's switch items for binding, along with a command that toggles
 * one switch. The command runs through RelayCommandHelper with the value 30 and asks the helper
 * whether it can execute.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;

using GalaSoft.MvvmLight.CommandWpf;

using Models;
using ViewModels.Globals;

namespace ViewModels
{
    public class SwitchViewModel : ViewModelBase
    {
        public SwitchViewModel(IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;
        }
        public IGlobalProperty GlobalProperty { get; set; }
        /// <summary>
        /// Reads the dictionary values on each get, so a binding sees the contents at the time it
        /// reads them. No change notification is raised from here.
        /// </summary>
        public IEnumerable<SwitchItem> Switches
        {
            get
            {
                return GlobalProperty.CurrentContext.DataContext.Switches.Values;
            }
        }

        private RelayCommand<SwitchItem> _toggleSwitchCommand;
        public RelayCommand<SwitchItem> ToggleSwitchCommand
        {
            get
            {
                // Built on first access and reused afterwards. The lambdas refer back to
                // ToggleSwitchCommand, so the helper works with this same instance.
                if (_toggleSwitchCommand == null)
                {
                    _toggleSwitchCommand = new RelayCommand<SwitchItem>(
                        async item =>
                        {
                            await RelayCommandHelper.RunMethodAsync<SwitchItem, RelayCommand<SwitchItem>>(() => ToggleSwitchCommand, _toggleSwitchCommand, () => ToggleSwitch(item), 30);
                        },
                            item => RelayCommandHelper.GetCanExecuteBool(() => ToggleSwitchCommand));
                }
                return _toggleSwitchCommand;
            }
        }
        private void ToggleSwitch(SwitchItem item)
        {
            SwitchItem i = item;
        }

    }
}
