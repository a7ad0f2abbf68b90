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

        /// <summary>Colour codes of the queue cells: the ranges (from, to) of waiting callers that paint a cell green, yellow or red.</summary>
        public int? GreenFrom { get => Get<int?>(); set => Set(value); }
        public int? GreenTo { get => Get<int?>(); set => Set(value); }
        public int? YellowFrom { get => Get<int?>(); set => Set(value); }
        public int? YellowTo { get => Get<int?>(); set => Set(value); }
        public int? RedFrom { get => Get<int?>(); set => Set(value); }
        public int? RedTo { get => Get<int?>(); set => Set(value); }

        /// <summary>The colour of a queue cell with this many waiting callers (red first); null when no range holds it.</summary>
        public string ColorCode(int waiting)
        {
            if (InRange(waiting, RedFrom, RedTo)) return "Red";
            if (InRange(waiting, YellowFrom, YellowTo)) return "Yellow";
            if (InRange(waiting, GreenFrom, GreenTo)) return "Green";
            return null;
        }

        private static bool InRange(int value, int? from, int? to) =>
            (from.HasValue || to.HasValue) && value >= (from ?? int.MinValue) && value <= (to ?? int.MaxValue);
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
