// Stand-in for the maker's RSG.Rocky library: process memory calls of the Windows API (kernel32).
using System;
using System.Runtime.InteropServices;

namespace RSG.Rocky.Native
{
    public static class Psapi
    {
        /// <summary>
        /// Memory priority of a process's pages (the Windows MEMORY_PRIORITY_* values).
        /// </summary>
        public enum MEMORY_PRIORITY : uint
        {
            MEMORY_PRIORITY_MEDIUM = 3,
        }

        /// <summary>
        /// PROCESS_INFORMATION_CLASS.ProcessMemoryPriority.
        /// </summary>
        private const int ProcessMemoryPriority = 0;

        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        /// <summary>
        /// processInformation is a MEMORY_PRIORITY_INFORMATION, a single ULONG.
        /// </summary>
        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetProcessInformation(IntPtr hProcess, int processInformationClass, ref uint processInformation, uint processInformationSize);

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX buffer);

        /// <summary>
        /// Sets the memory priority of the current process. Returns false when it could not be
        /// set, as before Windows 8, which lacks SetProcessInformation.
        /// </summary>
        public static bool SetMemoryPriority(MEMORY_PRIORITY priority)
        {
            try
            {
                uint value = (uint)priority;
                return SetProcessInformation(GetCurrentProcess(), ProcessMemoryPriority, ref value, sizeof(uint));
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// The machine's physical memory in kilobytes.
        /// </summary>
        public static long GetTotalPhysicalMemoryKB()
        {
            MEMORYSTATUSEX status = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX)) };
            GlobalMemoryStatusEx(ref status);
            return (long)(status.ullTotalPhys / 1024UL);
        }
    }
}
