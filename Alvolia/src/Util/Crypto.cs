/*
 * The program's encryption helpers. Static part: a DES provider with a fixed key and IV for the
 * scanners' saved files, and a compact AES string round trip (fixed key and IV, Base64) for
 * reports, URLs and rescue data; the CryptoJS/OpenSSL passphrase format for the vault's export.
 * Instance part: Xor, which turns a vault password into the text put into the connection string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Util.CryptoTools
{
    public class Crypto
    {
        private static readonly byte[] DesKey = { 0x5A, 0x13, 0xC4, 0x7E, 0x29, 0x91, 0x0B, 0xE6 };
        private static readonly byte[] DesIv = { 0x3F, 0xA8, 0x62, 0x1D, 0xB7, 0x04, 0x9C, 0x55 };
        private static readonly byte[] AesKey = Encoding.ASCII.GetBytes("p7Kq2xVn9sLc4Rw8");
        private static readonly byte[] AesIv = Encoding.ASCII.GetBytes("Hd3mZt6yQe1uBj5o");

        /// <summary>
        /// The passphrase of the vault's JSON export.
        /// </summary>
        internal const string CryptoJsPassphrase = "v4ult-exp0rt-k3y";

        private readonly int seed;

        public Crypto(int seed)
        {
            this.seed = seed;
        }

        public static DESCryptoServiceProvider DesCryptoServiceProvider
        {
            get { return new DESCryptoServiceProvider { Key = DesKey, IV = DesIv }; }
        }

        /// <summary>
        /// XORs the text's UTF-8 bytes with a stream made from the seed and writes them as hex, so
        /// the result holds no ';', '=' or quote. "" stays "".
        /// </summary>
        public string Xor(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            var sb = new StringBuilder(bytes.Length * 2);
            for (var i = 0; i < bytes.Length; i++)
            {
                sb.Append(((byte)(bytes[i] ^ (seed + i * 31))).ToString("x2"));
            }
            return sb.ToString();
        }

        public static string EncryptStringAes(string plainText)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(AesKey, AesIv))
            {
                var bytes = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public static string DecryptStringAes(string cipherText)
        {
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(AesKey, AesIv))
            {
                var bytes = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>
        /// Base64 of "Salted__", an 8-byte random salt and the AES-256-CBC cipher text, with key and
        /// IV from OpenSSL's EVP_BytesToKey (MD5, one round): what CryptoJS.AES.decrypt reads with
        /// the passphrase.
        /// </summary>
        public static string EncryptStringAES_CryptoJS_Formated(string plainText)
        {
            var salt = new byte[8];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            var pass = Encoding.UTF8.GetBytes(CryptoJsPassphrase);
            var keyIv = new byte[48];
            var block = new byte[0];
            using (var md5 = MD5.Create())
            {
                for (var filled = 0; filled < keyIv.Length; filled += block.Length)
                {
                    var input = new byte[block.Length + pass.Length + salt.Length];
                    block.CopyTo(input, 0);
                    pass.CopyTo(input, block.Length);
                    salt.CopyTo(input, block.Length + pass.Length);
                    block = md5.ComputeHash(input);
                    Array.Copy(block, 0, keyIv, filled, Math.Min(block.Length, keyIv.Length - filled));
                }
            }
            var key = new byte[32];
            var iv = new byte[16];
            Array.Copy(keyIv, 0, key, 0, 32);
            Array.Copy(keyIv, 32, iv, 0, 16);
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(key, iv))
            {
                var bytes = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                var cipher = encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
                var result = new byte[16 + cipher.Length];
                Encoding.ASCII.GetBytes("Salted__").CopyTo(result, 0);
                salt.CopyTo(result, 8);
                cipher.CopyTo(result, 16);
                return Convert.ToBase64String(result);
            }
        }
    }
}
