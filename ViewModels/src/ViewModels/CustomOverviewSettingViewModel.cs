/*
 * Holds two bindable collections for a custom overview settings screen: the overview info items
 * and the custom overview models. SetupConstructor gives both new empty collections, and each
 * setter raises PropertyChanged only when a different instance is assigned.
 */
using GalaSoft.MvvmLight;
using Models.Overview;
using System.Collections.ObjectModel;

namespace ViewModels
{
    public class CustomOverviewSettingViewModel : ViewModelBase
    {
        private ObservableCollection<OverviewInfoAbstract> _allCustomOverviewInfo;
        private ObservableCollection<CustomOverviewModel> _customOverviewModelCollection;

        public ObservableCollection<OverviewInfoAbstract> AllCustomOverviewInfo
        {
            get
            {
                return _allCustomOverviewInfo;
            }
            set
            {
                // The comparison is by reference, so assigning the same collection again raises no
                // change notification.
                if (_allCustomOverviewInfo != value)
                {
                    _allCustomOverviewInfo = value;
                    RaisePropertyChanged(() => AllCustomOverviewInfo);
                }
            }
        }

        public ObservableCollection<CustomOverviewModel> CustomOverviewModelCollection
        {
            get { return _customOverviewModelCollection; }
            set
            {
                if (_customOverviewModelCollection != value)
                {
                    _customOverviewModelCollection = value;
                    RaisePropertyChanged(() => CustomOverviewModelCollection);
                }
            }
        }

        public void SetupConstructor(EditCustomOverviewViewModel editCustomOverviewViewModel)
        {
            // Each call replaces both collections with new empty ones, so bound views are notified
            // and any earlier items are dropped.
            CustomOverviewModelCollection = new ObservableCollection<CustomOverviewModel>();
            AllCustomOverviewInfo = new ObservableCollection<OverviewInfoAbstract>();
        }
    }
}
