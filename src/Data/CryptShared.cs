using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Scada.WebEngine.Data
{
    /// <summary>Hashing shared with the browser: proof = Hash(Hash(password) + serverSalt + clientSalt).</summary>
    public static class CryptShared
    {
        /// <summary>Lower-case hex SHA-256 of the UTF-8 text.</summary>
        public static string Hash(string text)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        /// <summary>Salts of the auto log-in.</summary>
        public static class KeysForAutologin
        {
            public const string ClientHash = "autologin-client";
            public const string ServerHash = "autologin-server";
        }
    }
}
