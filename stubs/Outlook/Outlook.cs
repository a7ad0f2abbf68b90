// Stand-in for the Outlook interop assembly (Microsoft.Office.Interop.Outlook). Outlook is a host
// program that cannot run here, so this plain stand-in has only the members the Outlook contact
// import calls: its one MAPI namespace serves a contacts folder that is empty, so an import finds
// no contacts and removes the ones an earlier import added.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderContacts = 10
    }

    public class Application
    {
        private readonly NameSpace _mapi = new NameSpace();

        public NameSpace GetNamespace(string type)
        {
            if (!string.Equals(type, "MAPI", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Only the MAPI namespace exists.", nameof(type));
            return _mapi;
        }
    }

    public class NameSpace
    {
        private readonly Dictionary<OlDefaultFolders, MAPIFolder> _folders = new Dictionary<OlDefaultFolders, MAPIFolder>();

        public MAPIFolder GetDefaultFolder(OlDefaultFolders folderType)
        {
            if (!_folders.TryGetValue(folderType, out MAPIFolder folder))
                _folders[folderType] = folder = new MAPIFolder();
            return folder;
        }
    }

    public class MAPIFolder
    {
        public Items Items { get; } = new Items();
    }

    /// <summary>A folder's items; the indexer is 1-based like Outlook's.</summary>
    public class Items
    {
        private readonly List<object> _items = new List<object>();

        public int Count => _items.Count;

        public object this[int index]
        {
            get
            {
                if (index < 1 || index > _items.Count)
                    throw new IndexOutOfRangeException("Items are numbered from 1 to Count.");
                return _items[index - 1];
            }
        }
    }

    public class ContactItem
    {
        public string FullName { get; set; }
        public string CompanyName { get; set; }
        public string Email1Address { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
    }
}
