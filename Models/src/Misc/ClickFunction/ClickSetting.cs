using Communicator.Services.DTO;
using Models.Settings;
using Models.Settings.Datalayer;

namespace Models
{
    /// <summary>The click-function settings of the employee in a company (CompanySetting.ClickFunction).</summary>
    public class ClickFunction : SettingBase
    {
        public ClickFunction(SettingGroup group, IDataContext dataContext) : base(group, dataContext)
        {
        }

        public bool? IsActive { get => Get<bool?>(); set => Set(value); }
        /// <summary>The profile, a ClickFunctionsEnum value.</summary>
        public int? Function { get => Get<int?>(); set => Set(value); }
        /// <summary>A ClickValueEnum value.</summary>
        public int? ClickValueType { get => Get<int?>(); set => Set(value); }
        /// <summary>A Communicator.Services.ClickFunction.CallValueEnum value.</summary>
        public int? CallValueType { get => Get<int?>(); set => Set(value); }
        public string Extension { get => Get<string>(); set => Set(value); }
        public bool? Maximize { get => Get<bool?>(); set => Set(value); }
        public bool? AutoClick { get => Get<bool?>(); set => Set(value); }
        public bool? ClearOn { get => Get<bool?>(); set => Set(value); }
        public bool? NoTrigger { get => Get<bool?>(); set => Set(value); }
        public DentaVisionVersionEnum? DentaVisionVersionSetting { get => Get<DentaVisionVersionEnum?>(); set => Set(value); }
        public ComplimentaVersionEnum? ComplimentaVersionSetting { get => Get<ComplimentaVersionEnum?>(); set => Set(value); }
        public DeepdeskVersionEnum? DeepdeskVersionSetting { get => Get<DeepdeskVersionEnum?>(); set => Set(value); }
        public XMOVersionEnum? XMOVersionSetting { get => Get<XMOVersionEnum?>(); set => Set(value); }
        /// <summary>Program or address the Vetvision click opens; "{cpr}" stands for the number.</summary>
        public string VetvisionClickSetting { get => Get<string>(); set => Set(value); }
        public string DentalSuiteSetting { get => Get<string>(); set => Set(value); }
        public string NovaxSetting { get => Get<string>(); set => Set(value); }
        public WindowPosition Position => Child(g => new WindowPosition(g, DataContext));
    }

    public enum ClickFunctionsEnum { None, Cpr, Maximize, Vetvision, DentaVision, Complimenta, Deepdesk, XMO, DentalSuite, Novax }

    /// <summary>Which numbers make a click: only valid CPR numbers, any, or valid ones also when the caller's name hides them.</summary>
    public enum ClickValueEnum { NotValid, Valid, ValidOrHidden }

    /// <summary>When the main window is shown on a phone event.</summary>
    public enum PhoneEvents { None, IncomingCall, AnsweredCall }

    /// <summary>How the CPR number reaches the program: copied to the clipboard, or opened through the program's registered address scheme.</summary>
    public enum DentaVisionVersionEnum { Clipboard, Protocol }

    public enum ComplimentaVersionEnum { Clipboard, Protocol }

    public enum DeepdeskVersionEnum { Clipboard, Protocol }

    public enum XMOVersionEnum { Clipboard, Protocol }

    /// <summary>A look-up made for a call; Click hands it to the practice program.</summary>
    public interface IClickFunction
    {
        ClickValueEnum ClickValue { get; set; }
        bool MaximizeWindow { get; set; }
        void Click(int companyId);
    }
}
