/*
 * Encrypts and decrypts text as Base64 with AES. The key and IV are derived with PBKDF2 from a
 * fixed passphrase and salt at 1000 iterations, so every instance derives the same values.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AlroVik.Utils.Encryption
{
    /// <summary>
    /// Encrypts the stored licence record with AES and gives it back as Base64 text.
    /// </summary>
    public class EncryptionPO
    {
        private static readonly byte[] salt = Encoding.ASCII.GetBytes("AlroVik.LicensePO");

        private static SymmetricAlgorithm CreateAlgorithm()
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes("AlraLio AlroVik Add-Ins", salt, 1000))
            {
                // The key bytes are taken before the IV bytes; both methods derive them in this
                // order, so Decrypt reverses Encrypt.
                aes.Key = key.GetBytes(32);
                aes.IV = key.GetBytes(16);
            }
            return aes;
        }

        public string Encrypt(string plainText)
        {
            using (SymmetricAlgorithm aes = CreateAlgorithm())
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public string Decrypt(string cipherText)
        {
            using (SymmetricAlgorithm aes = CreateAlgorithm())
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] cipher = Convert.FromBase64String(cipherText);
                // Text that is not Base64 throws FormatException before decryption is tried; data
                // that fails to decrypt throws from TransformFinalBlock.
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }
}
