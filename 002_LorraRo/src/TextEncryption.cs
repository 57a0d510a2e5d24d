using System.Security.Cryptography;
using System.Text;

namespace LorraRo
{
    /// <summary>
    /// The string cipher LorraRo keeps its values and request fields in. AES-256-CBC under a key
    /// drawn from the password; the IV is an HMAC of the text (so the same text under the same
    /// password gives the same cipher text, and decryption checks it). The text form is URL-safe
    /// Base64 without padding, which travels in JSON, URLs, SQLite and file names.
    /// </summary>
    public static class TextEncryption
    {
        public static string Encrypt(string text, string password)
            => Convert.ToBase64String(EncryptBytes(Encoding.UTF8.GetBytes(text ?? string.Empty), password))
                .TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>The text, or "-1" when it cannot be decrypted with this password.</summary>
        public static string Decrypt(string text, string password)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            try
            {
                string b64 = text.Replace('-', '+').Replace('_', '/');
                b64 = b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=');
                byte[] plain = DecryptBytes(Convert.FromBase64String(b64), password);
                return plain == null ? "-1" : Encoding.UTF8.GetString(plain);
            }
            catch (FormatException) { return "-1"; }
        }

        /// <summary>Decrypts what is left in the stream (bytes in the form EncryptBytes makes); null when it cannot.</summary>
        public static byte[] Decrypt(this Stream stream, string password)
        {
            using MemoryStream ms = new();
            stream.CopyTo(ms);
            return DecryptBytes(ms.ToArray(), password);
        }

        public static byte[] EncryptBytes(byte[] plain, string password)
        {
            (byte[] encKey, byte[] macKey) = Keys(password);
            byte[] iv = HMACSHA256.HashData(macKey, plain).AsSpan(0, 16).ToArray();
            using Aes aes = Aes.Create();
            aes.Key = encKey;
            return iv.Concat(aes.EncryptCbc(plain, iv)).ToArray();
        }

        public static byte[] DecryptBytes(byte[] cipher, string password)
        {
            if (cipher == null || cipher.Length < 32 || cipher.Length % 16 != 0) return null;
            (byte[] encKey, byte[] macKey) = Keys(password);
            byte[] iv = cipher.AsSpan(0, 16).ToArray();
            try
            {
                using Aes aes = Aes.Create();
                aes.Key = encKey;
                byte[] plain = aes.DecryptCbc(cipher.AsSpan(16), iv);
                return CryptographicOperations.FixedTimeEquals(HMACSHA256.HashData(macKey, plain).AsSpan(0, 16), iv) ? plain : null;
            }
            catch (CryptographicException) { return null; }
        }

        static (byte[], byte[]) Keys(string password)
        {
            byte[] pass = Encoding.UTF8.GetBytes(password ?? string.Empty);
            return (SHA256.HashData(pass.Concat(new byte[] { 1 }).ToArray()), SHA256.HashData(pass.Concat(new byte[] { 2 }).ToArray()));
        }
    }
}
