using System;
using System.Security.Cryptography;
using System.Text;

namespace Velnoza.QuickLoop.Helpers
{
    /// <summary>
    /// Keeps the FTP password out of the solution file as plain text: the configuration tool saves
    /// it encrypted for this machine, so the engine running as a service can read it as well. A
    /// password saved as plain text before is read as it is.
    /// </summary>
    public static class PasswordProtection
    {
        public static string Protect(string password)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.LocalMachine));
        }

        public static string Unprotect(string savedPassword)
        {
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(savedPassword), null, DataProtectionScope.LocalMachine));
            }
            catch
            {
                return savedPassword;
            }
        }
    }
}
