using Communicator.Services.DTO;
using GalaSoft.MvvmLight;

namespace Models.Tree
{
    /// <summary>A call in a conference room.</summary>
    public class ConfrenceElement : ObservableObject, ITreeNode
    {
        private int _order;

        public ConfrenceElement(Confrence dto, IDataContext dataContext, IPhoneItem phoneItem, ConfrenceGroup group)
        {
            DTO = dto;
            DataContext = dataContext;
            PhoneItem = phoneItem;
            Group = group;
        }

        public Confrence DTO { get; }
        public IDataContext DataContext { get; }
        public IPhoneItem PhoneItem { get; }
        public ConfrenceGroup Group { get; }
        public string Channel => DTO.Channel;
        public string Name => string.IsNullOrEmpty(DTO.Name) ? DTO.Number : DTO.Name;
        public SettingType Type => SettingType.ContactNode;
        public int Order { get => _order; set => Set(ref _order, value); }

        /// <summary>The contact whose phone is in the conference, if the phone is known.</summary>
        public IContactNode Parent => PhoneItem?.TryGetParent;

        /// <summary>The call joins its room.</summary>
        public void AddConfrence(ConfrenceElement element)
        {
            DataContext.ConferenceElements.AddIfMissing(element);
            element.Group?.RaiseMembers();
        }

        /// <summary>The call has left its room.</summary>
        public void RemoveConfrence(ConfrenceElement element)
        {
            DataContext.ConferenceElements.Remove(element);
            element.Group?.RaiseMembers();
        }
    }
}
