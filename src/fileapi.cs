/*
 * Declares the kernel32 file functions for unmanaged buffer I/O. CreateFile returns a
 * SafeFileHandle that ReadFile, WriteFile, SetFilePointer and CloseHandle then take. The enums
 * carry the Win32 constant values those calls expect.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace norrilor
{
    /// <summary>
    /// The class is unsafe because ReadFile and WriteFile take raw void* buffers, so callers must
    /// pass pinned or unmanaged memory.
    /// </summary>
    public static unsafe class fileapi
    {
        /// <summary>
        /// The members combine with |, so GENERIC_READ | GENERIC_WRITE gives 0xC0000000.
        /// </summary>
        [Flags]
        public enum DesiredAccess : uint
        {
            GENERIC_READ = 0x80000000,
            GENERIC_WRITE = 0x40000000
        }

        [Flags]
        public enum ShareMode : uint
        {
            FILE_SHARE_READ = 0x00000001,
            FILE_SHARE_WRITE = 0x00000002
        }

        /// <summary>
        /// OPEN_EXISTING fails when the file is absent; OPEN_ALWAYS creates it instead.
        /// </summary>
        public enum CreationDisposition : uint
        {
            OPEN_EXISTING = 3,
            OPEN_ALWAYS = 4
        }

        public enum MoveMethod : uint
        {
            FILE_BEGIN = 0,
            FILE_CURRENT = 1
        }

        /// <summary>
        /// SetLastError keeps the Win32 error, so Marshal.GetLastWin32Error can tell why a call
        /// returned false or an invalid handle.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        public static extern SafeFileHandle CreateFile(string lpFileName, DesiredAccess dwDesiredAccess, ShareMode dwShareMode,
            IntPtr lpSecurityAttributes, CreationDisposition dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool ReadFile(SafeFileHandle hFile, void* lpBuffer, uint nNumberOfBytesToRead,
            ref uint lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool WriteFile(SafeFileHandle hFile, void* lpBuffer, uint nNumberOfBytesToWrite,
            ref uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

        /// <summary>
        /// With IntPtr.Zero for the high part, the distance is a signed 32-bit value and the return
        /// is the new position.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        public static extern uint SetFilePointer(SafeFileHandle hFile, int lDistanceToMove, IntPtr lpDistanceToMoveHigh, MoveMethod dwMoveMethod);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool CloseHandle(SafeFileHandle hObject);
    }
}
