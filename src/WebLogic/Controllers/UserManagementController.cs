using System;
using System.Security.Cryptography;

namespace Scada.WebEngine.WebLogic.Controllers
{
    /// <summary>The logged-in user of a session and the server salt of the next log-in.</summary>
    public class UserManagementController
    {
        private static readonly RandomNumberGenerator Random = RandomNumberGenerator.Create();
        private readonly WebSessionContext _context;

        internal UserManagementController(WebSessionContext context)
        {
            _context = context;
            CurrentServerSalt = NewSalt();
        }

        public string CurrentServerSalt { get; private set; }

        internal string UserName { get; private set; }

        /// <summary>The logged-in user's level, 0 when nobody is logged in.</summary>
        internal int Level { get; private set; }

        /// <summary>Logs in with the client's proof of the password.</summary>
        public void LogIn(string username, string password, string clientSalt)
        {
            LogIn(username, password, clientSalt, CurrentServerSalt);
        }

        internal void LogIn(string username, string proof, string clientSalt, string serverSalt)
        {
            CurrentServerSalt = NewSalt();
            Level = _context.Session.LogIn(username, proof, clientSalt, serverSalt);
            UserName = username;
            _context.ViewController.SetUserName(username);
        }

        private static string NewSalt()
        {
            var bytes = new byte[16];
            lock (Random) Random.GetBytes(bytes);
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }
    }
}
