/*
 * Encrypts a string under a password and reverses it, using AES-256 in CBC mode with PKCS7 padding
 * and a key derived by PBKDF2 from a new 32-byte random salt. Encrypt returns Base64 of the salt,
 * IV and ciphertext laid end to end. Decrypt splits that layout back apart by fixed sizes and
 * rederives the key from the stored salt. It reports any failure as null rather than throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace beldato.Helpers
{
    public static class AESCryptoHelper
    {
        /// <summary>
        /// PBKDF2 iteration count. Encrypt and Decrypt must use the same value, or keys derived for
        /// existing ciphertexts no longer match.
        /// </summary>
        private static readonly int iterations = 666;
        public static string Encrypt(string input, string password)
        {
            byte[] encrypted;
            byte[] IV;

            byte[] salt = GetSalt();
            byte[] key = CreateKey(password, salt);

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = key;
                aesAlg.Padding = PaddingMode.PKCS7;
                aesAlg.Mode = CipherMode.CBC;
                // A new random IV on each call means encrypting the same text twice gives
                // different output.
                aesAlg.GenerateIV();
                IV = aesAlg.IV;

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(input);
                        }
                        // Read only after the writer is disposed: disposing it closes the
                        // CryptoStream, which writes the final padded block, and ToArray still
                        // works on the closed MemoryStream.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            // Layout is a 32-byte salt, a 16-byte IV, then the ciphertext. For input "hi" the 2
            // UTF-8 bytes pad to one 16-byte block, giving 64 bytes and 88 Base64 characters.
            var combinedIvCtArray = new byte[salt.Length + IV.Length + encrypted.Length];
            Array.Copy(salt, 0, combinedIvCtArray, 0, salt.Length);
            Array.Copy(IV, 0, combinedIvCtArray, salt.Length, IV.Length);
            Array.Copy(encrypted, 0, combinedIvCtArray, salt.Length + IV.Length, encrypted.Length);
            
            return Convert.ToBase64String(combinedIvCtArray.ToArray());
        }

        public static string Decrypt(string input, string password)
        {
            string plaintext = null;
            try
            {
                // Spaces are turned back into '+' so a Base64 string whose plus signs became
                // spaces still decodes.
                byte[] cipherTextCombined = Convert.FromBase64String(input.Replace(" ", "+"));

                byte[] salt = new byte[32];
                byte[] IV = new byte[16];
                // These sizes must match GetSalt and the AES block size. Input shorter than 48
                // bytes makes this length negative, which throws and ends in null.
                byte[] encrypted = new byte[cipherTextCombined.Length - salt.Length - IV.Length];

                Array.Copy(cipherTextCombined, 0, salt, 0, salt.Length);
                Array.Copy(cipherTextCombined, salt.Length, IV, 0, IV.Length);
                Array.Copy(cipherTextCombined, salt.Length + IV.Length, encrypted, 0, encrypted.Length);

                byte[] key = CreateKey(password, salt);

                using (Aes aesAlg = Aes.Create())
                {
                    aesAlg.Key = key;
                    aesAlg.IV = IV;
                    aesAlg.Mode = CipherMode.CBC;
                    aesAlg.Padding = PaddingMode.PKCS7;

                    ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                    using (MemoryStream msPlainText = new MemoryStream(encrypted))
                    {
                        using (CryptoStream csPlainText = new CryptoStream(msPlainText, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader srPlainText = new StreamReader(csPlainText))
                            {
                                plaintext = srPlainText.ReadToEnd();
                            }

                        }
                    }

                }

                return plaintext;
                

            }
            catch (Exception)
            {
                // Bad Base64, a null or too-short input, or a padding mismatch after decrypting
                // with the wrong key all end here.
                return null;
            }
        }

        private static byte[] CreateKey(string password, byte[] salt)
        {
            byte[] key;

            using (var deriveBytes = new Rfc2898DeriveBytes(password, salt, iterations))
            {
                key = deriveBytes.GetBytes(32);
            }

            return key;
        }

        private static byte[] GetSalt()
        {
            var unencrypted = new byte[32];

            using (var provider = new RNGCryptoServiceProvider())
            {
                provider.GetNonZeroBytes(unencrypted);
            }

            return unencrypted;
        }
    }
}
