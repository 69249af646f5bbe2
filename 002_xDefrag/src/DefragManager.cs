using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace xDefrag
{
    /// <summary>
    /// Counts the fragments of a file and lays a fragmented file out again in one piece.
    /// </summary>
    public class DefragManager
    {
        /// <summary>
        /// Control code that asks for the extents of a file, as pairs of next VCN and LCN.
        /// </summary>
        private const int FSCTL_GET_RETRIEVAL_POINTERS = 0x00090073;

        private const int ERROR_HANDLE_EOF = 38;
        private const int ERROR_MORE_DATA = 234;

        /// <summary>
        /// RETRIEVAL_POINTERS_BUFFER: the extent count (padded to 8 bytes) and the starting VCN
        /// take 16 bytes, then each extent 16 bytes: its NextVcn and its Lcn.
        /// </summary>
        private const int HEADER_SIZE = 16;
        private const int EXTENT_SIZE = 16;
        private const int EXTENTS_PER_CALL = 64;

        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        private static extern bool DeviceIoControl(SafeFileHandle hDevice, int dwIoControlCode, ref long lpInBuffer, int nInBufferSize, byte[] lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

        //number of extents of the file, 0 if nothing of it is on disk
        public int Fragments(string file)
        {
            int fragments = 0;
            long startingVcn = 0;
            byte[] buffer = new byte[HEADER_SIZE + EXTENT_SIZE * EXTENTS_PER_CALL];

            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                while (true)
                {
                    int returned;
                    bool complete = DeviceIoControl(stream.SafeFileHandle, FSCTL_GET_RETRIEVAL_POINTERS, ref startingVcn, sizeof(long), buffer, buffer.Length, out returned, IntPtr.Zero);
                    int error = Marshal.GetLastWin32Error();

                    // An empty file has no extents at all.
                    if (!complete && error == ERROR_HANDLE_EOF)
                    {
                        return fragments;
                    }
                    if (!complete && error != ERROR_MORE_DATA)
                    {
                        throw new Win32Exception(error);
                    }

                    int count = BitConverter.ToInt32(buffer, 0);
                    fragments += count;
                    if (complete)
                    {
                        return fragments;
                    }

                    // More extents follow: ask again from where the last one ends.
                    startingVcn = BitConverter.ToInt64(buffer, HEADER_SIZE + EXTENT_SIZE * (count - 1));
                }
            }
        }

        //the file system lays a copy written in one go out anew
        public void Defrag(string file)
        {
            string copy = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), Path.GetRandomFileName());
            File.Copy(file, copy);
            File.Replace(copy, file, null);
        }
    }
}
