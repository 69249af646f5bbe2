/*
 * Asks the Windows shell, through SHGetFileInfo, for a path's display name or its type
 * description. Each public method passes one SHGFI flag and reads back only the matching string
 * field of SHFILEINFO.
 */
using System;
using System.Runtime.InteropServices;

namespace xDefrag.ShellImagelist
{
    public class GetFileInfos
    {
        /// <summary>
        /// Bit flags for the last SHGetFileInfo parameter. LargeIcon is zero, so it adds nothing
        /// when combined with other flags.
        /// </summary>
        [Flags]
        private enum SHGFI
        {
            Icon = 0x000000100,
            DisplayName = 0x000000200,
            TypeName = 0x000000400,
            Attributes = 0x000000800,
            IconLocatin = 0x000001000,
            ExeType = 0x000002000,
            SysIconIndex = 0x000004000,
            LinkOverlay = 0x000008000,
            Selected = 0x000010000,
            Attr_Specified = 0x000020000,
            LargeIcon = 0x000000000,
            SmallIcon = 0x000000001,
            OpenIcon = 0x000000002,
            ShellIconize = 0x000000004,
            PIDL = 0x000000008,
            UseFileAttributes = 0x000000010,
            AddOverlays = 0x000000020,
            OverlayIndex = 0x000000040,
        }

        private const int MAX_PATH = 260;
        private const int MAX_TYPE = 80;

        /// <summary>
        /// With CharSet.Auto and ByValTStr, the two strings become fixed inline character buffers
        /// of 260 and 80 characters inside the structure, which is where the shell writes its
        /// results.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEINFO
        {
            public SHFILEINFO(bool b)
            {
                hIcon = IntPtr.Zero;
                iIcon = 0;
                dwAttributes = 0;
                szDisplayName = "";
                szTypeName = "";
            }
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_TYPE)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern int SHGetFileInfo(string pszPath, int dwFileAttributes, out SHFILEINFO psfi, uint cbfileInfo, SHGFI uFlags);

        public string DisplayName(string SourceName)
        {
            SHFILEINFO lShellFile_Info;
            // The size argument tells the shell how large the structure is. Only the display-name
            // field is asked for, and the call's int result is not checked.
            SHGetFileInfo(SourceName, 0, out lShellFile_Info, (uint)Marshal.SizeOf(typeof(SHFILEINFO)), SHGFI.DisplayName);

            return (lShellFile_Info.szDisplayName);
        }

        public string TypeName(string SourceName)
        {
            SHFILEINFO lShellFile_Info;
            // The same call with the type-name flag, which fills szTypeName with the shell's
            // description of the file's type.
            SHGetFileInfo(SourceName,0, out lShellFile_Info, (uint)Marshal.SizeOf(typeof(SHFILEINFO)), SHGFI.TypeName);

            return (lShellFile_Info.szTypeName);
        }
    }
}
