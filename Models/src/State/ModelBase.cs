using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GalaSoft.MvvmLight;

namespace Models
{
    /// <summary>
    /// Base of the models that wrap a server record (DTO) and read the loaded data through the data context.
    /// BeginEdit keeps the DTO's property values; CancelEdit puts them back; EndEdit keeps the edits.
    /// </summary>
    public abstract class ModelBase<TDTO> : ObservableObject where TDTO : class
    {
        private TDTO _dto;
        private Dictionary<PropertyInfo, object> _backup;

        protected ModelBase(TDTO dto, IDataContext dataContext)
        {
            _dto = dto;
            DataContext = dataContext;
        }

        public TDTO DTO
        {
            get { return _dto; }
            set
            {
                if (_dto == value) return;
                _dto = value;
                RaiseDTOAffectedProperties();
            }
        }

        public IDataContext DataContext { get; set; }

        public virtual void RaiseDTOAffectedProperties()
        {
            RaisePropertyChanged(string.Empty);
        }

        public virtual void BeginEdit()
        {
            if (_dto == null) return;
            _backup = WritableProperties().ToDictionary(p => p, p => CopyValue(p.GetValue(_dto)));
        }

        public virtual void EndEdit()
        {
            _backup = null;
        }

        public virtual void CancelEdit()
        {
            if (_backup == null) return;
            foreach (var entry in _backup) entry.Key.SetValue(_dto, CopyValue(entry.Value));
            _backup = null;
            RaiseDTOAffectedProperties();
        }

        private IEnumerable<PropertyInfo> WritableProperties()
        {
            return typeof(TDTO).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);
        }

        // Lists are copied so that items added or removed during the edit do not reach the kept values.
        private static object CopyValue(object value)
        {
            if (value is IList list && !(value is System.Array))
            {
                var copy = (IList)System.Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(item);
                return copy;
            }
            return value;
        }
    }
}
