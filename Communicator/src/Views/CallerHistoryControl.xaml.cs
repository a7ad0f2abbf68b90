/*
 * Mirrors the control's DataContext into the CallerHistories collection whenever that context is
 * an ObservableCollection of ICallerHistory, then raises PropertyChanged so bindings to that
 * property refresh. Any other context, including null, is ignored, so the last matching collection
 * stays in place.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Models;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for CallerHistoryControl.xaml
    /// </summary>
    public partial class CallerHistoryControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Starts empty so the property is never null before a matching DataContext arrives.
        /// </summary>
        private ObservableCollection<ICallerHistory> _callerhistories = new ObservableCollection<ICallerHistory>();
        public CallerHistoryControl()
        {
            InitializeComponent();
            this.DataContextChanged += CallerHistoryControl_DataContextChanged;

        }
        public ObservableCollection<ICallerHistory> CallerHistories
        {
            get
            {
                return _callerhistories;
            }
            set
            {
                _callerhistories = value;
                // Raised on every assignment, even when the same collection is set again.
                RaisePropertyChanged("CallerHistories");
            }
        }
        private void CallerHistoryControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.Property.Name == "DataContext")
            {
                // The cast yields null for any other type, so the check below keeps the previous
                // list.
                var histories = e.NewValue as System.Collections.ObjectModel.ObservableCollection<Models.ICallerHistory>;
                if (histories != null)
                {
                    CallerHistories = histories;
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copying the handler to a local first means a subscriber removed between the check
            // and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
