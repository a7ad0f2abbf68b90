using System;
using System.Security.Cryptography;
using System.Text;

namespace Helpers.CyrptoService
{
    /// <summary>Protects strings kept on this machine (for the current Windows user).</summary>
    public interface ICryptoService
    {
        string Encrypt(string plainText);

        string Decrypt(string protectedText);
    }

    public class CryptoService : ICryptoService
    {
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("Communicator.CryptoService");

        public string Encrypt(string plainText)
        {
            if (plainText == null) return null;
            var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), Entropy, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>The plain text, or null when the text was not protected by this user on this machine.</summary>
        public string Decrypt(string protectedText)
        {
            if (string.IsNullOrEmpty(protectedText)) return null;
            try
            {
                var data = ProtectedData.Unprotect(Convert.FromBase64String(protectedText), Entropy, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return null;
            }
        }
    }
}
