using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight;
using Models.Services.ClickFunction.XMO.Interfaces;

namespace Models
{
    /// <summary>
    /// A CPR number taken from a call, to be handed to a practice program. Click copies the number to the
    /// clipboard and, when the profile names a target (program, address or template with "{cpr}"), starts it.
    /// </summary>
    public abstract class CprClick : ObservableObject, IClickFunction
    {
        private readonly bool _localLogIsActive;
        private ClickValueEnum _clickValue;

        protected CprClick(bool localLogIsActive)
        {
            _localLogIsActive = localLogIsActive;
        }

        public string CPRNumber { get; set; }
        public string CallerNumber { get; set; }
        public string CustomerNumber { get; set; }
        public DateTime StartDate { get; set; }
        public List<Communicator.Services.DTO.DeepdeskInfos> DeepdeskInfos { get; set; }
        public bool MaximizeWindow { get; set; }
        public ClickValueEnum ClickValue { get => _clickValue; set => Set(ref _clickValue, value); }

        /// <summary>The number filters the settings screen offers for this profile.</summary>
        public virtual IEnumerable<ClickValueEnum> ClickValueOptions => (ClickValueEnum[])Enum.GetValues(typeof(ClickValueEnum));

        /// <summary>What to start for the number, or null to copy it only.</summary>
        protected virtual string GetTarget(int companyId) => null;

        public void Click(int companyId)
        {
            if (string.IsNullOrEmpty(CPRNumber)) return;
            RunOnSta(() => System.Windows.Clipboard.SetText(CPRNumber));
            string target = GetTarget(companyId);
            if (!string.IsNullOrWhiteSpace(target)) Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
            WriteLocalLog(target);
        }

        /// <summary>Puts the number into a template ("{cpr}"), or after the program as its argument.</summary>
        protected string FromTemplate(string template)
        {
            if (string.IsNullOrWhiteSpace(template)) return null;
            return template.Contains("{cpr}") ? template.Replace("{cpr}", CPRNumber) : template.Trim() + " " + CPRNumber;
        }

        private static void RunOnSta(Action action)
        {
            var thread = new Thread(() => { try { action(); } catch (Exception) { } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }

        private void WriteLocalLog(string target)
        {
            if (!_localLogIsActive) return;
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CommunicatorLogs");
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "ClickFunction" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt"),
                $"{DateTime.Now:O} {GetType().Name} caller {CallerNumber} cpr {CPRNumber} target {target}{Environment.NewLine}");
        }
    }
}

namespace Models.Services.ClickFunction
{
    /// <summary>The plain CPR profile: the number is copied.</summary>
    public class Cpr : CprClick
    {
        public Cpr(bool localLogIsActive) : base(localLogIsActive) { }
    }

    /// <summary>The window is only brought up (maximized) on calls; the number is copied.</summary>
    public class MaximizeClick : CprClick
    {
        public MaximizeClick(bool localLogIsActive) : base(localLogIsActive) { MaximizeWindow = true; }
    }

    /// <summary>A profile whose target is a program or address template from the settings.</summary>
    public abstract class TemplateClick : CprClick
    {
        private readonly string _template;

        protected TemplateClick(string template, bool localLogIsActive) : base(localLogIsActive) { _template = template; }

        protected override string GetTarget(int companyId) => FromTemplate(_template);
    }

    public class VetvisionClick : TemplateClick
    {
        public VetvisionClick(bool localLogIsActive) : this(null, localLogIsActive) { }
        public VetvisionClick(string setting, bool localLogIsActive) : base(setting, localLogIsActive) { }
    }

    public class DentalSuiteClick : TemplateClick
    {
        public DentalSuiteClick(bool localLogIsActive) : this(null, localLogIsActive) { }
        public DentalSuiteClick(string setting, bool localLogIsActive) : base(setting, localLogIsActive) { }
        public override IEnumerable<ClickValueEnum> ClickValueOptions => new[] { ClickValueEnum.NotValid, ClickValueEnum.Valid };
    }

    public class NovaxClick : TemplateClick
    {
        public NovaxClick(bool localLogIsActive) : this(null, localLogIsActive) { }
        public NovaxClick(string setting, bool localLogIsActive) : base(setting, localLogIsActive) { }
    }

    /// <summary>A profile whose version says whether the program takes the number through its address scheme.</summary>
    public abstract class SchemeClick : CprClick
    {
        private readonly bool _useScheme;
        private readonly string _scheme;

        protected SchemeClick(string scheme, bool useScheme, bool localLogIsActive) : base(localLogIsActive)
        {
            _scheme = scheme;
            _useScheme = useScheme;
        }

        protected override string GetTarget(int companyId) => _useScheme ? _scheme + ":" + CPRNumber : null;
    }

    public class DentaVision : SchemeClick
    {
        public DentaVision(bool localLogIsActive) : this(null, localLogIsActive) { }
        public DentaVision(DentaVisionVersionEnum? version, bool localLogIsActive) : base("dentavision", version == DentaVisionVersionEnum.Protocol, localLogIsActive) { }
    }

    public class Complimenta : SchemeClick
    {
        public Complimenta(bool localLogIsActive) : this(null, localLogIsActive) { }
        public Complimenta(ComplimentaVersionEnum? version, bool localLogIsActive) : base("complimenta", version == ComplimentaVersionEnum.Protocol, localLogIsActive) { }
    }

    /// <summary>Deepdesk: the number goes to the Deepdesk id of the employee on the called extension.</summary>
    public class DeepdeskClick : SchemeClick
    {
        public DeepdeskClick(bool localLogIsActive) : this(null, localLogIsActive) { }
        public DeepdeskClick(DeepdeskVersionEnum? version, bool localLogIsActive) : base("deepdesk", version == DeepdeskVersionEnum.Protocol, localLogIsActive) { }

        protected override string GetTarget(int companyId)
        {
            string target = base.GetTarget(companyId);
            string id = DeepdeskInfos?.FirstOrDefault(d => d.Extension == CustomerNumber || d.Extension == CallerNumber)?.DeepdeskID;
            return target != null && id != null ? target + "?agent=" + Uri.EscapeDataString(id) : target;
        }
    }

    public class XMOClick : CprClick
    {
        private readonly IXMOLocator _locator;

        public XMOClick(bool localLogIsActive) : this(localLogIsActive, null) { }
        public XMOClick(bool localLogIsActive, IXMOLocator locator) : base(localLogIsActive) { _locator = locator; }

        protected override string GetTarget(int companyId) => _locator?.GetTarget(CPRNumber);
    }
}

namespace Models.Services.ClickFunction.XMO.Interfaces
{
    /// <summary>Finds how the XMO program is reached for a number.</summary>
    public interface IXMOLocator
    {
        string GetTarget(string cprNumber);
    }
}

namespace Models.Services.ClickFunction.XMO.Impl
{
    using Models.Services.ClickFunction.XMO.Interfaces;

    public class XMOLocator : IXMOLocator
    {
        private readonly XMOVersionEnum? _version;

        public XMOLocator(XMOVersionEnum? version) { _version = version; }

        public string GetTarget(string cprNumber) => _version == XMOVersionEnum.Protocol ? "xmo:" + cprNumber : null;
    }
}
