/*
 * Encrypts and decrypts strings with AES, taking both the key and the IV from a SHA-256 hash of a
 * passphrase. An empty passphrase is replaced by the text of the embedded public key, which is
 * read once when the object is built. Ciphertext crosses the public methods as Base64. Errors from
 * the argument checks and from the cipher are caught and turned into a null result.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace BPMN_RPA_Studio
{
    public class AesCrypto
    {
        /// <summary>
        /// Filled in the constructor; if the embedded resource is absent, ReadPublicKey throws and
        /// no instance can be created.
        /// </summary>
        private string defaultKey;
        public AesCrypto()
        {
            defaultKey = LicenseValidator.ReadPublicKey();
        }
        /// <summary>
        /// Returns null when data is null or empty, because EncryptString throws
        /// ArgumentNullException, which is caught here.
        /// </summary>
        public string Encrypt(string key, string data)
        {
            if (key == "")
            {
                key = defaultKey;
            }
            string encrypted = null;
            byte[][] keys = DeriveKeys(key);
            try
            {
                encrypted = EncryptString(data, keys[0], keys[1]);
            }
            catch (CryptographicException) { }
            catch (ArgumentNullException) { }
            return encrypted;
        }
        /// <summary>
        /// A wrong key or damaged ciphertext gives a CryptographicException and returns null. Input
        /// that is not valid Base64 raises FormatException, which is not caught here and reaches
        /// the caller.
        /// </summary>
        public string Decrypt(string key, string data)
        {
            if (key == "")
            {
                key = defaultKey;
            }
            string plaintext = null;
            byte[][] keys = DeriveKeys(key);
            try
            {
                plaintext = DecryptString(data, keys[0], keys[1]);
            }
            catch (CryptographicException) { }
            catch (ArgumentNullException) { }
            return plaintext;
        }
        private static string DecryptString(string cipherTextString, byte[] Key, byte[] IV)
        {
            // Decoding happens before the checks, so an empty input string becomes an empty array
            // and ends in ArgumentNullException.
            var cipherText = Convert.FromBase64String(cipherTextString);
            if (cipherText == null || cipherText.Length == 0)
                throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("IV");
            string plaintext = null;
            using (Aes aesAlg = Aes.Create())
            { 
                aesAlg.Key = Key;
                aesAlg.IV = IV;
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(cryptoStream))
                        {
                            // StreamReader decodes the plaintext as UTF-8 by default, which
                            // matches the encoding StreamWriter uses when encrypting.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
             }
            return plaintext;
        }
        static string EncryptString(string plainText, byte[] Key, byte[] IV)
        {
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("IV");
            byte[] encrypted;
            // AesManaged defaults to CBC mode with PKCS7 padding, the same as the Aes.Create
            // instance used for decryption.
            using (Aes aesAlg = new AesManaged())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                        // The array is read only after the writer is disposed, because disposing
                        // flushes the CryptoStream and writes the final padded block into the
                        // memory stream.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }
            return Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// The key is the 32-byte SHA-256 hash of the UTF-8 passphrase, so AES runs with a 256-bit
        /// key. The IV comes from hashing the same bytes and keeping the first 16.
        /// </summary>
        private byte[][] DeriveKeys(string key)
        {
            var keys = new byte[2][];
            var encoding = Encoding.UTF8;
            SHA256 sha = new SHA256CryptoServiceProvider();
            var key_b = encoding.GetBytes(key);
            var iv_b = encoding.GetBytes(key);
            var key_s = sha.ComputeHash(key_b);
            var iv_s = sha.ComputeHash(iv_b);
            // Array.Resize cuts the 32-byte hash down to 16 bytes, the AES block size that an IV
            // must match.
            Array.Resize(ref iv_s, 128 / 8);
            keys[0] = key_s;
            keys[1] = iv_s;
            return keys;
        }
    }
}
