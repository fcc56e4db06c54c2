using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using log4net;

namespace Resources
{
    /// <summary>
    /// Encryption of values the program keeps in the settings, and the header that signs the fields of a
    /// licence update.
    /// </summary>
    public static class SecurityHelper
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Encrypts the text with AES; key and IV are derived from the pass phrase and salt with the given
        /// hash algorithm and iterations. The result is Base64.
        /// </summary>
        public static string Encrypt(string plainText, string passPhrase, string saltValue, int passwordIterations, string hashAlgorithm, int keySize)
        {
            using (SymmetricAlgorithm algorithm = CreateAlgorithm(passPhrase, saltValue, passwordIterations, hashAlgorithm, keySize))
            using (ICryptoTransform encryptor = algorithm.CreateEncryptor())
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
            }
        }

        /// <summary>
        /// Reverses Encrypt when given the same pass phrase, salt, iterations, hash algorithm and key size;
        /// anything else throws.
        /// </summary>
        public static string Decrypt(string cipherText, string passPhrase, string saltValue, int passwordIterations, string hashAlgorithm, int keySize)
        {
            using (SymmetricAlgorithm algorithm = CreateAlgorithm(passPhrase, saltValue, passwordIterations, hashAlgorithm, keySize))
            using (ICryptoTransform decryptor = algorithm.CreateDecryptor())
            {
                byte[] cipherBytes = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
            }
        }

        /// <summary>
        /// The Base64 SHA-256 digest of the fields as "name=value" pairs in ordinal name order joined with
        /// '&amp;', so the server can check that the fields it got are the ones the header was made for.
        /// </summary>
        public static string CreateAuthenticationHeader(Dictionary<string, string> fields)
        {
            string text = string.Join("&", fields.OrderBy(field => field.Key, StringComparer.Ordinal).Select(field => field.Key + "=" + field.Value));
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        /// <summary>
        /// Checks that every assembly the program references can be loaded; each one that cannot is
        /// logged. Tells whether all could.
        /// </summary>
        public static bool VerifyAssemblies()
        {
            Assembly program = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            bool allLoaded = true;
            foreach (AssemblyName reference in program.GetReferencedAssemblies())
            {
                try
                {
                    Assembly.Load(reference);
                }
                catch (Exception ex) when (ex is FileNotFoundException || ex is FileLoadException || ex is BadImageFormatException)
                {
                    allLoaded = false;
                    m_Logger.Error($"The assembly {reference.FullName} cannot be loaded: {ex.Message}");
                }
            }

            return allLoaded;
        }

        private static SymmetricAlgorithm CreateAlgorithm(string passPhrase, string saltValue, int passwordIterations, string hashAlgorithm, int keySize)
        {
            // The salt must be at least 8 bytes long and the iterations at least 1; shorter values throw.
            using (var derivedBytes = new Rfc2898DeriveBytes(passPhrase, Encoding.UTF8.GetBytes(saltValue), passwordIterations, new HashAlgorithmName(hashAlgorithm)))
            {
                Aes aes = Aes.Create();
                aes.Key = derivedBytes.GetBytes(keySize / 8);
                aes.IV = derivedBytes.GetBytes(aes.BlockSize / 8);
                return aes;
            }
        }
    }
}
