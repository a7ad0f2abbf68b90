/*
 * Reads a CSV file path into either a contact group node or phonebook contacts.
 */
using Models;
using System.Collections.Generic;

namespace ViewModels
{
	public interface IImportFromFileHandler : IHandler
	{
		ContactGroupNode ImportFromCSV(string path);
		List<PhonebookContact> ImportPhonebookContactsFromCSV(string path);
	}
}
