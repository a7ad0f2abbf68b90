using System;
using GalaSoft.MvvmLight;

namespace Models
{
    /// <summary>A queue placed on the overview wall, with its cell and its layout script.</summary>
    public class OverviewQueue : ObservableObject
    {
        private int _row, _column;
        private string _script;
        private bool _useUserLayout, _showAdvancedQueueView;

        public OverviewQueue(QueueElement queueElement)
        {
            QueueElement = queueElement;
        }

        public QueueElement QueueElement { get; }
        public int Row { get => _row; set => Set(ref _row, value); }
        public int Column { get => _column; set => Set(ref _column, value); }
        public bool ShowAdvancedQueueView { get => _showAdvancedQueueView; set => Set(ref _showAdvancedQueueView, value); }

        /// <summary>The user's layout script for the queue's cell; a new script redraws the cell.</summary>
        public string Script
        {
            get => _script;
            set { if (Set(ref _script, value)) GenerateGridAction?.Invoke(); }
        }

        public bool UseUserLayout
        {
            get => _useUserLayout;
            set { if (Set(ref _useUserLayout, value)) GenerateGridAction?.Invoke(); }
        }

        /// <summary>Set by the cell's control: redraws the cell from the script.</summary>
        public Action GenerateGridAction { get; set; }

        /// <summary>Set by the cell's control: opens the queue's own settings window.</summary>
        public Action OpenQueueSpecificWindow { get; set; }
    }

    /// <summary>A cell of the overview wall that spans more than one row or column.</summary>
    public class OverviewCell : ObservableObject
    {
        private int _row, _column, _rowSpan = 1, _columnSpan = 1;

        public int Row { get => _row; set => Set(ref _row, value); }
        public int Column { get => _column; set => Set(ref _column, value); }
        public int RowSpan { get => _rowSpan; set => Set(ref _rowSpan, Math.Max(1, value)); }
        public int ColumnSpan { get => _columnSpan; set => Set(ref _columnSpan, Math.Max(1, value)); }
    }
}
