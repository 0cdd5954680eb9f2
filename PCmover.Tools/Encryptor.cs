using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PCmover.Tools
{
    /// <summary>
    /// Encrypts text with AES-256 in CBC mode under a fresh random IV, sealed with an HMAC-SHA256 of
    /// IV and cipher text; the result is Base64 of IV, cipher text and seal. Null or empty text stays
    /// empty both ways. A wrong key or damaged text throws a CryptographicException on decryption.
    /// </summary>
    public static class Encryptor
    {
        /// <summary>
        /// Stands in for the product's own built-in key of the policy secrets, a hidden value.
        /// </summary>
        private static readonly byte[] BuiltInKey = new SHA256CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes("KEY_PLACEHOLDER"));

        private const int IvSize = 16;
        private const int SealSize = 32;

        /// <summary> Encrypts under a 32-byte key, such as one derived from a password. </summary>
        public static string Encrypt(string plainText, byte[] key) => Encrypt(plainText, key, Aes.Create());

        /// <summary> Decrypts what <see cref="Encrypt(string, byte[])"/> gave under the same key. </summary>
        public static string Decrypt(string cipherText, byte[] key) => Decrypt(cipherText, key, Aes.Create());

        /// <summary>
        /// Encrypts under the built-in key; <paramref name="fips"/> chooses the FIPS-validated AES of
        /// the Windows crypto provider, else the managed one. Both give the same text format.
        /// </summary>
        public static string Encrypt(string plainText, bool fips) => Encrypt(plainText, BuiltInKey, Algorithm(fips));

        /// <summary> Decrypts what <see cref="Encrypt(string, bool)"/> gave. </summary>
        public static string Decrypt(string cipherText, bool fips) => Decrypt(cipherText, BuiltInKey, Algorithm(fips));

        private static SymmetricAlgorithm Algorithm(bool fips) => fips ? new AesCryptoServiceProvider() : (SymmetricAlgorithm)new AesManaged();

        private static string Encrypt(string plainText, byte[] key, SymmetricAlgorithm aes)
        {
            using (aes)
            {
                if (string.IsNullOrEmpty(plainText)) return string.Empty;

                aes.Key = key;
                aes.GenerateIV();
                using (var buffer = new MemoryStream())
                {
                    buffer.Write(aes.IV, 0, IvSize);
                    using (var crypto = new CryptoStream(buffer, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(plainText);
                        crypto.Write(plain, 0, plain.Length);
                        crypto.FlushFinalBlock();
                        byte[] sealedPart = buffer.ToArray();
                        byte[] seal = Seal(key, sealedPart);
                        return Convert.ToBase64String(sealedPart.Concat(seal).ToArray());
                    }
                }
            }
        }

        private static string Decrypt(string cipherText, byte[] key, SymmetricAlgorithm aes)
        {
            using (aes)
            {
                if (string.IsNullOrEmpty(cipherText)) return string.Empty;

                byte[] data = Convert.FromBase64String(cipherText);
                if (data.Length < IvSize + SealSize)
                {
                    throw new CryptographicException("The encrypted text is too short.");
                }

                byte[] sealedPart = data.Take(data.Length - SealSize).ToArray();
                if (!Seal(key, sealedPart).SequenceEqual(data.Skip(sealedPart.Length)))
                {
                    throw new CryptographicException("The encrypted text is damaged or the key is wrong.");
                }

                aes.Key = key;
                aes.IV = sealedPart.Take(IvSize).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(sealedPart, IvSize, sealedPart.Length - IvSize);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        /// <summary> The HMAC-SHA256 of the data under a key of its own, derived from the cipher key. </summary>
        private static byte[] Seal(byte[] key, byte[] data)
        {
            byte[] sealKey;
            using (var derive = new HMACSHA256(key))
            {
                sealKey = derive.ComputeHash(Encoding.ASCII.GetBytes("seal"));
            }
            using (var hmac = new HMACSHA256(sealKey))
            {
                return hmac.ComputeHash(data);
            }
        }
    }
}
