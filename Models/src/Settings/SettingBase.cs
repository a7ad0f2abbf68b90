/*
 * Maps a tree of SettingGroup DTOs onto observable objects. Get and Set convert a value to and
 * from an invariant-culture string Setting named after the caller. Child and Children find or
 * create sub-groups and wrap them through a per-object cache, so each group keeps one wrapper.
 * BeginEdit snapshots the whole DTO sub-tree, and CancelEdit restores it, prunes stale wrappers
 * and recurses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight;

namespace Models.Settings.Datalayer
{
    /// <summary>
    /// A settings object stored as a SettingGroup: each property is a named Setting of the group and
    /// each nested settings object a named sub-group. BeginEdit keeps the values of the whole
    /// sub-tree, CancelEdit puts them back (also in nested objects), EndEdit keeps the edits.
    /// </summary>
    public abstract class SettingBase : ObservableObject
    {
        /// <summary>
        /// Wrapper cache keyed by group: repeated reads return the same instance, and EndEdit and
        /// CancelEdit reach nested objects through it.
        /// </summary>
        private readonly Dictionary<SettingGroup, SettingBase> _children = new Dictionary<SettingGroup, SettingBase>();
        private Snapshot _backup;

        protected SettingBase(SettingGroup group, IDataContext dataContext)
        {
            // A null group gets a fresh one named after the runtime type, e.g. ChatSetting. The
            // lists are filled in so that later lookups never meet null.
            DTO = group ?? SettingGroup.NewGroup(GetType().Name);
            if (DTO.Settings == null) DTO.Settings = new List<Setting>();
            if (DTO.Groups == null) DTO.Groups = new List<SettingGroup>();
            DataContext = dataContext;
        }

        public SettingGroup DTO { get; private set; }

        public IDataContext DataContext { get; set; }

        protected T Get<T>(T defaultValue = default, [CallerMemberName] string name = null)
        {
            var setting = DTO.Settings.FirstOrDefault(s => s.Name == name);
            // A missing setting and a stored null both give the default passed in.
            if (setting?.Value == null) return defaultValue;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                // Enums parse by member name or number, matching what Set writes. Bad text falls
                // into the catch and yields the default instead of throwing.
                if (type.IsEnum) return (T)Enum.Parse(type, setting.Value);
                return (T)Convert.ChangeType(setting.Value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is InvalidCastException || ex is OverflowException)
            {
                return defaultValue;
            }
        }

        protected void Set<T>(T value, [CallerMemberName] string name = null)
        {
            // Invariant culture keeps numbers readable by Get whatever the machine culture is.
            var text = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            lock (DTO)
            {
                var setting = DTO.Settings.FirstOrDefault(s => s.Name == name);
                if (setting == null)
                {
                    // Setting null on a missing entry adds nothing, so unset values leave no empty
                    // rows.
                    if (text == null) return;
                    setting = new Setting { ID = Guid.NewGuid(), Name = name };
                    DTO.Settings.Add(setting);
                }
                // An unchanged value returns here and raises no event; the event below is raised
                // only after the lock is released.
                if (setting.Value == text) return;
                setting.Value = text;
            }
            RaisePropertyChanged(name);
        }

        /// <summary>The nested settings object stored in the sub-group of the given name (made when missing).</summary>
        protected TChild Child<TChild>(Func<SettingGroup, TChild> create, [CallerMemberName] string name = null) where TChild : SettingBase
        {
            SettingGroup group;
            lock (DTO)
            {
                group = DTO.Groups.FirstOrDefault(g => g.Name == name);
                if (group == null)
                {
                    group = SettingGroup.NewGroup(name);
                    DTO.Groups.Add(group);
                }
            }
            return Wrap(group, create);
        }

        /// <summary>The settings objects stored in every sub-group of the given name.</summary>
        protected List<TChild> Children<TChild>(string name, Func<SettingGroup, TChild> create) where TChild : SettingBase
        {
            List<SettingGroup> groups;
            lock (DTO) groups = DTO.Groups.Where(g => g.Name == name).ToList();
            return groups.Select(g => Wrap(g, create)).ToList();
        }

        protected void AddChild(string name, SettingBase child)
        {
            // The group is renamed before it is attached so that Children finds it under this
            // name. An already attached group is not added twice, but its cached wrapper is
            // replaced.
            child.DTO.Name = name;
            lock (DTO)
                if (!DTO.Groups.Contains(child.DTO)) DTO.Groups.Add(child.DTO);
            lock (_children) _children[child.DTO] = child;
        }

        protected bool RemoveChild(SettingBase child)
        {
            lock (_children) _children.Remove(child.DTO);
            lock (DTO) return DTO.Groups.Remove(child.DTO);
        }

        private TChild Wrap<TChild>(SettingGroup group, Func<SettingGroup, TChild> create) where TChild : SettingBase
        {
            lock (_children)
            {
                // A cached wrapper of another type is replaced by a new one from create, and the
                // factory runs inside the cache lock.
                if (_children.TryGetValue(group, out var known) && known is TChild child) return child;
                child = create(group);
                _children[group] = child;
                return child;
            }
        }

        public void BeginEdit()
        {
            // Covers the whole DTO sub-tree, nested groups included; calling again replaces the
            // earlier snapshot.
            _backup = new Snapshot(DTO);
        }

        public void EndEdit()
        {
            _backup = null;
            foreach (var child in Cached()) child.EndEdit();
        }

        public void CancelEdit()
        {
            if (_backup != null)
            {
                _backup.Restore();
                _backup = null;
            }
            lock (_children)
            {
                // After the restore, groups added during the edit are gone from DTO.Groups, and
                // their wrappers are dropped here so the recursion below skips them.
                foreach (var group in _children.Keys.Where(g => !DTO.Groups.Contains(g)).ToList()) _children.Remove(group);
            }
            // Nested wrappers usually hold no backup, since the root snapshot already restored
            // their groups; the call still prunes their caches and raises their events.
            foreach (var child in Cached()) child.CancelEdit();
            RaisePropertyChanged(string.Empty);
        }

        private List<SettingBase> Cached()
        {
            lock (_children) return _children.Values.ToList();
        }

        /// <summary>The values and the members of every group of a sub-tree, to put back in place.</summary>
        private sealed class Snapshot
        {
            private readonly List<Action> _restore = new List<Action>();

            public Snapshot(SettingGroup root)
            {
                Keep(root);
            }

            private void Keep(SettingGroup group)
            {
                // The lists are copied now so later adds and removes on the group cannot reach
                // what is kept. Values are kept separately because the Setting objects stay shared
                // and may be edited.
                var settings = (group.Settings ?? new List<Setting>()).ToList();
                var values = settings.Select(s => s.Value).ToList();
                var groups = (group.Groups ?? new List<SettingGroup>()).ToList();
                _restore.Add(() =>
                {
                    // Restores membership from fresh copies, so settings and groups added since
                    // the snapshot disappear and removed ones come back; then each kept setting
                    // gets its old value.
                    group.Settings = settings.ToList();
                    for (int i = 0; i < settings.Count; i++) settings[i].Value = values[i];
                    group.Groups = groups.ToList();
                });
                // Only groups present at snapshot time are walked, parents before children, and
                // Restore replays them in that order.
                groups.ForEach(Keep);
            }

            public void Restore()
            {
                _restore.ForEach(a => a());
            }
        }
    }
}
