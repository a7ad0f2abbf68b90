using System;
using System.Linq;

namespace Models
{
    /// <summary>The state an employee is in since a point in time.</summary>
    public class EmployeeStateEntry : ModelBase<Communicator.Services.DTO.EmployeeStateEntry>, IDisposable
    {
        private EmployeeState _state;

        public EmployeeStateEntry(Communicator.Services.DTO.EmployeeStateEntry dto, IDataContext dataContext) : base(dto, dataContext)
        {
        }

        /// <summary>The loaded state the entry points at (resolved on first read).</summary>
        public EmployeeState State
        {
            get
            {
                if (_state == null || _state.ID != DTO.StateID)
                    _state = DataContext?.EmployeeStates?.FirstOrDefault(s => s.ID == DTO.StateID);
                return _state;
            }
        }

        /// <summary>Lets go of the resolved state; it is looked up again when read.</summary>
        public void Dispose()
        {
            _state = null;
        }
    }
}
