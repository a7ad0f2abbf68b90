using System;
using GalaSoft.MvvmLight;

namespace Models
{
    /// <summary>A switch of the phone system and its state (until EndTime, if timed).</summary>
    public class SwitchItem : ObservableObject
    {
        private string _name, _number;
        private SwitchStates _state;
        private DateTime? _endTime;

        public string Name { get => _name; set => Set(ref _name, value); }
        public string Number { get => _number; set => Set(ref _number, value); }
        public SwitchStates State { get => _state; set => Set(ref _state, value); }
        public DateTime? EndTime { get => _endTime; set => Set(ref _endTime, value); }
    }
}
