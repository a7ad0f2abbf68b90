/*
 * Reads the process's command-line arguments as key/value pairs and acts on them. Start fills the
 * dictionary; RunArguments then switches do-not-disturb on the default extension and, when the
 * user has the right, sets the selected employee's state, while the getters return the -com, -ast
 * and -cha paths. Before Start the dictionary is empty, so RunArguments does nothing and the
 * getters return null.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Models;
using ViewModels.Globals;
using ViewModels.Locator;

namespace ViewModels.Handlers
{
    public class ProgramArgumentsHandler : IProgramArgumentsHandler
    {
        /// <summary>
        /// Keys and values are stored lowercased and trimmed, so lookups use lowercase keys.
        /// </summary>
        private ConcurrentDictionary<string, string> _argumentsDic;

        private IGlobalPhoneControl GlobalPhoneControl { get; set; }
        private IGlobalProperty GlobalProperty { get; set; }
        private IDataContext DataContext { get; set; }

        public ProgramArgumentsHandler(IGlobalProperty globalProperty)
        {
            GlobalPhoneControl = new ViewModelLocator().GlobalPhoneControl;
            GlobalProperty = globalProperty;
            // DataContext is taken from the current context once, here, and SetState uses that
            // instance later.
            DataContext = GlobalProperty.CurrentContext.DataContext;

            _argumentsDic = new ConcurrentDictionary<string, string>();
        }

        public void RunArguments()
        {
            SetDND();
            if (GlobalProperty.HaveAccess(Functions.CanChangeExternalState))
            {
                SetState();
            }
        }

        /// <summary>
        /// Index 0 of GetCommandLineArgs is the program itself, so pairing starts at 1 with each
        /// key followed by its value. Example: app.exe -SetDND On -setstate Away gives
        /// "-setdnd"→"on" and "-setstate"→"away". A trailing key without a value is dropped, and a
        /// repeated key keeps its first value because TryAdd does not overwrite.
        /// </summary>
        private void GenerateArgumentDic(string[] arguments)
        {
            for (int i = 1; i < arguments.Length; i++)
            {
                string argument = arguments[i].ToLower().Trim();
                i++;
                if (i < arguments.Length)
                {
                    string value = arguments[i].ToLower().Trim();
                    _argumentsDic.TryAdd(argument, value);
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Returns null when the key was not passed.
        /// </summary>
        private string GetArgumentValue(string argument)
        {
            string result = null;
            _argumentsDic.TryGetValue(argument, out result);

            return result;
        }

        /// <summary>
        /// A whitespace-only value is reported as null, the same as a missing one.
        /// </summary>
        public string GetCommunicatorPath()
        {
            string result = GetArgumentValue("-com");
            return string.IsNullOrWhiteSpace(result) ? null : result;
        }

        public string GetAsteriskPath()
        {
            string result = GetArgumentValue("-ast");
            return string.IsNullOrWhiteSpace(result) ? null : result;
        }

        public string GetChatPath()
        {
            string result = GetArgumentValue("-cha");
            return string.IsNullOrWhiteSpace(result) ? null : result;
        }

        /// <summary>
        /// Only "on" or "off" change do-not-disturb; any other value is ignored.
        /// </summary>
        private void SetDND()
        {
            string arg = GetArgumentValue("-setdnd");
            if (arg == null)
                return;

            bool? set = null;

            if (arg.Equals("on", StringComparison.InvariantCultureIgnoreCase))
            {
                set = true;
            }

            if (arg.Equals("off", StringComparison.InvariantCultureIgnoreCase))
            {
                set = false;
            }

            if (set != null)
            {
                GlobalPhoneControl.SetDndOnDefaultExtension((bool)set);
            }
        }


        /// <summary>
        /// The state must match a name in EmployeeStates case-insensitively, and it is sent only
        /// when the selected contact is an employee with a positive ID; otherwise nothing happens.
        /// </summary>
        private void SetState()
        {
            string state = GetArgumentValue("-setstate");

            if (state == null)
                return;

            var empState = DataContext.EmployeeStates.FirstOrDefault(s => s.Name.Equals(state, StringComparison.InvariantCultureIgnoreCase));

            if (empState != null)
            {
                if (DataContext.SelectedContact is EmployeeElement)
                {
                    EmployeeElement emp = DataContext.SelectedContact as EmployeeElement;
                    if (emp != null && emp.ID > 0)
                    {
                        GlobalProperty.CurrentContext.CommunicatorHandler.SetEmployeeState(emp.ID, empState.ID);
                    }
                }
            }
        }

        /// <summary>
        /// Must run before RunArguments or any getter, since it is what fills the argument
        /// dictionary.
        /// </summary>
        public void Start()
        {
            GenerateArgumentDic(Environment.GetCommandLineArgs());
        }

        public void Dispose()
        { }
    }
}
