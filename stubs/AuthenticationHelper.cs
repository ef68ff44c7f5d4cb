// Stand-in for the Windows logon (advapi32), which this machine lacks. The current user's
// administrator role is asked through WindowsPrincipal; a logon with other credentials is never
// granted here, so such credentials are never valid.
using System.Security;
using System.Security.Principal;

namespace Brarovo.Framework.Windows.WinApi
{
    public static class AuthenticationHelper
    {
        public static bool IsCurrentUserInAdminRole(bool elevated)
        {
            using (var identity = WindowsIdentity.GetCurrent())
                return IsUserInAdminRole(identity, elevated);
        }

        public static WindowsIdentity LogonUser(string user, string domain, SecureString password)
        {
            return null;
        }

        public static bool IsUserCredentialsValid(WindowsIdentity identity)
        {
            return identity != null;
        }

        public static bool IsUserInAdminRole(WindowsIdentity identity, bool elevated)
        {
            return identity != null && new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static void CloseToken(WindowsIdentity identity)
        {
            identity?.Dispose();
        }
    }
}
