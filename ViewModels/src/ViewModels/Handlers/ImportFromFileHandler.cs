using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Communicator.Services.DTO;
using Models;
using ViewModels.Globals;

namespace ViewModels.Contracts.Handlers
{
    /// <summary>
    /// Reads contacts from a CSV file (separator ';' or ',', fields may be quoted). A first line whose
    /// fields name the columns (name, company, e-mail, mobile, phone...) says where each value is;
    /// without one the first column is the name and the others are numbers.
    /// </summary>
    public class ImportFromFileHandler : IImportFromFileHandler
    {
        private static readonly string[] NameHeaders = { "name", "navn", "fullname", "full name", "contact" };
        private static readonly string[] CompanyHeaders = { "company", "firma", "organization", "virksomhed" };
        private static readonly string[] EmailHeaders = { "email", "e-mail", "mail", "email address" };
        private static readonly string[] MobileHeaders = { "mobile", "mobil", "cell", "mobile phone", "mobiltelefon" };
        private static readonly string[] PhoneWords = { "phone", "telefon", "tlf", "number", "nummer" };
        private readonly IGlobalProperty _globalProperty;

        public ImportFromFileHandler(IGlobalProperty globalProperty)
        {
            _globalProperty = globalProperty;
        }

        private IDataContext DataContext => _globalProperty.CurrentContext.DataContext;
        private int CompanyID => _globalProperty.CurrentCompany?.Id ?? _globalProperty.Employee?.CompanyID ?? 0;

        public void Start()
        {
            // Nothing runs in the background: each import reads its file when asked.
        }

        /// <summary>A new, unsaved group named after the file holding one contact per line that has a name and a number.</summary>
        public ContactGroupNode ImportFromCSV(string path)
        {
            var group = new ContactGroup { GroupName = Path.GetFileNameWithoutExtension(path), CompanyID = CompanyID };
            group.Contacts.AddRange(ReadContacts(path));
            return new ContactGroupNode(group, DataContext);
        }

        public List<PhonebookContact> ImportPhonebookContactsFromCSV(string path)
        {
            return ReadContacts(path).Select(c => new PhonebookContact(c, DataContext)).ToList();
        }

        private List<Contact> ReadContacts(string path)
        {
            var lines = File.ReadAllLines(path, Encoding.UTF8).Where(l => !string.IsNullOrWhiteSpace(l)).ToList();
            var contacts = new List<Contact>();
            if (lines.Count == 0) return contacts;
            char separator = lines[0].Count(c => c == ';') >= lines[0].Count(c => c == ',') ? ';' : ',';
            var header = Split(lines[0], separator).Select(h => h.Trim().ToLowerInvariant()).ToList();
            int nameColumn = header.FindIndex(NameHeaders.Contains);
            bool hasHeader = nameColumn >= 0;
            if (!hasHeader) nameColumn = 0;
            int companyColumn = header.FindIndex(CompanyHeaders.Contains);
            int emailColumn = header.FindIndex(EmailHeaders.Contains);
            var mobileColumns = Columns(header, h => MobileHeaders.Contains(h));
            var phoneColumns = hasHeader
                ? Columns(header, h => !MobileHeaders.Contains(h) && PhoneWords.Any(h.Contains))
                : Enumerable.Range(1, header.Count - 1).ToList();

            foreach (var line in lines.Skip(hasHeader ? 1 : 0))
            {
                var fields = Split(line, separator);
                string Field(int i) => i >= 0 && i < fields.Count ? fields[i].Trim() : "";
                var contact = new Contact { ContactName = Field(nameColumn), CustomCompanyName = Field(companyColumn), CompanyID = CompanyID };
                string email = Field(emailColumn);
                foreach (var column in mobileColumns.Concat(phoneColumns))
                {
                    var number = CleanNumber(Field(column));
                    if (number.Length == 0 || contact.Phones.Any(p => p.Extension == number)) continue;
                    contact.Phones.Add(new Communicator.Services.DTO.ContactPhone
                    {
                        Name = "", Extension = number, Email = email, CompanyID = CompanyID, IsMobile = mobileColumns.Contains(column)
                    });
                }
                if (contact.ContactName.Length > 0 && contact.Phones.Any()) contacts.Add(contact);
            }
            return contacts;
        }

        private static List<int> Columns(List<string> header, Func<string, bool> match) =>
            Enumerable.Range(0, header.Count).Where(i => match(header[i])).ToList();

        /// <summary>The digits of a number, a leading + as 00 and the Danish 0045 prefix dropped (as the Outlook import does).</summary>
        public static string CleanNumber(string number)
        {
            number = number.Replace("+", "00");
            number = new string(number.Where(char.IsDigit).ToArray());
            return number.StartsWith("0045") ? number.Substring(4) : number;
        }

        /// <summary>The fields of a CSV line; a quoted field may hold the separator and "" for a quote.</summary>
        public static List<string> Split(string line, char separator)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"') { field.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else field.Append(c);
                }
                else if (c == '"') quoted = true;
                else if (c == separator) { fields.Add(field.ToString()); field.Clear(); }
                else field.Append(c);
            }
            fields.Add(field.ToString());
            return fields;
        }

        public void Dispose()
        {
            // Holds no resources: files are closed as soon as they are read.
        }
    }
}
