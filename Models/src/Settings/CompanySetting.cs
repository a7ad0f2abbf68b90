/*
 * Holds one company's settings for an employee as typed values read and written through Get and
 * Set. Single nested groups (click function, overview, switchboard, softphone, window positions)
 * are made through Child, and repeated groups (queue windows, watched employees) through Children
 * under a group name. Adding or removing a repeated group goes through the Add and Remove methods.
 * These pass the child to AddChild or RemoveChild under the same name, then raise the change
 * notice for the list property, which has no setter of its own. The smaller classes are the groups
 * these members hand out, each built from a SettingGroup and the shared data context.
 */
using System.Collections.Generic;
using System.Linq;
using Communicator.Services.DTO;
using Models.Settings.Datalayer;

namespace Models.Settings
{
    /// <summary>The employee's settings in one company: phone, windows, click function, watch list.</summary>
    public class CompanySetting : SettingBase
    {
        /// <summary>
        /// nameof makes these names follow the class names, so renaming QueueWindow or
        /// WatchEmployee changes the name under which those children are read by Children and added
        /// by AddChild.
        /// </summary>
        public const string QueueWindowGroupName = nameof(QueueWindow);
        public const string WatchEmployeeGroupName = nameof(WatchEmployee);

        public CompanySetting(SettingGroup group, IDataContext dataContext) : base(group, dataContext)
        {
        }

        /// <summary>
        /// CommunicatorSetting.CurrentCompany picks this group by comparing CompanyID with
        /// EmployeeSetting.CurrentCompanyID, and it sets this value on the group it makes when none
        /// matches.
        /// </summary>
        public int? CompanyID { get => Get<int?>(); set => Set(value); }
        public int? EmployeeID { get => Get<int?>(); set => Set(value); }
        public int? Extension { get => Get<int?>(); set => Set(value); }
        public int? SMSExtension { get => Get<int?>(); set => Set(value); }
        public string IP { get => Get<string>(); set => Set(value); }
        public bool? LockIP { get => Get<bool?>(); set => Set(value); }
        public string Redial { get => Get<string>(); set => Set(value); }
        public bool? KnockOnIsActive { get => Get<bool?>(); set => Set(value); }
        public bool? KnockOnIsActiveMemorizedValue { get => Get<bool?>(); set => Set(value); }
        public bool? UseMobileNameForSMS { get => Get<bool?>(); set => Set(value); }
        public bool? AutoSyncOutlook { get => Get<bool?>(); set => Set(value); }
        public bool? DisableMinimizeQueueWindows { get => Get<bool?>(); set => Set(value); }

        public ClickFunction ClickFunction => Child(g => new ClickFunction(g, DataContext));
        public OverviewSetting Overview => Child(g => new OverviewSetting(g, DataContext));
        public SwitchboardSetting Switchboard => Child(g => new SwitchboardSetting(g, DataContext));
        public SoftphoneSetting Softphone => Child(g => new SoftphoneSetting(g, DataContext));

        /// <summary>
        /// Read through Children on each access; add and remove through AddQueueWindow and
        /// RemoveQueueWindow, since only those raise the notice for this property.
        /// </summary>
        public List<QueueWindow> QueueWindows => Children(QueueWindowGroupName, g => new QueueWindow(g, DataContext));

        public List<WatchEmployee> WatchEmployees => Children(WatchEmployeeGroupName, g => new WatchEmployee(g, DataContext));

        public void AddQueueWindow(QueueWindow window)
        {
            AddChild(QueueWindowGroupName, window);
            // The list property has no setter, so bound views learn of the new window only through
            // this notice.
            RaisePropertyChanged(nameof(QueueWindows));
        }

        public void RemoveQueueWindow(QueueWindow window)
        {
            // The notice is raised only when RemoveChild reports a removal; a window that is not
            // among the children changes nothing and raises nothing.
            if (RemoveChild(window)) RaisePropertyChanged(nameof(QueueWindows));
        }

        public void AddWatchEmployee(WatchEmployee watch)
        {
            AddChild(WatchEmployeeGroupName, watch);
            // Same reason as in AddQueueWindow: WatchEmployees has no setter to raise the notice
            // itself.
            RaisePropertyChanged(nameof(WatchEmployees));
        }

        public void RemoveWatchEmployee(WatchEmployee watch)
        {
            // As with queue windows, no notice is raised when the watch was not among the
            // children.
            if (RemoveChild(watch)) RaisePropertyChanged(nameof(WatchEmployees));
        }
    }

    /// <summary>A queue window the employee keeps open, and where it stands.</summary>
    public class QueueWindow : SettingBase
    {
        public QueueWindow(SettingGroup group, IDataContext dataContext) : base(group, dataContext)
        {
        }

        public int? CompanyID { get => Get<int?>(); set => Set(value); }
        /// <summary>
        /// Unlike CompanyID, Queue is a non-nullable int read through Get&lt;int&gt;.
        /// </summary>
        public int Queue { get => Get<int>(); set => Set(value); }
        public WindowPosition Position => Child(g => new WindowPosition(g, DataContext));
    }

    /// <summary>An employee whose state changes the logged-in employee is told about.</summary>
    public class WatchEmployee : SettingBase
    {
        public WatchEmployee(SettingGroup group, IDataContext dataContext) : base(group, dataContext)
        {
        }

        /// <summary>
        /// Employee is derived from EmployeeID on each read, so the setter also raises its notice.
        /// Employee is null when the id is not among the loaded EmployeeElements or when
        /// DataContext or ContactElements is null.
        /// </summary>
        public int EmployeeID { get => Get<int>(); set { Set(value); RaisePropertyChanged(nameof(Employee)); } }

        /// <summary>The loaded employee, or null when the employee is not in the loaded data.</summary>
        public EmployeeElement Employee => DataContext?.ContactElements?.OfType<EmployeeElement>().FirstOrDefault(e => e.ID == EmployeeID);
    }

    public class OverviewSetting : SettingBase
    {
        public OverviewSetting(SettingGroup group, IDataContext dataContext) : base(group, dataContext)
        {
        }

        public bool? OpenOnStartup { get => Get<bool?>(); set => Set(value); }
        public bool? StartOverviewFullscreen { get => Get<bool?>(); set => Set(value); }
        public bool? OverviewFullscreen { get => Get<bool?>(); set => Set(value); }
        public WindowPosition Position => Child(g => new WindowPosition(g, DataContext));

        public void RaiseProperties()
        {
            // An empty property name tells WPF bindings that every property of this object may
            // have changed, so all of them are read again.
            RaisePropertyChanged(string.Empty);
        }
    }

    /// <summary>Where a window stands, its size, state and visibility (enum names of WindowState / Visibility).</summary>
    public class WindowPosition : SettingBase
    {
        /// <summary>
        /// Builds a position with no group and no data context; both are passed on to the base as
        /// null.
        /// </summary>
        public WindowPosition() : this(null, null)
        {
        }

        public WindowPosition(SettingGroup group, IDataContext dataContext) : base(group, dataContext)
        {
        }

        public int? Top { get => Get<int?>(); set => Set(value); }
        public int? Left { get => Get<int?>(); set => Set(value); }
        public int? Height { get => Get<int?>(); set => Set(value); }
        public int? Width { get => Get<int?>(); set => Set(value); }
        public bool? Topmost { get => Get<bool?>(); set => Set(value); }
        public string WindowState { get => Get<string>(); set => Set(value); }
        public string Visibility { get => Get<string>(); set => Set(value); }
    }

    /// <summary>A key combination that runs a phone function (Type names the function).</summary>
    public class Hotkey : SettingBase
    {
        /// <summary>
        /// Builds a hotkey with a data context but no group; the null group is passed on to the
        /// base.
        /// </summary>
        public Hotkey(IDataContext dataContext) : this(null, dataContext)
        {
        }

        public Hotkey(SettingGroup group, IDataContext dataContext) : base(group, dataContext)
        {
        }

        public string Type { get => Get<string>(); set => Set(value); }
        public string Key { get => Get<string>(); set => Set(value); }
        public bool? Alt { get => Get<bool?>(); set => Set(value); }
        public bool? Ctrl { get => Get<bool?>(); set => Set(value); }
        public bool? Shift { get => Get<bool?>(); set => Set(value); }
        public bool? IsActive { get => Get<bool?>(); set => Set(value); }
    }
}

namespace Models
{
    /// <summary>The switchboard window of a company: on/off, its queue, position and panel sizes.</summary>
    public class SwitchboardSetting : SettingBase
    {
        public SwitchboardSetting(SettingGroup group, IDataContext dataContext) : base(group, dataContext)
        {
        }

        public bool? IsActive { get => Get<bool?>(); set => Set(value); }
        public string ActiveQueue { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Fully qualified because this class sits in the Models namespace while WindowPosition is
        /// declared in Models.Settings.
        /// </summary>
        public Models.Settings.WindowPosition Position => Child(g => new Models.Settings.WindowPosition(g, DataContext));
        public double? CenterButtomHeight { get => Get<double?>(); set => Set(value); }
        public double? Right1Height { get => Get<double?>(); set => Set(value); }
        public double? Left1Height { get => Get<double?>(); set => Set(value); }
        public double? Left2Height { get => Get<double?>(); set => Set(value); }
        public double? LeftLeftWidth { get => Get<double?>(); set => Set(value); }
        public double? LeftWidth { get => Get<double?>(); set => Set(value); }
        public double? RightWidth { get => Get<double?>(); set => Set(value); }
    }

    /// <summary>The softphone of a company: on/off, its configuration, headset and behaviour.</summary>
    public class SoftphoneSetting : SettingBase
    {
        public SoftphoneSetting(SettingGroup group, IDataContext dataContext) : base(group, dataContext)
        {
        }

        public bool? IsActive { get => Get<bool?>(); set => Set(value); }
        /// <summary>
        /// Config and Headset are held as plain strings, read and written through Get and Set like
        /// the flags around them.
        /// </summary>
        public string Config { get => Get<string>(); set => Set(value); }
        public string Headset { get => Get<string>(); set => Set(value); }
        public bool? PlayPauseMusic { get => Get<bool?>(); set => Set(value); }
        public bool? ShowDialpad { get => Get<bool?>(); set => Set(value); }
    }
}
