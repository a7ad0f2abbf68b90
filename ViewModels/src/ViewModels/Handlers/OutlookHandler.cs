/*
 * Brings the default Outlook contacts folder into one contact group keyed "outlook_contacts". Each
 * Outlook contact with a full name becomes or updates a ContactElement, and each of its eight
 * phone fields becomes or updates a custom ContactPhone. Phones and contacts no longer produced by
 * Outlook are removed locally and their DTOs sent to RemoveDTO, then the group DTO is saved and
 * custom contacts are refreshed. The import runs on a thread-pool task and reports success as a
 * bool, and failures are logged.
 */
using Communicator.Services.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Globals;
using Models;
using System.Threading.Tasks;
using Outlook = Microsoft.Office.Interop.Outlook;
using ContactPhone = Models.ContactPhone;

namespace ViewModels.Handlers
{
    public class OutlookHandler : IOutlookHandler
    {
        private readonly IDataContext _dataContext;
        private readonly IGlobalProperty _globalProperty;
        /// <summary>
        /// Key used to find the imported group again, so a later import reuses the same group
        /// instead of building a new one.
        /// </summary>
        private const string GROUP_OUTLOOKCONTACTS = "outlook_contacts";

        public OutlookHandler(IDataContext dataContext, IGlobalProperty globalProperty)
        {
            _dataContext = dataContext;
            _globalProperty = globalProperty;
        }

        /// <summary>
        /// Import contcts from Outlook
        /// </summary>
        public Task<bool> ImportOutlookContactsAsync()
        {
            // The Outlook interop calls run inside Task.Run so the caller is not blocked;
            // exceptions from the try block are caught inside the lambda, so the task yields false
            // instead of faulting.
            return Task.Run(() =>
            {
                bool result = true;
                // Declared outside the try so the catch block and the later failure log can report
                // whether the folder was obtained and how many items it held.
                Outlook.MAPIFolder folder = null;
                try
                {
                    Outlook.Application outlookApp = new Outlook.Application();
                    Outlook.NameSpace outlookNS = outlookApp.GetNamespace("MAPI");
                    folder = outlookNS.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);

                    // An existing group with the key is reused; otherwise a new one is built and
                    // stamped with the signed-in employee's company and ID before it is first
                    // saved.
                    ContactGroupNode group = GetGroupByKey(GROUP_OUTLOOKCONTACTS);

                    if (group == null)
                    {
                        group = new ContactGroupNode(new ContactGroup { GroupName = "Outlook Contacts", GroupKey = GROUP_OUTLOOKCONTACTS }, _dataContext);
                        group.DTO.CompanyID = _globalProperty.Employee.CompanyID;
                        group.DTO.EmployeeID = _globalProperty.Employee.ID;
                    }

                    // contactNames gathers the name of every Outlook contact handled in this run,
                    // and group members whose name is missing from it are deleted afterwards;
                    // allDeletedPhones gathers phones dropped from kept contacts so they are
                    // removed in one batch.
                    List<string> contactNames = new List<string>();
                    List<ContactPhone> allDeletedPhones = new List<ContactPhone>();
                    // Outlook item collections are 1-based, so the loop runs from 1 to Count
                    // inclusive; items that are not ContactItem are skipped.
                    for (int itemIndex = 1; itemIndex <= folder.Items.Count; itemIndex++)
                    {
                        if (folder.Items[itemIndex] is Outlook.ContactItem)
                        {
                            Outlook.ContactItem outlookContact = (Outlook.ContactItem)folder.Items[itemIndex];
                            UpdateOrCreateContact(outlookContact, group, contactNames, allDeletedPhones);
                        }
                    }


                    // Removed phones are sent to the service as their DTOs in a single RemoveDTO
                    // call, which is skipped when the list is empty.
                    List<BaseSaveDTO> deletedPhonesDTO = new List<BaseSaveDTO>();
                    allDeletedPhones.ForEach(p =>
                    {
                        deletedPhonesDTO.Add(p.DTO);
                    });

                    if (deletedPhonesDTO.Any())
                    {
                        _globalProperty.CurrentContext.CommunicatorHandler.RemoveDTO(deletedPhonesDTO);
                    }

                    // A group member counts as deleted when no Outlook contact in this run
                    // produced its name; it is detached from the group and its DTO sent to
                    // RemoveDTO.
                    List<ContactElement> deletedContacts =
                                                            group.AllMembers.Where(m => !contactNames.Contains(m.Name)).OfType<ContactElement>().ToList();
                    List<BaseSaveDTO> deletedContactsDTO = new List<BaseSaveDTO>();

                    deletedContacts.ForEach(c =>
                   {
                        group.RemoveContact(c);
                        deletedContactsDTO.Add(c.DTO);
                       
                   });

                    if (deletedContactsDTO.Any())
                    {
                        _globalProperty.CurrentContext.CommunicatorHandler.RemoveDTO(deletedContactsDTO);
                    }

                    // The save result is the success test: anything that is not a ContactGroup,
                    // including null, makes the import report false, while custom contacts are
                    // still refreshed.
                    ContactGroup contactGroup = _globalProperty.CurrentContext.CommunicatorHandler.SaveDTO(group.DTO) as ContactGroup;

                    if (contactGroup == null)
                    {
                        result = false;
                    }
                    _globalProperty.CurrentContext.CommunicatorHandler.RefreshCustomContacts();
                }
                catch (Exception e)
                {
                    result = false;
                    string contactsExist = "Outlook group didn't save proper. Contacts is ";
                    if (folder != null)
                    {
                        contactsExist += "good and contains ";
                        if (folder.Items != null)
                        {
                            contactsExist += folder.Items.Count.ToString();
                            contactsExist += " elements.";
                        }
                        else
                            contactsExist += "null";
                    }
                    else
                        contactsExist += "null ";

                    Helpers.Logger.LogError(e, contactsExist);
                }

                // Runs whenever result is false, so both a failed save and a caught exception end
                // here; after an exception the folder state is logged again with a generic
                // exception.
                if (!result)
                {
                    string contactsExist = "Outlook group didn't save proper. Contacts is ";
                    if (folder != null)
                    {
                        contactsExist += "good and contains ";
                        if (folder.Items != null)
                        {
                            contactsExist += folder.Items.Count.ToString();
                            contactsExist += " elements.";
                        }
                        else
                            contactsExist += "null";
                    }
                    else
                        contactsExist += "null ";
                    Helpers.Logger.LogError(new Exception("Outlook failed"), contactsExist);
                }
                return result;
            });
        }

        /// <summary>
        /// Maps one Outlook contact onto a ContactElement in parent. The local name is the full
        /// name plus ", " and the company when one is set, e.g. full name "A B" with company "C"
        /// gives "A B, C"; later runs look the contact up by this combined name.
        /// </summary>
        private void UpdateOrCreateContact(Outlook.ContactItem outlookContact, ContactGroupNode parent, List<string> contactNames, List<ContactPhone> allDeletedPhones)
        {
            // Contacts without a full name are skipped entirely and never reach contactNames.
            if (string.IsNullOrEmpty(outlookContact.FullName))
                return;
            string contactName = outlookContact.FullName + (string.IsNullOrWhiteSpace(outlookContact.CompanyName) ? "" : ", " + outlookContact.CompanyName);
            ContactElement contact = GetContactByName(parent, contactName);

            if (contact == null)
            {
                contact = new ContactElement(new Contact { ContactName = contactName, CompanyID = _globalProperty.Employee.CompanyID }, _dataContext);
                parent.AddContact(contact);
            }

            // phoneNumbers gathers the normalised numbers found on this Outlook contact; any
            // existing phone whose extension is not among them is removed below.
            List<string> phoneNumbers = new List<string>();
            // The first e-mail address, with every space removed, is copied onto each phone of the
            // contact.
            string email = TrimString(outlookContact.Email1Address);

            // Eight Outlook phone fields are read in turn; only MobileTelephoneNumber marks its
            // phone as mobile, and empty fields are ignored.
            UpdateOrCreateContact(outlookContact.HomeTelephoneNumber, false, email, contact, phoneNumbers);
            UpdateOrCreateContact(outlookContact.Home2TelephoneNumber, false, email, contact, phoneNumbers);
            UpdateOrCreateContact(outlookContact.MobileTelephoneNumber, true, email, contact, phoneNumbers);
            UpdateOrCreateContact(outlookContact.BusinessTelephoneNumber, false, email, contact, phoneNumbers);
            UpdateOrCreateContact(outlookContact.Business2TelephoneNumber, false, email, contact, phoneNumbers);
            UpdateOrCreateContact(outlookContact.OtherTelephoneNumber, false, email, contact, phoneNumbers);
            UpdateOrCreateContact(outlookContact.PrimaryTelephoneNumber, false, email, contact, phoneNumbers);
            UpdateOrCreateContact(outlookContact.CarTelephoneNumber, false, email, contact, phoneNumbers);
            List<ContactPhone> deletedPhones =
                                                contact.AllMembers.OfType<ContactPhone>().Where(m => !phoneNumbers.Contains(m.Extension)).ToList();

            foreach (ContactPhone phone in deletedPhones)
            {
                contact.RemovePhone(phone);
                allDeletedPhones.Add(phone);
            }

            // A contact left without phones is dropped from the group, though its name is still
            // added to contactNames.
            if (!contact.Phones.Any())
            {
                parent.RemoveContact(contact);
            }

            contactNames.Add(contactName);

        }
        /// <summary>
        /// Normalises one Outlook phone field with GetNumber, creates or updates the matching phone
        /// item and records the normalised number; a null or empty field changes nothing.
        /// </summary>
        private void UpdateOrCreateContact(string number, bool isMobile, string email, ContactElement contactElement, List<string> numbers)
        {
            if (!string.IsNullOrEmpty(number))
            {
                var phoneNumber = GetNumber(number);
                UpdateOrCreatePhoneItem(phoneNumber, isMobile, email, contactElement);
                numbers.Add(phoneNumber);
            }
        }
        /// <summary>
        /// Null or empty input is returned as it is; otherwise every space is removed, not only
        /// leading and trailing ones.
        /// </summary>
        private string TrimString(string input)
        {

            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            else
            {
                return input.Trim().Replace(" ", "");
            }
        }

        /// <summary>
        /// An existing phone with the same number only has its e-mail refreshed and keeps its
        /// mobile flag; otherwise a new phone is created.
        /// </summary>
        private void UpdateOrCreatePhoneItem(string number, bool isMobile, string email, ContactElement contactElement)
        {
            IPhoneItem phoneItem = GetPhoneItemByNumber(contactElement, number);

            if (phoneItem == null)
            {
                CreatePhoneItem(contactElement, number, email, isMobile);
            }
            else
            {
                phoneItem.Email = email;
            }
        }

        /// <summary>
        /// New phones get an empty name, the normalised number as extension and the employee's
        /// company, and are flagged as custom; IsMobile is only assigned when true, so other phones
        /// keep its default.
        /// </summary>
        private void CreatePhoneItem(ContactElement parent, string number, string email, bool isMobile)
        {
            IPhoneItem phoneItem = new ContactPhone(new Communicator.Services.DTO.ContactPhone { Name = "", Extension = number, CompanyID = _globalProperty.Employee.CompanyID }, _dataContext);
            phoneItem.IsCustomPhone = true;
            phoneItem.Email = email;
            if (isMobile)
            {
                phoneItem.IsMobile = isMobile;
            }
            parent.AddPhone(phoneItem);
        }

        /// <summary>
        /// First phone of the contact whose extension equals the number case-insensitively, or
        /// null.
        /// </summary>
        private ContactPhone GetPhoneItemByNumber(ContactElement contact, string number)
        {
            return contact.AllMembers.OfType<ContactPhone>().Where(p => p.Extension.Equals(number, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
        }

        /// <summary>
        /// First contact in the group whose name equals the given name case-insensitively, or null.
        /// </summary>
        private ContactElement GetContactByName(ContactGroupNode group, string name)
        {
            return group.AllMembers.OfType<ContactElement>().Where(m => m.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
        }

        /// <summary>
        /// Turns "+" into "00", removes spaces, brackets and dashes, then drops a leading "0045".
        /// Example: "+45 12 34-56" becomes "0045123456" and then "123456".
        /// </summary>
        private string GetNumber(string p)
        {
            p = p.Replace("+", "00").Replace(" ", "").Replace("(", "").Replace(")", "").Replace("-", "");
            if (p.StartsWith("0045"))
                p = p.Substring(4);
            return p.Trim();
        }

        /// <summary>
        /// Matches contact groups whose DTO key equals the given key case-insensitively; when
        /// several match, the one with the most members is returned, and null when none match.
        /// </summary>
        private ContactGroupNode GetGroupByKey(string group_googlecontacts)
        {
            var group = _dataContext.Groups.Where(c => c is ContactGroupNode).OfType<ContactGroupNode>().Where(c => c.DTO != null && c.DTO.GroupKey != null && c.DTO.GroupKey.Equals(group_googlecontacts, StringComparison.InvariantCultureIgnoreCase)).OrderByDescending(x => x.Members.Count());
            return group.FirstOrDefault();
        }

        /// <summary>
        /// Start and Dispose are empty: the Outlook objects live only inside each import call.
        /// </summary>
        public void Start() { }

        public void Dispose() { }
    }
}
