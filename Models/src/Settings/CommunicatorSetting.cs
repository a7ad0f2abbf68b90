using System.Linq;
using Communicator.Services.DTO;
using Models.Settings.Datalayer;

namespace Models.Settings
{
    /// <summary>
    /// The root of the logged-in employee's settings: the employee's own settings and one
    /// CompanySetting per company; CurrentCompany is the one of EmployeeSetting.CurrentCompanyID.
    /// </summary>
    public class CommunicatorSetting : SettingBase
    {
        public const string CompanyGroupName = nameof(CompanySetting);

        public CommunicatorSetting(SettingGroup group, IDataContext dataContext) : base(group, dataContext)
        {
        }

        public EmployeeSetting EmployeeSetting => Child(g => new EmployeeSetting(g, DataContext));

        /// <summary>The settings of the current company (made when the company has none yet).</summary>
        public CompanySetting CurrentCompany
        {
            get
            {
                var companyID = EmployeeSetting.CurrentCompanyID;
                var companies = Children(CompanyGroupName, g => new CompanySetting(g, DataContext));
                var company = companies.FirstOrDefault(c => c.CompanyID == companyID);
                if (company == null)
                {
                    company = new CompanySetting(SettingGroup.NewGroup(CompanyGroupName), DataContext) { CompanyID = companyID };
                    AddChild(CompanyGroupName, company);
                }
                return company;
            }
        }
    }
}
