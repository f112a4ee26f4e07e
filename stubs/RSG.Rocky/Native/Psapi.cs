// Stand-in for the maker's RSG.Rocky library: process memory calls of the Windows API (kernel32).
// Off Windows, or where a call is missing (SetProcessInformation needs Windows 8), the calls fail
// quietly and return a safe answer.
using System;
using System.IO;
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
        private struct MEMORY_PRIORITY_INFORMATION
        {
            public uint MemoryPriority;
        }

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

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetProcessInformation(IntPtr hProcess, int processInformationClass, ref MEMORY_PRIORITY_INFORMATION processInformation, uint processInformationSize);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX buffer);

        /// <summary>
        /// Sets the memory priority of the current process. Returns false when it could not be
        /// set.
        /// </summary>
        public static bool SetMemoryPriority(MEMORY_PRIORITY priority)
        {
            if (!IsWindows)
            {
                return false;
            }
            try
            {
                MEMORY_PRIORITY_INFORMATION info = new MEMORY_PRIORITY_INFORMATION { MemoryPriority = (uint)priority };
                return SetProcessInformation(GetCurrentProcess(), ProcessMemoryPriority, ref info, (uint)Marshal.SizeOf(typeof(MEMORY_PRIORITY_INFORMATION)));
            }
            catch (Exception ex) when (ex is EntryPointNotFoundException || ex is DllNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// The machine's physical memory in kilobytes. Off Windows it is read from /proc/meminfo;
        /// when it cannot be found out at all, long.MaxValue is returned, so that callers
        /// comparing against a minimum do not restrict the process on a guess.
        /// </summary>
        public static long GetTotalPhysicalMemoryKB()
        {
            if (IsWindows)
            {
                try
                {
                    MEMORYSTATUSEX status = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX)) };
                    if (GlobalMemoryStatusEx(ref status))
                    {
                        return (long)(status.ullTotalPhys / 1024UL);
                    }
                }
                catch (Exception ex) when (ex is EntryPointNotFoundException || ex is DllNotFoundException)
                {
                }
                return long.MaxValue;
            }
            return ReadProcMemTotalKB();
        }

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        private static long ReadProcMemTotalKB()
        {
            try
            {
                // The line reads e.g. "MemTotal:       16318424 kB".
                foreach (string line in File.ReadLines("/proc/meminfo"))
                {
                    if (line.StartsWith("MemTotal:", StringComparison.Ordinal))
                    {
                        string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        long kb;
                        if (parts.Length >= 2 && long.TryParse(parts[1], out kb))
                        {
                            return kb;
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
            }
            return long.MaxValue;
        }
    }
}
