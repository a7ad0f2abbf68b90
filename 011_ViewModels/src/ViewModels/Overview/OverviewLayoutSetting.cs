using System.Collections.Generic;
using Communicator.Services.DTO;
using Models;
using Models.Settings.Datalayer;

namespace ViewModels
{
    /// <summary>The overview wall's grid and layout, kept in the company's Overview settings group.</summary>
    public class OverviewLayoutSetting : SettingBase
    {
        public OverviewLayoutSetting(SettingGroup group, IDataContext dataContext) : base(group, dataContext)
        {
        }

        public int? Rows { get => Get<int?>(3); set => Set(value); }
        public int? Columns { get => Get<int?>(3); set => Set(value); }
        public bool? SwitchboardControls { get => Get<bool?>(); set => Set(value); }

        /// <summary>The placed items and spanned cells as JSON (an OverviewLayout).</summary>
        public string Layout { get => Get<string>(); set => Set(value); }
    }

    /// <summary>What the wall holds: the stored form of its items and spanned cells.</summary>
    public class OverviewLayout
    {
        public int? Rows { get; set; }
        public int? Columns { get; set; }
        public bool? SwitchboardControls { get; set; }
        public List<OverviewEntry> Contacts { get; set; } = new List<OverviewEntry>();
        public List<OverviewEntry> Queues { get; set; } = new List<OverviewEntry>();
        public List<OverviewEntry> Customs { get; set; } = new List<OverviewEntry>();
        public List<OverviewCell> Cells { get; set; } = new List<OverviewCell>();
    }

    /// <summary>A placed item: contact or queue by ID, custom cell by name.</summary>
    public class OverviewEntry
    {
        public int ID { get; set; }
        public SettingType Type { get; set; }
        public string Name { get; set; }
        public int Column { get; set; }
        public int Row { get; set; }
        public string Script { get; set; }
        public bool UseUserLayout { get; set; }
        public bool ShowAdvancedQueueView { get; set; }
    }
}
