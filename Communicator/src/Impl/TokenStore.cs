/*
 * Keeps one token across runs. Save copies the token into a Token, turns it into JSON, encrypts
 * the UTF-8 bytes with DPAPI for the current Windows user and overwrites the file. Load reverses
 * these steps, and Clear deletes the file. All three methods take one shared lock, so a read never
 * meets a half-written file. A missing file or one that cannot be decrypted reads as null.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Authentication;
using Communicator.Properties;
using Newtonsoft.Json;

namespace Communicator.Impl
{
    /// <summary>
    /// Keeps the last token in a file under the user's application data, encrypted for the
    /// current user with DPAPI.
    /// </summary>
    public class TokenStore : ICredentialStore
    {
        /// <summary>
        /// Static, so every TokenStore in the process locks on the same object.
        /// </summary>
        private static readonly object FileLock = new object();
        private readonly string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            Settings.Default.CommunicatorName, "token.dat");

        public void Save(IToken token)
        {
            // Copying into the concrete Token limits the JSON to these three values, whatever the
            // IToken implementation is.
            var stored = new Token { AccessToken = token.AccessToken, RefreshToken = token.RefreshToken, ExpiresUtc = token.ExpiresUtc };
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(stored));
            lock (FileLock)
            {
                // Creates the program's folder on the first save and does nothing when it already
                // exists.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser));
            }
        }

        public IToken Load()
        {
            lock (FileLock)
            {
                if (!File.Exists(path))
                    return null;
                try
                {
                    byte[] data = ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser);
                    return JsonConvert.DeserializeObject<Token>(Encoding.UTF8.GetString(data));
                }
                catch (CryptographicException)
                {
                    // Data that is corrupted or was encrypted for another user fails to decrypt
                    // and is treated as no stored token.
                    return null;
                }
            }
        }

        public void Clear()
        {
            lock (FileLock)
                File.Delete(path);
        }
    }
}
