/*
 * Encrypts and decrypts strings with AES, deriving key and IV from a password and salt through
 * Rfc2898DeriveBytes with its default iteration count. Encrypt turns UTF-8 text into Base64
 * ciphertext and Decrypt reverses it; both derive key and IV the same way, so text comes back only
 * with the same password and salt. Both close the streams and clear the cipher in finally blocks
 * and let exceptions propagate.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EvleTo.Security
{
    public static class AES
    {
        public static string Encrypt(string dataToEncrypt, string password, string salt)
        {
            AesManaged aes = null;
            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;
            string result = null;

            try
            {
                // Rfc2898DeriveBytes rejects salts shorter than 8 bytes, so the salt's UTF-8 form
                // needs at least 8 bytes.
                var rfc = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(salt));

                aes = new AesManaged();
                // Key and IV come from consecutive reads of one derived stream: with AesManaged
                // defaults, 32 key bytes, then the next 16 bytes for the IV. Decrypt must read in
                // this same order to get matching values.
                aes.Key = rfc.GetBytes(aes.KeySize / 8);
                aes.IV = rfc.GetBytes(aes.BlockSize / 8);

                memoryStream = new MemoryStream();
                cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
                var plainBytes = Encoding.UTF8.GetBytes(dataToEncrypt);
                cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                // Writes the padded final block (PKCS7 by default): 5 plaintext bytes pad out to
                // one 16-byte block, which Base64 renders as 24 characters.
                cryptoStream.FlushFinalBlock();

                result = Convert.ToBase64String(memoryStream.ToArray());
            }
            finally
            {
                if(cryptoStream != null)
                    cryptoStream.Close();

                if (memoryStream != null)
                    memoryStream.Close();

                if (aes != null)
                    aes.Clear();
            }

            return result;
        }

        public static string Decrypt(string dataToDecrypt, string password, string salt)
        {
            AesManaged aes = null;
            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;
            string result = null;

            try
            {
                var rfc = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(salt));

                aes = new AesManaged();
                aes.Key = rfc.GetBytes(aes.KeySize / 8);
                aes.IV = rfc.GetBytes(aes.BlockSize / 8);
                memoryStream = new MemoryStream();
                cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(), CryptoStreamMode.Write);
                byte[] cipherDataByteArray = Convert.FromBase64String(dataToDecrypt);
                cryptoStream.Write(cipherDataByteArray, 0, cipherDataByteArray.Length);
                // With a wrong password or salt, the padding check here usually throws a
                // CryptographicException.
                cryptoStream.FlushFinalBlock();

                var decryptedBytes = memoryStream.ToArray();

                result = Encoding.UTF8.GetString(decryptedBytes, 0, decryptedBytes.Length);
            }
            finally
            {
                if (cryptoStream != null)
                    cryptoStream.Close();

                if (memoryStream != null)
                    memoryStream.Close();

                if (aes != null)
                    aes.Clear();
            }

            return result;
        }
    }
}
