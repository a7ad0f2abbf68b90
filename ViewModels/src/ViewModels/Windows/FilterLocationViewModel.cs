/*
 * Filters the contacts tree by location: a hidden location's group is left out of the tree.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Models;
using ViewModels.Globals;

namespace ViewModels
{
    public class FilterLocationViewModel : ViewModelBase
    {
        private RelayCommand<CompanyLocationNode> _toggleLocationCommand;
        private RelayCommand _showAllCommand;

        public FilterLocationViewModel(IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;
        }

        public IGlobalProperty GlobalProperty { get; }

        /// <summary>
        /// Every read builds a new list sorted by name from the data context. The list is a copy,
        /// but the location nodes in it are the same objects the tree uses, so setting IsHidden on
        /// them changes the filter.
        /// </summary>
        public List<CompanyLocationNode> Locations => GlobalProperty.CurrentContext.DataContext.Locations.OrderBy(l => l.Name).ToList();

        /// <summary>
        /// IsFiltered is true when at least one location is hidden; SetShown raises its change
        /// after each toggle.
        /// </summary>
        public bool IsFiltered => Locations.Any(l => l.IsHidden);

        /// <summary>
        /// The toggle passes the current IsHidden as the new "shown" value, so a hidden location
        /// becomes shown and a shown one becomes hidden. The command cannot run with a null
        /// location.
        /// </summary>
        public RelayCommand<CompanyLocationNode> ToggleLocationCommand => _toggleLocationCommand ??= new RelayCommand<CompanyLocationNode>(l => SetShown(l, l.IsHidden), l => l != null);
        public RelayCommand ShowAllCommand => _showAllCommand ??= new RelayCommand(() => Locations.ForEach(l => SetShown(l, true)));

        public void SetShown(CompanyLocationNode location, bool shown)
        {
            location.IsHidden = !shown;
            // Each call rebuilds the elements, so ShowAllCommand rebuilds them once per location;
            // with 12 locations that is 12 rebuilds.
            GlobalProperty.UpdateElements();
            RaisePropertyChanged(nameof(IsFiltered));
        }
    }
}
