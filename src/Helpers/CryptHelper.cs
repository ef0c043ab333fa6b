/*
 * Encrypts strings and byte arrays symmetrically with the platform's Rijndael implementation,
 * deriving the key from a password string. Every public method returns null for null or empty
 * input, and any exception inside is also turned into null, so callers must treat null as failure.
 * The string overloads use UTF-8 for the plaintext and Base64 for the ciphertext. Encryption
 * pushes everything through a CryptoStream into memory. Decryption gets back a reading
 * CryptoStream, which the public Decrypt methods drain and dispose.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common.Licensing.Helpers
{
    static class CryptHelper
    {
        #region data
        /// <summary>
        /// Serves as the derived key length in bytes and as the length of the salt and IV arrays;
        /// 16 bytes matches Rijndael's default 128-bit block size, which the IV must equal.
        /// </summary>
        const int _saltSize = 16;
        #endregion
        #region other
        /// <summary>
        /// Returns Base64 text, or null on empty input or when encryption fails.
        /// </summary>
        public static string Encrypt(string value, string key)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(key))
            {
                return null;
            }
            var encrypted = InternalEncrypt(Encoding.UTF8.GetBytes(value), key);
            return Convert.ToBase64String(encrypted);
        }

        public static byte[] Encrypt(byte[] value, string key)
        {
            if (value == null || value.Length == 0 || string.IsNullOrEmpty(key))
            {
                return null;
            }
            return InternalEncrypt(value, key);
        }

        static byte[] InternalEncrypt(byte[] value, string key)
        {
            if (value == null || value.Length == 0 || string.IsNullOrEmpty(key))
            {
                return null;
            }
            byte[] encryptedBytes;
            try
            {
                // Rfc2898DeriveBytes (PBKDF2) turns the password into 16 key bytes. Salt and IV
                // are fixed arrays, so the same value and password always give the same output.
                // InternalDecrypt must derive the key the same way, or reading fails.
                using (var rijndaelManaged = System.Security.Cryptography.Rijndael.Create())
                {
                    var charEncryptor
                        = rijndaelManaged.CreateEncryptor(new Rfc2898DeriveBytes(key, new byte[_saltSize]).GetBytes(_saltSize), new byte[_saltSize]);
                    using (var ms = new MemoryStream())
                    {
                        using (var cryptoStream = new CryptoStream(ms, charEncryptor, CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(value, 0, value.Length);
                            // Writes the padded final block before the stream is disposed and ms
                            // is read.
                            cryptoStream.FlushFinalBlock();
                        }
                        // MemoryStream.ToArray still works after the CryptoStream has closed ms,
                        // so it is safe to read here after the inner using ends.
                        encryptedBytes = ms.ToArray();
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return encryptedBytes;
        }

        /// <summary>
        /// Returns the UTF-8 text, or null when the input is not Base64, the key is wrong or the
        /// padding check fails, since all of these throw inside the try. A null stream from
        /// InternalDecrypt makes StreamReader throw, and that is caught the same way.
        /// </summary>
        public static string Decrypt(string value, string key)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(key))
            {
                return null;
            }
            string decryptedString;
            try
            {
                using (var cryptoStream = InternalDecrypt(Convert.FromBase64String(value), key))
                {
                    using (var sr = new StreamReader(cryptoStream))
                    {
                        decryptedString = sr.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return decryptedString;
        }

        /// <summary>
        /// Copies the whole decrypted stream into a new array, or returns null on bad input or
        /// failed decryption.
        /// </summary>
        public static byte[] Decrypt(byte[] value, string key)
        {
            if (value == null || value.Length == 0 || string.IsNullOrEmpty(key))
            {
                return null;
            }
            byte[] decryptedByteArray;
            try
            {
                using (var cryptoStream = InternalDecrypt(value, key))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        cryptoStream.CopyTo(memoryStream);
                        decryptedByteArray = memoryStream.ToArray();
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return decryptedByteArray;
        }

        /// <summary>
        /// Returns an open reading stream over a MemoryStream of value, and the caller must dispose
        /// it. Decryption errors such as bad padding only appear when the caller reads from it, not
        /// here.
        /// </summary>
        static CryptoStream InternalDecrypt(byte[] value, string key)
        {
            if (value == null || value.Length == 0 || string.IsNullOrEmpty(key))
            {
                return null;
            }
            CryptoStream cryptoStream;
            try
            {
                var rijndaelManaged = System.Security.Cryptography.Rijndael.Create();
                var charDecryptor
                    = rijndaelManaged.CreateDecryptor(new Rfc2898DeriveBytes(key, new byte[_saltSize]).GetBytes(_saltSize), new byte[_saltSize]);
                cryptoStream = new CryptoStream(new MemoryStream(value), 
                                                charDecryptor, 
                                                CryptoStreamMode.Read);
            }
            catch (Exception)
            {
                return null;
            }
            return cryptoStream;
        }
        #endregion
    }
}
