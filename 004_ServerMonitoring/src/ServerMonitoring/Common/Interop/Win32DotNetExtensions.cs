/*
 * Gathers Windows P/Invoke declarations: window focus and show calls from user32, the wininet
 * connection check, and ntdll's RtlGetVersion with the struct it fills, plus two enums naming
 * Windows platforms and editions.
 */
using System;
using System.Runtime.InteropServices;

namespace ServerMonitoring.Common.Interop
{
    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        internal static extern IntPtr SetForegroundWindow(IntPtr hwnd);

        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("wininet.dll")]
        public extern static bool InternetGetConnectedState(out int connectionFlags, int reserved);
    }

    internal enum WindowsPlatform
    {
        WindowsNt = 1,
        WindowsXp,
        Windows2000,
        Windows95,
        Windows98,
        WindowsMe,
    }

    internal static class NtDllMethods
    {
        [DllImport("ntdll.dll", SetLastError = true)]
        internal static extern uint RtlGetVersion(out OsVersionInfo versionInfo);
    }

    /// <summary>
    /// The field order and types must match the native version structure, since sequential layout
    /// copies it field by field, and Unicode makes the 128-character string marshal as wide
    /// characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct OsVersionInfo
    {
        private readonly uint _osVersionInfoSize;
        internal readonly uint MajorVersion;
        internal readonly uint MinorVersion;
        internal readonly uint BuildNumber;
        private readonly uint _platformId;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        private readonly string _servicePackVersion;
    }

    /// <summary>
    /// Numbered from 0, unlike WindowsPlatform, which starts at 1.
    /// </summary>
    internal enum WindowsEdition
    {
        Windows2003OrXp = 0,
        Windows2000,
        WindowsNt,
        Windows98OrCe,
        Windows95,
        Win32s,
        WindowsGeneric,
        WindowsXpOr95,
        WindowsXp,
        WindowsCe,
        WindowsRt,
    }
}
