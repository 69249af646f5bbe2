/*
 * Asks Windows to log off, shut down, reboot or power off through the Win32 API. Shutdown first
 * maps the requested BootFlags value to a single ExitWindowsEx flag. It then looks up the LUID of
 * the shutdown privilege, opens the current process token and enables that privilege in the token.
 * Only after that does it call ExitWindowsEx. Each step returns false as soon as its call fails,
 * so a later step runs only when every earlier one has succeeded.
 */
using System;
using System.Runtime.InteropServices;

namespace xDefrag
{
    public class BootManager
    {
        /// <summary>
        /// Exit flags for ExitWindowsEx. LOGOFF is zero, so it sets no bit of its own.
        /// </summary>
        private const int EWX_LOGOFF = 0x00000000;
        private const int EWX_SHUTDOWN = 0x00000001;
        private const int EWX_REBOOT = 0x00000002;
        private const int EWX_FORCE = 0x00000004;
        private const int EWX_POWEROFF = 0x00000008;

        /// <summary>
        /// SE_PRIVILEGE_ENABLED is the attribute that turns a privilege on in
        /// AdjustTokenPrivileges. The two TOKEN values are access rights for opening a process
        /// token.
        /// </summary>
        private const int SE_PRIVILEGE_ENABLED = 0x00000002;
        private const int TOKEN_QUERY = 0x00000008;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;

        private const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

        //Restart, Shutdown, Logoff, Powert off
        public enum BootFlags
        {
            /// <summary>
            /// Plain enum ordinals 0 to 4. Shutdown translates each one into its EWX constant, so
            /// these values never reach Windows directly.
            /// </summary>
            LOGOFF,
            SHUTDOWN,
            REBOOT,
            FORCE,
            POWEROFF
        }

        [DllImport("user32.dll", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        private static extern bool ExitWindowsEx(int ulFlags, int dwReserved);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr GetCurrentProcess();

        /// <summary>
        /// Holds exactly one privilege: a count, a 64-bit LUID and its attributes. With Pack = 1
        /// the fields take 4 + 8 + 4 = 16 bytes and follow one another with no gaps.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TOKEN_PRIVILEGES
        {
            public int PrivilegeCount;
            public long Luid;
            public int Attributes;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, ref long lpLuid);

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        private static extern bool OpenProcessToken(IntPtr hProcess, int dwAccessMask, ref IntPtr phToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr hTokenHandle, bool fDisableAllPrivileges, ref TOKEN_PRIVILEGES NewState, int dwBufferLength, IntPtr PreviousState, IntPtr pdwReturnLength);

        //true if the shutdow/restart/logoff worked
        public bool Shutdown(BootFlags flag)
        {
            //default: shutdown
            int exitFlags = EWX_SHUTDOWN;

            // Only one flag is chosen, and an unmatched value keeps the shutdown default. FORCE on
            // its own gives 0x4, with no shutdown, reboot or power-off bit combined with it.
            if (flag == BootFlags.FORCE)
            {
                exitFlags = EWX_FORCE;
            }
            if (flag == BootFlags.LOGOFF)
            {
                exitFlags = EWX_LOGOFF;
            }
            if (flag == BootFlags.POWEROFF)
            {
                exitFlags = EWX_POWEROFF;
            }
            if (flag == BootFlags.REBOOT)
            {
                exitFlags = EWX_REBOOT;
            }
            if (flag == BootFlags.SHUTDOWN)
            {
                exitFlags = EWX_SHUTDOWN;
            }

            TOKEN_PRIVILEGES oTOKEN_PRIVILEGES;
            IntPtr htok = IntPtr.Zero;
            long luid = 0x00000000;
            // A null system name looks the privilege up on the local machine. The LUID it returns
            // is what the token adjustment below refers to.
            if (!LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref luid))
            {
                int error = Marshal.GetLastWin32Error();
                return false;
            }

            // The token is opened with only the right to adjust privileges, which is the access
            // the next call uses.
            if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES, ref htok))
            {
                int error = Marshal.GetLastWin32Error();
                return false;
            }

            oTOKEN_PRIVILEGES.PrivilegeCount = 1;
            oTOKEN_PRIVILEGES.Luid = luid;
            oTOKEN_PRIVILEGES.Attributes = SE_PRIVILEGE_ENABLED;
            // A buffer length of 0 and null PreviousState and return-length pointers mean the
            // previous privilege state is not returned.
            if (!AdjustTokenPrivileges(htok, false, ref oTOKEN_PRIVILEGES, 0, IntPtr.Zero, IntPtr.Zero))
            {
                int error = Marshal.GetLastWin32Error();
                return false;
            }

            // Reached only after the privilege has been enabled in the token. A true result means
            // Windows accepted the request.
            if (!ExitWindowsEx(exitFlags, 0))
            {
                int error = Marshal.GetLastWin32Error();
                return false;
            }

            return true;
        }
    }
}
