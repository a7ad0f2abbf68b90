/*
 * The user's access rights for the views: FunctionViewModel[Chat] is true when the user has the
 * function Chat (see Models.Functions); the bindings are told when the rights change.
 */
using System;
using System.Collections.Specialized;
using GalaSoft.MvvmLight;
using Models;
using ViewModels.Globals;

namespace ViewModels
{
    public class FunctionsViewModel : ViewModelBase
    {
        private INotifyCollectionChanged _watched;

        public FunctionsViewModel(IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;
            Watch();
        }

        public IGlobalProperty GlobalProperty { get; }

        public bool this[string function] => Enum.TryParse(function, true, out Functions value) && HaveAccess(value);

        public bool HaveAccess(Functions function)
        {
            Watch();
            return GlobalProperty.HaveAccess(function);
        }

        /// <summary>Follows the current list of rights (it is replaced on log-in).</summary>
        private void Watch()
        {
            var functions = GlobalProperty.CurrentFunctions;
            if (functions == null || ReferenceEquals(functions, _watched))
                return;
            if (_watched != null)
                _watched.CollectionChanged -= OnFunctionsChanged;
            _watched = functions;
            _watched.CollectionChanged += OnFunctionsChanged;
        }

        private void OnFunctionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("Item[]");
        }
    }
}
