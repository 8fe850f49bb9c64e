using System;
using System.IO;
using System.Security.Cryptography;

namespace MISADEX.CR.CPL
{
    public static class AESProviderNew
    {
        /// <summary>
        /// Decrypts AES data whose key and IV must match the ones used by Encrypt. Aes.Create
        /// defaults to CBC with PKCS7 padding, so wrong key or corrupt input throws when the stream
        /// is closed.
        /// </summary>
        public static byte[] Decrypt(byte[] encryptedData, byte[] iv, byte[] key)
        {
            byte[] decryptedData = null;

            // Create an Aes object  
            // with the specified key and IV.  
            using (Aes aesAlg = Aes.Create())
            {
                // Set the Key and Iv.
                aesAlg.Key = key;
                aesAlg.IV = iv;

                // Create a decrytor to perform the stream transform.  
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);


                // Create the streams used for decryption.  
                using (MemoryStream msDecrypt = new MemoryStream())
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write))
                    {
                        // Padding is checked and the final block written only when the
                        // CryptoStream is disposed, so ToArray must come after this using block.
                        csDecrypt.Write(encryptedData, 0, encryptedData.Length);
                    }
                    decryptedData = msDecrypt.ToArray();
                }

            }

            return decryptedData;
        }

        /// <summary>
        /// Encrypts with AES using the default CBC mode and PKCS7 padding. The key must be 16, 24
        /// or 32 bytes and the IV 16 bytes; other sizes throw on assignment.
        /// </summary>
        public static byte[] Encrypt(byte[] plainData, byte[] iv, byte[] key)
        {
            byte[] encrypted = null;

            // Create an Aes object  
            // with the specified key and IV.  
            using (Aes aesAlg = Aes.Create())
            {
                // Set the Key and Iv.
                aesAlg.Key = key;
                aesAlg.IV = iv;

                // Create an encryptor to perform the stream transform.  
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.  
                using (MemoryStream memStream = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write))
                    {
                        csEncrypt.Write(plainData, 0, plainData.Length);
                    }
                    // Read after the CryptoStream is disposed so the padded final block is
                    // included; 11 input bytes give 16 output bytes.
                    encrypted = memStream.ToArray();
                }
            }

            // Return the encrypted bytes from the memory stream.  
            return encrypted;
        }



        /// <summary>
        /// Round-trips a short string through Encrypt and Decrypt; the result is not returned or
        /// checked.
        /// </summary>
        public static void TestEncryptDecrypt()
        {
            string entryPlainText = "Hello World";
            // Sixteen ASCII characters give the 16-byte IV AES requires.
            string iv = "0123456789098765";

            byte[] ivBytes = System.Text.Encoding.UTF8.GetBytes(iv);
            byte[] keyBytes = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");

            byte[] entryPlainData = Convert.FromBase64String(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(entryPlainText)));

            byte[] encryptedData = Encrypt(entryPlainData, ivBytes, keyBytes);

            byte[] decryptedData = Decrypt(encryptedData, ivBytes, keyBytes);

            string plain = System.Text.Encoding.UTF8.GetString(decryptedData);

        }
    }
}
