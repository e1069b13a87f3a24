/*
 * Encrypts and decrypts strings with AES, encodes and decodes a time-stamped, key-shifted payload
 * format, and produces base64 HMAC-SHA256 signatures. Three keys are derived from two appSettings
 * entries when the class is first used. The APP methods draw a fresh IV on each call, and the DB
 * methods take the IV from the plaintext. Both write the IV in front of the ciphertext so Decrypt
 * can read it back. APPtoDB and DBtoAPP decrypt under one key and re-encrypt under the other. The
 * e-collection pair runs escaping, timestamp prefixing, two Shift passes and base64url, and then
 * undoes them.
 */
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace Talberex.Sec
{
    /// <summary>
    /// AES-256-CBC for app payloads (random IV) and stored values (IV from an HMAC of the value, so equal values encrypt equally), keys from appSettings; BNI e-collection encoding; bank HMAC-SHA256 signatures.
    /// </summary>
    public static class Secure
    {
        /// <summary>
        /// Largest allowed gap, in seconds, between the embedded timestamp and the current UTC
        /// clock in BNIECollDecrypt, in either direction.
        /// </summary>
        private const int TimeDiffLimit = 480;

        /// <summary>
        /// Each key is the 32-byte HMAC-SHA256 output, so Aes runs with 256-bit keys. A missing
        /// setting throws during type initialisation, so the first call into the class fails with
        /// TypeInitializationException.
        /// </summary>
        private static readonly byte[] AppKey = DeriveKey("SECURE_APP_KEY", "enc");
        private static readonly byte[] DbKey = DeriveKey("SECURE_DB_KEY", "enc");
        /// <summary>
        /// This uses the same secret as DbKey under a different purpose label, so the IV key and
        /// the encryption key differ.
        /// </summary>
        private static readonly byte[] DbIvKey = DeriveKey("SECURE_DB_KEY", "iv");

        public static string EncryptAPP(string value)
        {
            if (value == null)
            {
                return null;
            }
            // A new random IV on every call means the same text encrypts to different output each
            // time.
            byte[] iv = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(iv);
            }
            return Encrypt(AppKey, iv, Encoding.UTF8.GetBytes(value));
        }

        public static string DecryptAPP(this string value)
        {
            if (value == null)
            {
                return null;
            }
            // Expects the format Encrypt produces: base64 of a 16-byte IV followed by the
            // ciphertext.
            return Encoding.UTF8.GetString(Decrypt(AppKey, value));
        }

        public static string EncryptDB(string value)
        {
            if (value == null)
            {
                return null;
            }
            byte[] plain = Encoding.UTF8.GetBytes(value);
            // The IV is the first 16 bytes of an HMAC over these same UTF-8 bytes. DecryptDB needs
            // no extra input because it reads the IV stored in front of the ciphertext.
            return Encrypt(DbKey, DbIv(plain), plain);
        }

        public static string DecryptDB(string value)
        {
            if (value == null)
            {
                return null;
            }
            return Encoding.UTF8.GetString(Decrypt(DbKey, value));
        }

        public static string APPtoDB(string value)
        {
            // A null input stays null through both steps, because each step returns null on null.
            return EncryptDB(DecryptAPP(value));
        }

        public static string DBtoAPP(string value)
        {
            return EncryptAPP(DecryptDB(value));
        }

        public static string Base64Encode(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        public static string Base64Decode(string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }

        public static string BNIECollEncrypt(string json, string clientId, string key)
        {
            StringBuilder ascii = new StringBuilder();
            foreach (char c in json)
            {
                if (c > 127)
                {
                    ascii.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    ascii.Append(c);
                }
            }
            // Unix seconds are written with their digits reversed (12345 becomes 54321) and joined
            // to the text with a dot. BNIECollDecrypt reverses them back.
            char[] time = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString().ToCharArray();
            Array.Reverse(time);
            byte[] data = Encoding.ASCII.GetBytes(new string(time) + "." + ascii);
            // The shift is addition modulo 128, so the two passes commute. Decryption can
            // therefore undo them with direction -1 in the same order.
            data = Shift(Shift(data, clientId, 1), key, 1);
            // Produces base64url without padding: '=' is dropped, '+' becomes '-' and '/' becomes
            // '_'.
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static string BNIECollDecrypt(string data, string clientId, string key)
        {
            if (data == null)
            {
                return null;
            }
            string base64 = data.Replace('-', '+').Replace('_', '/');
            // Restores padding up to a multiple of four; for example, a length of 10 becomes 12
            // with two '=' added.
            base64 = base64.PadRight((base64.Length + 3) / 4 * 4, '=');
            byte[] bytes = Shift(Shift(Convert.FromBase64String(base64), clientId, -1), key, -1);
            string text = Encoding.ASCII.GetString(bytes);
            // The method returns null when there is no dot, when the prefix is not a number, or
            // when the timestamp is out of range.
            int dot = text.IndexOf('.');
            if (dot < 0)
            {
                return null;
            }
            char[] time = text.Substring(0, dot).ToCharArray();
            Array.Reverse(time);
            long seconds;
            if (!long.TryParse(new string(time), out seconds))
            {
                return null;
            }
            // Rejects data whose timestamp is more than 480 seconds ahead of or behind the current
            // UTC time.
            if (Math.Abs(seconds - DateTimeOffset.UtcNow.ToUnixTimeSeconds()) > TimeDiffLimit)
            {
                return null;
            }
            return text.Substring(dot + 1);
        }

        public static string BRISignature(string secret, string payload)
        {
            return HmacSha256(secret, payload);
        }

        /// <summary>
        /// Same computation as BRISignature: both return padded standard base64 of an HMAC-SHA256
        /// over UTF-8 bytes.
        /// </summary>
        public static string BNISignature(string key, string data)
        {
            return HmacSha256(key, data);
        }

        private static string HmacSha256(string key, string data)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
            }
        }

        /// <summary>
        /// Adds (direction 1) or subtracts (direction -1) a key character code from each byte,
        /// modulo 128, so every result lies in 0..127. The second modulo turns negative sums
        /// positive.
        /// </summary>
        private static byte[] Shift(byte[] data, string key, int direction)
        {
            byte[] result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // Byte i uses key character (i - 1) mod length. With a 3-character key, byte 0
                // uses the last character and byte 1 the first. An empty key makes this modulo
                // throw.
                int k = key[(i % key.Length + key.Length - 1) % key.Length];
                // For example, with data 120, k 20 and direction 1: 140 % 128 = 12. Reversing
                // gives (12 - 20) % 128 = -8, and -8 + 128 = 120.
                result[i] = (byte)(((data[i] + direction * k) % 128 + 128) % 128);
            }
            return result;
        }

        private static byte[] DbIv(byte[] plain)
        {
            using (HMACSHA256 hmac = new HMACSHA256(DbIvKey))
            {
                byte[] iv = new byte[16];
                // Truncates the 32-byte HMAC to the 16 bytes an AES IV needs.
                Buffer.BlockCopy(hmac.ComputeHash(plain), 0, iv, 0, iv.Length);
                return iv;
            }
        }

        private static string Encrypt(byte[] key, byte[] iv, byte[] plain)
        {
            // Aes.Create defaults to CBC with PKCS7 padding, so the ciphertext is padded up to a
            // multiple of 16 bytes.
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
            {
                byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                // Output layout is the 16-byte IV followed by the ciphertext, base64-encoded;
                // Decrypt depends on this order.
                byte[] output = new byte[iv.Length + cipher.Length];
                Buffer.BlockCopy(iv, 0, output, 0, iv.Length);
                Buffer.BlockCopy(cipher, 0, output, iv.Length, cipher.Length);
                return Convert.ToBase64String(output);
            }
        }

        private static byte[] Decrypt(byte[] key, string value)
        {
            byte[] input = Convert.FromBase64String(value);
            byte[] iv = new byte[16];
            Buffer.BlockCopy(input, 0, iv, 0, iv.Length);
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
            {
                // Decrypts only the bytes after the 16-byte IV prefix.
                return decryptor.TransformFinalBlock(input, iv.Length, input.Length - iv.Length);
            }
        }

        private static byte[] DeriveKey(string setting, string purpose)
        {
            string secret = ConfigurationManager.AppSettings[setting];
            if (string.IsNullOrEmpty(secret))
            {
                throw new ConfigurationErrorsException(setting + " is not set in appSettings.");
            }
            // The secret keys an HMAC over the purpose label, so one setting can yield separate
            // keys for different uses.
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
            {
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(purpose));
            }
        }
    }
}
