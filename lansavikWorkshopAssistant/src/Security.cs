/*
 * Decrypts byte arrays with AES using a 16-byte key and IV fixed in code; GetKeyIV supplies them
 * on every call and DecryptBytes streams the ciphertext through a decryptor into memory.
 */
using System.IO;
using System.Security.Cryptography;

namespace lansavik.WorkshopAssistant
{
    internal static class Security
    {
        #region Private Methods

        /// <summary>
        /// Returns newly allocated 16-byte key and IV arrays on each call, sized for AES-128.
        /// </summary>
        private static (byte[] key, byte[] iv) GetKeyIV()
        {
            byte[] key = new byte[]
            {
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
            };

            byte[] iv = new byte[]
            {
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
            };

            return (key, iv);
        }

        #endregion

        #region Protected Methods

        internal static byte[] DecryptBytes(byte[] abytCipherText)
        {
            var (key, iv) = GetKeyIV();
            using (var msDecrypt = new MemoryStream())
            using (var aes = new AesCryptoServiceProvider())
            using (var csDecrypt = new CryptoStream(msDecrypt, aes.CreateDecryptor(key, iv), CryptoStreamMode.Write))
            {
                //Write Data To Decrypt
                csDecrypt.Write(abytCipherText, 0, abytCipherText.Length);
                // Processes the last block and strips padding; without it the tail of the
                // plaintext stays unwritten, and invalid padding throws here.
                csDecrypt.FlushFinalBlock();

                return msDecrypt.ToArray();
            }
        }

        #endregion
    }
}
