using GalaSoft.MvvmLight;

namespace Models.Overview
{
    /// <summary>Something that can be placed in a cell of the overview wall, shown under its name.</summary>
    public abstract class OverviewInfoAbstract : ObservableObject
    {
        private string _name;

        public string Name { get => _name; set => Set(ref _name, value); }
    }

    /// <summary>A custom cell of the overview wall, built on the data of the loaded company.</summary>
    public class CustomOverviewInfo : OverviewInfoAbstract
    {
        public CustomOverviewInfo(OverviewCustomSetting setting)
        {
            Setting = setting;
        }

        public OverviewCustomSetting Setting { get; }
    }

    /// <summary>The settings of a custom overview cell: the company data it shows.</summary>
    public class OverviewCustomSetting
    {
        public OverviewCustomSetting(IDataContext dataContext)
        {
            DataContext = dataContext;
        }

        public IDataContext DataContext { get; }
    }

    /// <summary>A custom overview listed in the custom overview settings.</summary>
    public class CustomOverviewModel : ObservableObject
    {
    }
}
