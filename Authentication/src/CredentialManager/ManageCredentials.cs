/*
 * Stores named user name and password pairs in a single DPAPI-protected JSON file under the user's
 * application data folder. Every public call takes a process-wide lock, then reads and decrypts
 * the whole file and changes the map in memory. When something changed, it rewrites the whole
 * file. The lock is static, so all instances in the process share it; it has no effect across
 * processes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace CredentialManager
{
    /// <summary>
    /// Keeps the log-ins in one file under the user's application data (folder DefaultNamespace),
    /// encrypted for the current user with DPAPI.
    /// </summary>
    public class ManageCredentials : IManageCredentials
    {
        private static readonly object FileLock = new object();
        private readonly string path;

        public ManageCredentials(IConfiguration configuration)
        {
            // When DefaultNamespace isn't configured, the folder falls back to Communicator,
            // giving credentials.dat inside a Communicator folder under application data.
            path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                configuration["DefaultNamespace"] ?? "Communicator", "credentials.dat");
        }

        public void SaveCredentials(string target, string userName, string password)
        {
            lock (FileLock)
            {
                Dictionary<string, NetworkCredential> all = Read();
                // Saving under an existing target replaces the earlier entry.
                all[target] = new NetworkCredential(userName, password);
                Write(all);
            }
        }

        public NetworkCredential GetCredentials(string target)
        {
            lock (FileLock)
                return Read().TryGetValue(target, out NetworkCredential credential) ? credential : null;
        }

        public void DeleteCredentials(string target)
        {
            lock (FileLock)
            {
                Dictionary<string, NetworkCredential> all = Read();
                // A missing target leaves the file untouched, and no file is created.
                if (all.Remove(target))
                    Write(all);
            }
        }

        private Dictionary<string, NetworkCredential> Read()
        {
            var result = new Dictionary<string, NetworkCredential>();
            if (!File.Exists(path))
                return result;
            // Only the same Windows user who wrote the file can decrypt it. A file from another
            // user, or a damaged one, makes Unprotect throw, and the exception reaches the caller.
            byte[] data = ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser);
            var stored = JsonConvert.DeserializeObject<Dictionary<string, string[]>>(Encoding.UTF8.GetString(data));
            foreach (KeyValuePair<string, string[]> entry in stored)
                result[entry.Key] = new NetworkCredential(entry.Value[0], entry.Value[1]);
            return result;
        }

        private void Write(Dictionary<string, NetworkCredential> all)
        {
            var stored = new Dictionary<string, string[]>();
            foreach (KeyValuePair<string, NetworkCredential> entry in all)
                stored[entry.Key] = new[] { entry.Value.UserName, entry.Value.Password };
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(stored));
            // Creates the folder on the first save; CreateDirectory does nothing when the folder
            // already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser));
        }
    }
}
