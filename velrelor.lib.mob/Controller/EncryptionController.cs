/*
 * Encrypts and decrypts text and byte arrays with AES under a passcode-derived key, and hashes
 * text with SHA-512. The text methods wrap the byte-array methods with UTF-8 and base64. Both
 * directions get their key from DeriveKey, whose per-passcode cache is shared by every caller and
 * guarded by a lock. Decryption checks the length first, then reads the IV from the front of the
 * data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace velrelor.lib.mob.Controller
{
    /// <summary>
    /// AES-256-CBC under a key derived from a passcode (PBKDF2), a random IV in front of the
    /// cipher, text as base64. Null and empty pass through; what does not decrypt under the key is
    /// given back as it came.
    /// </summary>
    public static class EncryptionController
    {
        /// <summary>
        /// The salt is fixed, so the same passcode always derives the same key, which is what lets
        /// later calls decrypt earlier output.
        /// </summary>
        private static readonly byte[] salt = Encoding.UTF8.GetBytes("velrelor.lib.mob");
        /// <summary>
        /// Caches derived keys by passcode, so PBKDF2 runs once per passcode; this shared static
        /// state is read and written only under the lock in DeriveKey.
        /// </summary>
        private static readonly Dictionary<string, byte[]> keys = new Dictionary<string, byte[]>();

        private static byte[] DeriveKey(string passcode)
        {
            lock (keys)
            {
                byte[] key;
                // A null passcode is looked up, derived and stored as the empty string, so null
                // and "" give the same key.
                if (!keys.TryGetValue(passcode ?? "", out key))
                {
                    using (var pbkdf2 = new Rfc2898DeriveBytes(passcode ?? "", salt, 1000))
                    {
                        // 32 bytes make a 256-bit AES key.
                        key = pbkdf2.GetBytes(32);
                    }
                    keys[passcode ?? ""] = key;
                }
                return key;
            }
        }

        public static string Encrypt(string plain, string key)
        {
            if (string.IsNullOrEmpty(plain))
            {
                return plain;
            }
            // For a 5-byte text the output is 16 IV bytes plus one padded 16-byte block, 32 bytes
            // in all, shown as 44 base64 characters.
            return Convert.ToBase64String(EncryptByteArray(Encoding.UTF8.GetBytes(plain), key));
        }

        public static string Decrypt(string cipher, string key)
        {
            if (string.IsNullOrEmpty(cipher))
            {
                return cipher;
            }
            try
            {
                var plain = DecryptBytes(Convert.FromBase64String(cipher), key);
                // A null from DecryptBytes means the length was wrong or decryption failed, and
                // the input comes back as it was, so text that was never encrypted reads as
                // itself.
                return plain == null ? cipher : Encoding.UTF8.GetString(plain);
            }
            catch (FormatException)
            {
                // Text that is not base64 cannot be output of Encrypt, so it is returned
                // untouched.
                return cipher;
            }
        }

        public static byte[] EncryptByteArray(byte[] plain, string key)
        {
            if (plain == null)
            {
                return null;
            }
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveKey(key);
                // A fresh IV on each call means encrypting the same text twice gives different
                // output.
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    // The IV is written first and unencrypted; DecryptBytes reads it back from the
                    // first 16 bytes.
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(plain, 0, plain.Length);
                    }
                    // Read only after the CryptoStream is disposed, since disposing writes the
                    // final padded block; reading earlier would lose it.
                    return output.ToArray();
                }
            }
        }

        public static byte[] DecryptByteArray(byte[] cipher, string key)
        {
            if (cipher == null)
            {
                return null;
            }
            // When decryption fails, the given bytes are returned, matching how Decrypt treats
            // text.
            return DecryptBytes(cipher, key) ?? cipher;
        }

        private static byte[] DecryptBytes(byte[] cipher, string key)
        {
            // Needs an IV block plus at least one cipher block, in whole blocks: 48 bytes pass (16
            // IV, 32 cipher), 40 do not; such input returns null without deriving a key.
            if (cipher.Length < 32 || cipher.Length % 16 != 0)
            {
                return null;
            }
            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = DeriveKey(key);
                    var iv = new byte[16];
                    Array.Copy(cipher, iv, 16);
                    aes.IV = iv;
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        // Decrypts everything after the IV; padding is checked and removed here,
                        // and a failure raises the CryptographicException caught below.
                        return decryptor.TransformFinalBlock(cipher, 16, cipher.Length - 16);
                    }
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// SHA-512 of the UTF-8 text as lower-case hex; null stays null.
        /// </summary>
        public static string HashSHA512(string input)
        {
            if (input == null)
            {
                return null;
            }
            using (var sha = SHA512.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
                // 64 hash bytes become 128 hex characters, so the capacity is set up front.
                var text = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    text.Append(b.ToString("x2"));
                }
                return text.ToString();
            }
        }
    }
}
